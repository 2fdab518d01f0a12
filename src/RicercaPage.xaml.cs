/*
 * Drives a search screen that queries two API endpoints and shows their results in two lists. A
 * search starts from the button handler, which resets paging and calls goSearch. For page 1,
 * goSearch first awaits a semantic_search request, then fetches a page of compact_search results.
 * Network and JSON work runs on background tasks, while every change to the bound collections and
 * section visibility is posted back to the main thread. Results, the page counter, the server
 * message and the load-more flag are kept in fields, and OnAppearing rebuilds the visible sections
 * from them whenever the page is shown again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Maui.Controls;
using QuaroVio.Pages;
using QuaroVio.Services;
using System.Linq;
using static QuaroVio.RicercaPage;
using QuaroVio.Resources;

namespace QuaroVio;

public partial class RicercaPage : ContentPage
{
    /// <summary>
    /// Text results accumulate across pages and are cleared only when a new search starts from the
    /// search button.
    /// </summary>
    ObservableCollection<RicercaPageItems> items = new();
    /// <summary>
    /// Semantic results, filled only by the page-1 request and cleared at the start of each page-1
    /// search.
    /// </summary>
    ObservableCollection<RicercaSemanticaPageItems> semanticItems = new();
    private string _lang = "it";
    private string _searchText = "";
    /// <summary>
    /// Next page to request from compact_search, set to the server's CurrentPage plus one after
    /// each response that has items or a message.
    /// </summary>
    private int _currentPage;
    /// <summary>
    /// Remembers whether the load-more section should be visible, so OnAppearing can restore it.
    /// </summary>
    private bool _caricaAltro;
    /// <summary>
    /// Last stored server or network message; when non-empty, OnAppearing shows the message section
    /// instead of the results list.
    /// </summary>
    private string _messaggio = "";

    /// <summary>
    /// Shape of the compact_search JSON; System.Text.Json matches these property names as written,
    /// so they must equal the response keys.
    /// </summary>
    public class RicercaPageModel
    {
        public string Messaggio { get; set; }
        public int CurrentPage { get; set; }
        public List<RicercaPageItems> Items { get; set; }
    }

    public class RicercaPageItems
    {
        public string Tipo { get; set; }
        public double Rilevanza { get; set; }
        public int ID { get; set; }
        public string Titolo { get; set; }
        public string Immagine { get; set; }
        public string Excerpt { get; set; }
        public string TempoLettura { get; set; }
    }


    /// <summary>
    /// Shape of the semantic_search JSON; Score arrives as a string, not a number.
    /// </summary>
    public class RicercaSemanticaPageModel
    {
        public string Message { get; set; }
        public string Status { get; set; }
        public List<RicercaSemanticaPageItems> Data { get; set; }
    }

    public class RicercaSemanticaPageItems
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Image { get; set; }
        public string Content { get; set; }
        public string Type { get; set; }
        public string Score { get; set; }
    }

    public RicercaPage()
	{
        InitializeComponent();
        searchBar.Placeholder = LocalizationResourceManager.GetString("Cerca...");
        lblNoteSearchBar.Text = LocalizationResourceManager.GetString("Inizia a scrivere per poter abilitare la ricerca");
        _currentPage = 1;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        collectionResults.ItemsSource = items;
        semanticCollectionResults.ItemsSource = semanticItems;

        _lang = Preferences.Get("AppLanguage", "it");

        btnCaricaAltro.Text = LocalizationResourceManager.GetString("Mostra altri risultati");

        // Removing before adding keeps exactly one subscription per button, because OnAppearing
        // runs again each time the page is shown, for example after returning from a detail page.
        btnCaricaAltro.Clicked -= CaricaAltro_Clicked;
        btnAvviaRicerca.Clicked -= BtnAvviaRicerca_Clicked;
        btnCaricaAltro.Clicked += CaricaAltro_Clicked;
        btnAvviaRicerca.Clicked += BtnAvviaRicerca_Clicked;

        // Start from the placeholder-only state, then re-show whatever the fields say was on
        // screen before.
        collectionResults.IsVisible = false;
        sezioneMessaggio.IsVisible = false;

        sezionePlaceholder.IsVisible = true;

        sezioneLoading.IsVisible = false;
        sezioneCaricaAltro.IsVisible = false;

        if (items.Count > 0)
        {
            collectionResults.ItemsSource = items;
            collectionResults.IsVisible = true;

            sezionePlaceholder.IsVisible = false;
        }

        if (semanticItems.Count > 0)
        {
            semanticCollectionResults.ItemsSource = semanticItems;
            semanticCollectionResults.IsVisible = true;
        }

        // A stored message hides the text results list even when items is not empty.
        if (!string.IsNullOrEmpty(_messaggio))
        {
            sezioneMessaggio.IsVisible = true;
            collectionResults.IsVisible = false;
            sezionePlaceholder.IsVisible = false;
        }

        if (_caricaAltro)
        {
            sezioneCaricaAltro.IsVisible = true;
        }
    }

    public async Task goSearch(string text, string lang, int page)
    {
        sezioneCaricaAltro.IsVisible = false;
        _caricaAltro = false;
        sezioneLoading.IsVisible = true;
        sezioneMessaggio.IsVisible = false;
        sezionePlaceholder.IsVisible = false;

        // Only the first page runs the semantic search; later pages append text results and leave
        // the semantic cards as they are.
        if (page == 1)
        {
            semanticItems.Clear();
            semanticCollectionResults.IsVisible = false;
        }

        var apiService = ApiService.Instance;
        // Null text becomes an empty q parameter, and escaping keeps spaces or an ampersand in the
        // search text from breaking the query string.
        var query = Uri.EscapeDataString(text ?? "");

        if (page == 1)
        {
            var url_s = apiService.GetApiUrl("semantic_search") + "&q=" + query;
            // This task is awaited, so the semantic request completes before the compact_search
            // request is sent.
            await Task.Run(async () =>
            {
                try
                {
                    string response = await apiService.GetStringAsync(url_s);
                    var apiResponse = JsonSerializer.Deserialize<RicercaSemanticaPageModel>(response);
                    // A response without a Data array throws here and is handled by the general
                    // catch below, which shows the exception text.
                    if (apiResponse != null && apiResponse.Data.Count > 0)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            foreach (var dato in apiResponse.Data)
                            {
                                semanticItems.Add(dato);
                            }

                            semanticCollectionResults.IsVisible = true;

                            sezioneMessaggio.IsVisible = false;
                            sezioneLoading.IsVisible = false;
                        });
                    }

                    if (apiResponse != null && !string.IsNullOrEmpty(apiResponse.Message))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            semanticCollectionResults.IsVisible = false;
                        });
                    }

                }
                catch (HttpRequestException)
                {
                    // A network failure here only hides the semantic list; the text search below
                    // still runs.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        semanticCollectionResults.IsVisible = false;
                    });
                }
                catch (Exception ex)
                {
                    // Other failures show their text, but it is not stored in _messaggio, so
                    // OnAppearing will not restore it.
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

        await Task.Run(async () =>
        {
            var url = apiService.GetApiUrl("compact_search") + "&q=" + query + "&page=" + page;

            try
            {
                string response = await apiService.GetStringAsync(url);
                var apiResponse = JsonSerializer.Deserialize<RicercaPageModel>(response);
                if (apiResponse != null && apiResponse.Items.Count > 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var dato in apiResponse.Items)
                        {
                            items.Add(dato);
                        }

                        // For example, when the server reports CurrentPage 2, the next load-more
                        // call requests page 3.
                        _currentPage = apiResponse.CurrentPage + 1;

                        sezioneLoading.IsVisible = false;

                        collectionResults.IsVisible = true;

                        // A full page of 10 is taken to mean more may follow: 10 results on page 1
                        // show the button and leave _currentPage at 2, while 7 results leave it
                        // hidden and end paging.
                        if (apiResponse.Items.Count == 10)
                        {
                            sezioneCaricaAltro.IsVisible = true;
                            _caricaAltro = true;
                        }
                    });
                }

                // The server message is shown only when there are no semantic matches and no text
                // results from earlier pages, so a "no results" text does not cover cards already
                // on screen.
                if (apiResponse != null && !string.IsNullOrEmpty(apiResponse.Messaggio) && semanticItems.Count == 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _currentPage = apiResponse.CurrentPage + 1;

                        sezioneLoading.IsVisible = false;
                        // The message replaces the list only when no text results are loaded; if a
                        // later page returns a message, the earlier cards stay and only the
                        // load-more section is hidden.
                        if (items.Count == 0)
                        {
                            _messaggio = apiResponse.Messaggio;
                            lblMessaggio.Text = _messaggio;

                            sezioneMessaggio.IsVisible = true;
                            collectionResults.IsVisible = false;
                        }
                        sezioneCaricaAltro.IsVisible = false;
                        _caricaAltro = false;
                    });
                }
            }
            catch (HttpRequestException httpEx)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    sezioneLoading.IsVisible = false;
                    // Unlike in the general catch, the HTTP error is stored, so it reappears after
                    // the page is shown again.
                    _messaggio = httpEx.Message;
                    lblMessaggio.Text = _messaggio;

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

    /// <summary>
    /// Starts a fresh search only for text longer than three characters, so "casa" runs while "ago"
    /// does nothing. It resets the page to 1 and clears previous text results and message before
    /// calling goSearch.
    /// </summary>
    private async void BtnAvviaRicerca_Clicked(object? sender, EventArgs e)
    {
        _searchText = searchBar.Text;

        if (!string.IsNullOrEmpty(_searchText) && _searchText.Length > 3)
        {
            _currentPage = 1;
            items.Clear();
            _messaggio = "";

            sezioneMessaggio.IsVisible = true;

            await goSearch( _searchText, _lang, _currentPage);
        }
    }

    private async void CaricaAltro_Clicked(object? sender, EventArgs e)
    {
        // Continues the last search with the stored text and page; the search bar is not read
        // again, so edits made since the last search are ignored.
        await goSearch(_searchText, _lang, _currentPage);
    }

    private async void OnDetailsItemTapped(object? sender, TappedEventArgs e)
    {
        // The item ID comes from the CommandParameter of the Frame's first TapGestureRecognizer;
        // if that is missing or not an int, the tap does nothing.
        if (sender is Frame frame && frame.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault()?.CommandParameter is int id)
        {
            await Navigation.PushAsync(new DettaglioItem(id));
        }
    }
}
