using Microsoft.Maui.Storage;
using QuaroVio.Services;

namespace QuaroVio.Pages;

public partial class DettaglioItem : ContentPage
{
    private sealed partial class di { public di() { } }
}
