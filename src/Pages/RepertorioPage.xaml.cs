/*
 * A page that searches the media archive through the API, in pages, and shows the results in a
 * list that grows with each "load more" press. Each search runs on a background thread, and every
 * screen change is posted back to the main thread. The loading, message and load-more sections are
 * shown or hidden in turn as a search runs. The shared _searchText field lets a newer search make
 * the results of an older one be dropped. Tapping a result opens its detail page as a modal.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using QuaroVio.Services;
using QuaroVio.Resources;

namespace QuaroVio.Pages
{
    public partial class RepertorioPage : ContentPage
    {
        /// <summary>
        /// Bound as the list's ItemsSource in the constructor, so items added here appear in the
        /// list without a reload.
        /// </summary>
        private ObservableCollection<RepertorioPageItem> items = new();
        /// <summary>
        /// The next page to request; it is set from the server's CurrentPage plus one, not counted
        /// here.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// The last submitted search text; a response for any other text is dropped.
        /// </summary>
        private string _searchText = "";
        public RepertorioPage()
        {
            InitializeComponent();
            Title = LocalizationResourceManager.GetString("Archivio Multimediale");
            searchBar.Placeholder = LocalizationResourceManager.GetString("Cerca...");
            lblNoteSearchBar.Text = LocalizationResourceManager.GetString("Inizia a scrivere per poter abilitare la ricerca");
            collectionResults.ItemsSource = items;
            btnCaricaAltro.Text = LocalizationResourceManager.GetString("Mostra altri risultati");
            btnCaricaAltro.Clicked += CaricaAltro_Clicked;
            btnAvviaRicerca.Clicked += BtnAvviaRicerca_Clicked;
        }

        /// <summary>
        /// The search runs only when the list is empty, so coming back from the modal detail page
        /// keeps the results already loaded.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (items.Count == 0)
            {
                collectionResults.IsVisible = false;
                sezioneMessaggio.IsVisible = false;
                sezioneCaricaAltro.IsVisible = false;
                sezioneLoading.IsVisible = false;
                _currentPage = 1;
                // On first load _searchText is empty, so no q parameter is sent.
                await goSearch(_searchText, _currentPage);
            }
        }
        #region JSON SEARCH
        public async Task goSearch(string text, int page)
        {
            sezioneCaricaAltro.IsVisible = false;
            sezioneLoading.IsVisible = true;
            sezioneMessaggio.IsVisible = false;
            // Network and JSON work run off the UI thread; only the main-thread callbacks below
            // touch controls.
            await Task.Run(async () =>
            {
                string url = ApiService.Instance.GetApiUrl("compact_search_media") + "&page=" + page;
                // The text is escaped so spaces or '&' in a query cannot break the URL.
                if (!string.IsNullOrEmpty(text)) url = url + "&q=" + Uri.EscapeDataString(text);
                try
                {
                    var json = await ApiService.Instance.GetStringAsync(url);
                    // Default serializer options match property names case-sensitively, so the
                    // JSON keys must match the model's names exactly.
                    var apiResponse = JsonSerializer.Deserialize<RepertorioPageModel>(json);
                    // An answer to a search that a newer one has replaced is dropped, here and
                    // again on the main thread, where the new search clears the list.
                    if (text != _searchText) return;

                    // Resta su background, prepara tutto dai dati HTTP
                    if (apiResponse != null && apiResponse.Items.Count > 0)
                    {
                        // For example, a response with CurrentPage 2 makes the next load-more
                        // request page=3.
                        _currentPage = apiResponse.CurrentPage + 1;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (text != _searchText) return;
                            foreach (var item in apiResponse.Items) items.Add(item);
                            _currentPage = apiResponse.CurrentPage + 1;
                            sezioneLoading.IsVisible = false;
                            collectionResults.IsVisible = true;
                            // The button shows only for a page of exactly 10 items; a page of 7
                            // leaves it hidden.
                            if (apiResponse.Items.Count == 10)
                                sezioneCaricaAltro.IsVisible = true;
                        });
                    }
                    else if (apiResponse != null)
                    {
                        // An empty page ends the list: only the loader goes.
                        MainThread.BeginInvokeOnMainThread(() => sezioneLoading.IsVisible = false);
                    }

                    // This callback is queued after the item update, so a message hides the list
                    // and the load-more button even when items came with it.
                    if (apiResponse != null && !string.IsNullOrEmpty(apiResponse.Messaggio))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (text != _searchText) return;
                            _currentPage = apiResponse.CurrentPage + 1;
                            sezioneLoading.IsVisible = false;
                            lblMessaggio.Text = apiResponse.Messaggio;
                            sezioneMessaggio.IsVisible = true;
                            collectionResults.IsVisible = false;
                            sezioneCaricaAltro.IsVisible = false;
                        });
                    }
                }
                catch (HttpRequestException ex)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        sezioneLoading.IsVisible = false;
                        lblMessaggio.Text = ex.Message;
                        sezioneMessaggio.IsVisible = true;
                        collectionResults.IsVisible = false;
                        sezioneCaricaAltro.IsVisible = false;
                    });
                }
                catch (Exception ex)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        sezioneLoading.IsVisible = false;
                        lblMessaggio.Text = ex.Message;
                        sezioneMessaggio.IsVisible = true;
                        collectionResults.IsVisible = false;
                        sezioneCaricaAltro.IsVisible = false;
                    });
                }
            });
        }
        #endregion
        private async void BtnAvviaRicerca_Clicked(object sender, EventArgs e)
        {
            _searchText = searchBar.Text;
            // A search needs more than three characters: "abc" does nothing, while "abcd" clears
            // the list and starts again from page 1.
            if (!string.IsNullOrEmpty(_searchText) && _searchText.Length > 3)
            {
                items.Clear();
                _currentPage = 1;
                sezioneMessaggio.IsVisible = true;
                await goSearch(_searchText, _currentPage);
            }
        }

        /// <summary>
        /// Asks for the page stored by the last successful response, using the same search text.
        /// </summary>
        private async void CaricaAltro_Clicked(object sender, EventArgs e)
        {
            await goSearch(_searchText, _currentPage);
        }

        private async void OnDetailsItemTapped(object sender, TappedEventArgs e)
        {
            if (sender is Frame frame)
            {
                // The CommandParameter is unboxed, not converted, so it must hold a boxed int or
                // null.
                int? post_id = (int?)frame.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault()?.CommandParameter;
                if (post_id.HasValue)
                {
                    // Only results already loaded in the list can be opened.
                    var item = items.FirstOrDefault(p => p.ID == post_id.Value);
                    if (item != null)
                        await Navigation.PushModalAsync(new RepertorioItemPage(item));
                }
            }
        }
        /// <summary>
        /// The shape of one search response: a message, the page number the server reports, and
        /// that page's items.
        /// </summary>
        public class RepertorioPageModel
        {
            public string Messaggio { get; set; }
            public int CurrentPage { get; set; }
            public List<RepertorioPageItem> Items { get; set; }
        }
        /// <summary>
        /// One media result. The whole object is passed to the detail page when it is tapped.
        /// </summary>
        public class RepertorioPageItem
        {
            public int ID { get; set; }
            public string Icona { get; set; }
            public string Titolo { get; set; }
            public string Descrizione { get; set; }
            public string Excerpt { get; set; }
            public string Licenza { get; set; }
            public string LicenzaUrl { get; set; }
            public string Crediti { get; set; }
            public string Media { get; set; }
            public string MimeType { get; set; }
            public List<RepertorioAutore> Autori { get; set; }
        }
        public class RepertorioAutore
        {
            public string Nome { get; set; }
            public string Immagine { get; set; }
            public string Descrizione { get; set; }
        }
    }
}
