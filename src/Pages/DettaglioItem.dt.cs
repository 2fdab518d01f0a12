/*
 * Nests a sealed partial class dt inside the DettaglioItem page and gives it a parameterless
 * public constructor with an empty body.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System.Net.Http.Json;
using System.Net.Http;
using System.Net.Mail;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuaroVio.Pages
{
    public partial class DettaglioItem : ContentPage
    {
        private sealed partial class dt
        {
            /// <summary>
            /// Takes no arguments and has an empty body, so creating a dt does no setup of its own.
            /// </summary>
            public dt()
            {
            }
        }
    }
}
