/*
 * Adds a private sealed nested class to the DettaglioItem page's partial definition.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;

namespace QuaroVio.Pages;

public partial class DettaglioItem : ContentPage
{
    private sealed partial class dq
    {
        /// <summary>
        /// Empty body, so creating an instance performs no setup of its own.
        /// </summary>
        public dq()
        {
        }
    }
}
