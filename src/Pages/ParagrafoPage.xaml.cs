/*
 * Shows one Paragrafo taken from the shared NavigationDataService under the key "paragrafo". The
 * constructor reads it once, then removes it so the same entry is not picked up again. Each
 * optional section starts hidden and is shown only when its field has text or at least one item,
 * with a localized section title. The tab bar is hidden whenever the page appears, and tapped
 * links open in the system browser.
 */
using Microsoft.Maui.ApplicationModel;
using System.Linq;
using QuaroVio.Models;
using QuaroVio.Resources;
using QuaroVio.Services;

namespace QuaroVio.Pages;

public partial class ParagrafoPage : ContentPage
{
    readonly NavigationDataService _navigationDataService;

    private Paragrafo _paragrafo { get; set; }

    public ParagrafoPage()
    {
        InitializeComponent();
        _navigationDataService = NavigationDataService.Instance;

		if (_navigationDataService != null)
		{
			// If no entry is stored under this key, nothing below runs and the sections keep their
			// XAML defaults.
			_paragrafo = _navigationDataService.GetData<Paragrafo>("paragrafo");
			if (_paragrafo != null)
			{
				_navigationDataService.RemoveData("paragrafo");
				Title = _paragrafo.Titolo;
				// The media links section binds the paragraph's Media.
				BindingContext = _paragrafo;
                // Hide all sections first so that only populated ones appear; sezioneTitolo is
                // shown if either the subtitle or the text is present.
                lblSottotitolo.IsVisible = false;
                lblTesto.IsVisible = false;
                sezioneTitolo.IsVisible = false;
				sezioneGalleriaImmagini.IsVisible = false;
				sezioneRepertorioMultimediale.IsVisible = false;
				controlLinks.IsVisible = false;
				if (!string.IsNullOrEmpty(_paragrafo.Sottotitolo))
				{
					lblSottotitolo.Text = _paragrafo.Sottotitolo;
					lblSottotitolo.IsVisible = true;
					sezioneTitolo.IsVisible = true;
				}
				if (!string.IsNullOrEmpty(_paragrafo.Testo))
				{
					lblTesto.Text = _paragrafo.Testo;
					lblTesto.IsVisible = true;
					sezioneTitolo.IsVisible = true;
				}
				// A null collection and an empty one are treated alike: the section stays hidden.
				if (_paragrafo.Immagini != null && _paragrafo.Immagini.Any())
                {
                    controlGalleriaImmagini.Titolo = LocalizationResourceManager.GetString("Galleria immagini");
					controlGalleriaImmagini.GalleriaImmagini = _paragrafo.Immagini;
					sezioneGalleriaImmagini.IsVisible = true;
				}
                if (_paragrafo.RepertorioMultimediale != null && _paragrafo.RepertorioMultimediale.Any())
                {
                    controlRepertorioMultimediale.TitoloSezione = LocalizationResourceManager.GetString("Archivio Multimediale");
					controlRepertorioMultimediale.RepertorioMultimediale = _paragrafo.RepertorioMultimediale;
					sezioneRepertorioMultimediale.IsVisible = true;
				}
                if (_paragrafo.Links != null && _paragrafo.Links.Any())
                {
                    controlLinks.TitoloSezione = LocalizationResourceManager.GetString("Collegamenti utili");
					controlLinks.Links = _paragrafo.Links;
					controlLinks.IsVisible = true;
				}
			}
		}
	}
	protected override void OnAppearing()
	{
		base.OnAppearing();
		// This runs on every appearance, so returning to this page hides the tab bar again.
		Shell.SetTabBarIsVisible(this, false);
	}

	    /// <summary>
		/// Aprire un url in un browser
		/// </summary>
		/// <param name="sender">Il label con l'url</param>
		/// <param name="e"></param>
		private async void OnLinkUrlTapped(object sender, TappedEventArgs e)
	    {
		    // The URL comes from the gesture's parameter, not from the sender. A string that is
		    // not an absolute URI makes the Uri constructor throw, and the catch logs it rather
		    // than letting it escape the async void handler.
		    var parameter = e.Parameter;
			if(parameter != null) {
				string url = parameter.ToString();
				try
				{
					await Launcher.OpenAsync(new Uri(url));
				}
				catch (Exception ex)
				{
					// Gestire l'errore se non si riesce ad aprire l'URL
					Console.WriteLine("Errore nell'aprire l'URL: " + ex.Message);
				}
			}
			else
			{
				Console.WriteLine("Il sender non è un Label.");
			}
	    }

	}
