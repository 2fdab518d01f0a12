/*
 * Gives the nested DetailEntry class, inside the page's private DetailState, an explicit
 * parameterless constructor whose body is empty.
 */
using Microsoft.Maui.Controls;
using System.Web;
using QuaroVio.Models;
using QuaroVio.Services;

namespace QuaroVio.Pages;

public partial class DettaglioItem : ContentPage
{
    private sealed partial class DetailState
    {
        internal sealed partial class DetailEntry
        {
            public DetailEntry()
            {
            }
        }
    }
}
