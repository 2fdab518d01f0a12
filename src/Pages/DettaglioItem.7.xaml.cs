using Microsoft.Maui.Controls;
using QuaroVio.Services;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;

namespace QuaroVio.Pages
{
    public partial class DettaglioItem : ContentPage
    {
    }
}
