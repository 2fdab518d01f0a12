/*
 * Code-behind for a detail page showing one item picked by an integer id, with XAML bound to a
 * DettagliItemViewModel created in the constructor. Favorites are kept in Preferences as a
 * comma-separated id list, loaded into favoriteIds, toggled by the heart button and written back
 * after each change. A geolocation background task supplies the device position, and once the
 * point's coordinates are known, location events turn it into a distance sentence in lblPosizione.
 * Tap handlers open nested detail pages, paragraph pages, Google Maps, external links or a modal
 * popup that plays audio or video through HTML. Leaving the page cancels loading, shows the tab
 * bar again and detaches the location handler.
 */
using Microsoft.Maui.Controls;
using QuaroVio.Models.ViewModels;
using QuaroVio.Services;
using QuaroVio.Helpers;
using Microsoft.Maui.ApplicationModel;
using QuaroVio.Models;
using QuaroVio.Controls;
using QuaroVio.Resources;
using static QuaroVio.Services.GeolocationBackgroundTask;

namespace QuaroVio.Pages;

public partial class DettaglioItem : ContentPage
{
    private DettagliItemViewModel ViewModel { get; set; }
    private int _idItem { get; set; }
    private readonly IBackgroundTask _geolocationBackgroundTask;
    /// <summary>
    /// Preferences key for the favorites string, for example "3,7,12".
    /// </summary>
    private const string HeartPreferenceKey = "favoriteHeartIds";
    /// <summary>
    /// Null until LoadFavoriteIds runs, so UpdateHeartIcon and OnHeartClicked need that call first.
    /// </summary>
    private List<int> favoriteIds;

    readonly NavigationDataService _navigationDataService;
    /// <summary>
    /// Point-of-interest coordinates; zero in either one counts as unknown and blocks every
    /// distance update.
    /// </summary>
    private double _poiLat;
    private double _poiLon;

    public DettaglioItem(int Id)
	{
        InitializeComponent();
        _navigationDataService = NavigationDataService.Instance;
        ViewModel = new DettagliItemViewModel();
        // Bindings in the XAML resolve against ViewModel from here on.
        BindingContext = ViewModel;
        _idItem = Id;
        // The same task instance is later used both to read the position and to detach
        // OnLocationUpdated, so it must not change for the page's lifetime.
        _geolocationBackgroundTask = ServiceHelper.GetService<IBackgroundTask>();
    }

    private void OnLocationUpdated(object sender, LocalizationResult e)
    {
        // Quando arriva la posizione, aggiorna la distanza se abbiamo le coordinate del POI
        if (e?.Latitude != 0 && 
            e?.Longitude != 0 && 
            _poiLat != 0 && _poiLon != 0)
        {
            CaricaPosizioneAsync();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Interrompe l'aperura della pagina di dettaglio se si è usciti dalla pagina
        ViewModel?.CancelLoadData();

        // Mostra la TabBar quando esci dalla pagina di dettaglio
        Shell.SetTabBarIsVisible(this, true);

        // Detaching the handler stops the background task from calling back into a page that is no
        // longer shown.
        _geolocationBackgroundTask.LocationUpdated -= OnLocationUpdated;
    }

    /// <summary>
    /// Reads the latest position on demand instead of using the event arguments, so it gives the
    /// same result whether a location event or another caller triggers it.
    /// </summary>
    private void CaricaPosizioneAsync()
    {
        if (_geolocationBackgroundTask != null)
        {
            var posizioneCorrente = _geolocationBackgroundTask.GetCurrentLocation();
            if (posizioneCorrente?.Latitude != 0 && 
                posizioneCorrente?.Longitude != 0 && 
                _poiLat != 0 && _poiLon != 0)
            {
                // An empty string from CalcolaDistanza means no text is available, and the label
                // then keeps its previous state.
                var distanza = _geolocationBackgroundTask.CalcolaDistanza(_poiLat, _poiLon);
                if (!string.IsNullOrEmpty(distanza))
                {
                    // Marshals the label update onto the UI thread, whichever thread raised the
                    // location event.
                    MainThread.BeginInvokeOnMainThread(() => {
                        lblPosizione.Text = $"{LocalizationResourceManager.GetString("Ti stai trovando a")} {distanza} {LocalizationResourceManager.GetString("di distanza da questo punto di interesse")}";
                        lblPosizione.IsVisible = true;
                    });
                }
            }
        }
    }

    private void LoadFavoriteIds()
    {
        var ids = Preferences.Get(HeartPreferenceKey, "");
        // Splits the stored string and parses each piece, for example "3,7,12" gives [3, 7, 12];
        // an empty or missing value gives an empty list, and a non-numeric piece makes int.Parse
        // throw.
        favoriteIds = string.IsNullOrEmpty(ids) ? new List<int>() : ids.Split(',').Select(id => int.Parse(id)).ToList();
    }

    private void SaveFavoriteIds()
    {
        // Writes the list back in the same comma format, so an empty list is stored as an empty
        // string and reloads as an empty list.
        Preferences.Set(HeartPreferenceKey, string.Join(",", favoriteIds));
    }

    private void UpdateHeartIcon()
    {
        if (favoriteIds.Contains(_idItem))
        {
            HeartButton.Source = "heart_filled.png";
        }
        else
        {
            HeartButton.Source = "heart_empty.png";
        }
    }

    private void OnHeartClicked(object sender, EventArgs e)
    {
        // Toggles membership: with _idItem 7 and list [3, 7], the result is [3], which is saved as
        // "3" and the empty heart is shown.
        if (favoriteIds.Contains(_idItem))
        {
            favoriteIds.Remove(_idItem);
            // The alert is not awaited, so saving and the icon update run while it is still open.
            DisplayAlert(LocalizationResourceManager.GetString("Lista preferiti"), LocalizationResourceManager.GetString("Rimozione preferito descrizione"), "OK");
        }
        else
        {
            favoriteIds.Add(_idItem);
            DisplayAlert(LocalizationResourceManager.GetString("Lista preferiti"), LocalizationResourceManager.GetString("Nuovo preferito descrizione"), "OK");
        }

        SaveFavoriteIds();
        UpdateHeartIcon();
    }

    private async void OpenParagrafoClicked(object sender, EventArgs e)
    {
        try
        {
            // Only buttons whose CommandParameter is an int paragraph id are handled; anything
            // else is silently ignored.
            if (sender is Button btn && btn.CommandParameter is int paragrafoId)
            {
                if (ViewModel.Item?.Paragrafi != null && ViewModel.Item.Paragrafi.Count > 0)
                {
                    var paragrafo = ViewModel.Item.Paragrafi.FirstOrDefault(p => p.ID == paragrafoId);
                    if (paragrafo != null)
                    {
                        // Usa NavigationDataService per passare i dati in modo sicuro
                        _navigationDataService.SetData("paragrafo", paragrafo);
                        
                        await Navigation.PushAsync(new ParagrafoPage());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Errore", $"{ex.Message}", "OK");
        }
    }

    private async void OnItemTapped(object sender, TappedEventArgs e)
    {
        if(sender is Frame || sender is Label) 
        {
            if(e.Parameter is int id)
                await Navigation.PushAsync(new DettaglioItem(id));
        }
    }
    private async void OnGMapsTapped(object sender, TappedEventArgs e)
    {
        if (sender is Label) 
        {
            if(ViewModel.Item.Lat != null && ViewModel.Item.Lon != null)
            {
                // Replaces decimal commas with dots so the link does not depend on the culture,
                // for example Lat 45,46 and Lon 9,19 become .../place/45.46,9.19.
                var url = $"https://www.google.com/maps/place/" + ViewModel.Item.Lat.ToString().Replace(",",".") + ","+ ViewModel.Item.Lon.ToString().Replace(",", ".");

                try
                {
                    await Launcher.OpenAsync(new Uri(url));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Errore nell'aprire l'URL: {ex.Message}");
                }
            }  
        }
    }

    private async void OnLinkAudioTapped(object sender, TappedEventArgs e)
    {
        var parametro = e.Parameter;
        if (parametro != null)
        {
            var url = parametro.ToString();

            if (!string.IsNullOrEmpty(url))
            {
                // The URL from the tap parameter is placed directly into the src attribute of an
                // HTML5 audio element, and PopUpPage renders the resulting snippet modally.
                PopUp popUp = new PopUp
                {
                    Titolo = LocalizationResourceManager.GetString("Ascola il file audio"),
                    Html = $@"
                <html>
                    <body>
                        <div>
                            <audio controls style='width:100%;'>
                                <source src='{url}' type='audio/mpeg'>
                                Il tuo browser non supporta il tag audio.
                            </audio>
                        </div>
                    </body>
                </html>"
                };


                await Navigation.PushModalAsync(new PopUpPage(popUp));
            }
        }
    }

    private async void OnLinkVideoTapped(object sender, TappedEventArgs e)
    {
        var parametro = e.Parameter;
        if (parametro != null)
        {
            var url = parametro.ToString();

            if (!string.IsNullOrEmpty(url))
            {
                // Same popup pattern as the audio handler, but with a video element that fills the
                // popup and declares an mp4 source.
                PopUp popUp = new PopUp
                {
                    Titolo = LocalizationResourceManager.GetString("Video"),
                    Html = $@"
                <html>
                    <body>
                        <video controls style='width:100%;height:100%;'>
                            <source src='{url}' type='video/mp4'>
                            Il tuo browser non supporta il tag video.
                        </video>
                    </body>
                </html>"
                };


                await Navigation.PushModalAsync(new PopUpPage(popUp));
            }
        }
    }

    private async void OnLinkUrlTapped(object sender, TappedEventArgs e)
    {
        var parametro = e.Parameter;
        if (parametro != null)
        {
            var url = parametro.ToString();

            // Apre l'URL nel browser

            try
            {
                // new Uri throws on a relative or malformed string; that exception is caught and
                // logged together with any launcher failure.
                await Launcher.OpenAsync(new Uri(url));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Errore nell'aprire l'URL: {ex.Message}");
            }

        }
        else
        {
            Console.WriteLine("Il sender non è un Label.");
        }
    }
}
