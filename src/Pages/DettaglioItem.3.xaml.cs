using QuaroVio.Models;
using QuaroVio.ViewModels;

namespace QuaroVio.Pages;

public partial class DettaglioItem : ContentPage
{
    /// <summary>
    /// Parameterless: the page starts with no bound item or view model.
    /// </summary>
    public DettaglioItem()
	{ 
		// Loads the separate markup layout; must run before touching named elements.
		InitializeComponent();
    }
}
