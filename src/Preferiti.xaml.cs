/*
 * Shows the user's favorite items. The constructor reads the saved favorite ids from Preferences
 * and binds an observable collection to the list view. LoadPreferiti then sends those ids to the
 * API and adds the returned cards to the collection on the UI thread. The page toggles between a
 * message section and a list section to show either the cards, an API message or an error. Tapping
 * a card opens its detail page, and the PDF button opens an export URL built from the same ids.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using QuaroVio.Resources;
using QuaroVio.Services;

namespace QuaroVio;

public partial class Preferiti : ContentPage
{
    /// <summary>
    /// The ids are stored as one comma-separated string, for example "3,17,42".
    /// </summary>
    private const string HeartPreferenceKey = "favoriteHeartIds";
    /// <summary>
    /// Filled once in the constructor and never changed here, so the detail request and the PDF
    /// export always use the same ids.
    /// </summary>
    private List<int> favoriteIds = new List<int>();
    private ObservableCollection<CardPreferito> items = new ObservableCollection<CardPreferito>();

    public Preferiti()
    {
        InitializeComponent();
        
        lblNoPreferiti.Text = LocalizationResourceManager.GetString("ListaPreferitiVuota");
        lblBtnPreferiti.Text = LocalizationResourceManager.GetString("VisualizzaPdfPreferiti");

        // The message stays visible unless LoadPreferiti finds ids to request, so an empty
        // favorites list needs no request.
        sezioneMessaggio.IsVisible = true;
        sezioneListaPreferiti.IsVisible = false;

        var savedIds = Preferences.Get(HeartPreferenceKey, string.Empty);

        // For example, "3,17" becomes [3, 17], and a missing or empty preference gives an empty
        // list.
        favoriteIds = string.IsNullOrEmpty(savedIds) ? new List<int>() : savedIds.Split(',').Select(id => int.Parse(id)).ToList();

        // The collection is bound once, so the later Add calls update the list without rebinding.
        collectionPreferiti.ItemsSource = items;

        LoadPreferiti();
    }

    private async void LoadPreferiti()
    {
        if (favoriteIds.Count > 0)
        {
            sezioneMessaggio.IsVisible = false;

            await Task.Run(async () =>
            {
                var apiService = ApiService.Instance;
                // For ids [3, 17] the query becomes ?ids=3,17.
                var url = $"{apiService.GetApiUrl("details")}?ids={string.Join(",", favoriteIds)}";

                try
                {
                    string jsonResponse = await apiService.GetStringAsync(url);
                    var apiResponse = JsonSerializer.Deserialize<CardPreferiti>(jsonResponse);

                    // A missing or empty Data shows the empty-list message again.
                    if (apiResponse != null && apiResponse.Data?.Count > 0)
                    {
                        // This code runs on a thread-pool thread inside Task.Run, so collection
                        // and visibility changes are queued to the UI thread.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            foreach (var preferito in apiResponse.Data)
                            {
                                items.Add(preferito);
                            }

                            sezioneListaPreferiti.IsVisible = true;
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() => sezioneMessaggio.IsVisible = true);
                    }

                    // This is queued after the list update, so a non-empty Messaggio hides the
                    // list even when Data held cards.
                    if (apiResponse != null && !string.IsNullOrEmpty(apiResponse.Messaggio))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            sezioneListaPreferiti.IsVisible = false;
                            lblNoPreferiti.Text = apiResponse.Messaggio;
                            sezioneMessaggio.IsVisible = true;
                        });
                    }
                }
                catch(HttpRequestException ex)
                {
                    // A network failure replaces the list with the exception text.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        sezioneListaPreferiti.IsVisible = false;
                        lblNoPreferiti.Text = ex.Message;
                        sezioneMessaggio.IsVisible = true;
                    });
                }
                catch (Exception ex)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        sezioneListaPreferiti.IsVisible = false;
                        lblNoPreferiti.Text = ex.Message;
                        sezioneMessaggio.IsVisible = true;
                    });
                }
            });
        }
    }

    private async void OnPostTypeFrameTapped(object? sender, TappedEventArgs e)
    {
        var frame = sender as Frame;

        // The item id comes from the tap recognizer's CommandParameter, and only an int value
        // leads to navigation.
        var tap = frame?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        if (tap?.CommandParameter is int selectedId)
            await Navigation.PushAsync(new Pages.DettaglioItem(selectedId));
    }

    async void OnBtnPdfTapped(object? sender, TappedEventArgs e) 
    {
        // The export uses the ids loaded in the constructor and is opened outside the app through
        // Launcher.
        string url = $"{ApiService.Instance.GetUrl("wp-admin/admin-ajax.php")}?action=myguide_export_pdf&qrCode=no&ids={string.Join(",", favoriteIds)}";

        try
        {
            await Launcher.OpenAsync(new Uri(url));
        }
        catch (Exception ex)
        {
            await DisplayAlert("Errore", ex.Message, "OK");
        }
    }

    // Classi di utilità
    public class CardPreferiti
    {
        /// <summary>
        /// With System.Text.Json's default options, property names must match the JSON keys
        /// exactly, including case.
        /// </summary>
        public string Messaggio { get; set; }
        public List<CardPreferito> Data { get; set; }
    }

    public class CardPreferito
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public string Immagine { get; set; }
        public string Tipo { get; set; }
    }
}
