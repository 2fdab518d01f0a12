namespace QuaroVio.Pages;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Plugin.LocalNotification;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DettaglioItem : ContentPage
{
    /// <summary>
    /// Page content comes from the XAML, compiled ahead of time by the attribute.
    /// </summary>
    public DettaglioItem()
    {
        // Must run first so the named XAML elements exist before any code uses them.
        InitializeComponent();
    }
}
