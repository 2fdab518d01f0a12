/*
 * Gives the private nested class nested in this MAUI page a public parameterless constructor that
 * does nothing.
 */
namespace QuaroVio.Pages;

using Microsoft.Maui.Controls;

public partial class DettaglioItem : ContentPage
{
    private sealed partial class ItemDetailHolder
    {
        public ItemDetailHolder()
        {
        }
    }
}
