using Microsoft.Maui.Controls;
using System.Web;
using QuaroVio.Models;
using QuaroVio.Services;
using QuaroVio.Utils;

namespace QuaroVio.Pages;

[Microsoft.Maui.Controls.Xaml.XamlFilePath("Pages\\DettaglioItem.xaml")]
public partial class DettaglioItem : ContentPage
{
    private sealed partial class DetailState
    {
        internal sealed partial class DetailEntry
        {
            /// <summary>
            /// Public parameterless constructor, so `new DetailEntry()` works and System.Text.Json
            /// can create instances during deserialization.
            /// </summary>
            public DetailEntry()
            {
            }
        }
    }
}
