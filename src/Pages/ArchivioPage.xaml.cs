/*
 * Shows an archive of search results split into groups (destinazione, struttura, itinerario,
 * tappa, interesse, evento, post) through a RisultatiViewModel bound as the page's binding
 * context. The constructor stores the search parameters, and OnAppearing runs the first search,
 * picks the title and reveals the results. Each Carica handler then fetches one more page of its
 * own group through the same view model. All these calls share one ParametriRicerca object, and
 * the handlers rewrite its Page and Type before each request. Tapping an item pushes a detail page
 * for its id.
 */
using System;
using Microsoft.Maui.Controls;
using QuaroVio.Models;
using QuaroVio.Models.ViewModels;
using QuaroVio.Resources;

namespace QuaroVio.Pages
{
    public partial class ArchivioPage : ContentPage
    {
        /// <summary>
        /// Bound as BindingContext; its Contatori holds each group's total_page, which limits how
        /// far the Carica handlers page.
        /// </summary>
        public RisultatiViewModel ViewModel { get; set; }
        /// <summary>
        /// One busy flag per group: a repeated trigger for a group is dropped while its page is
        /// still loading, but different groups can load at the same time.
        /// </summary>
        private bool _isLoadingDestinazioni = false;
        private bool _isLoadingStrutture = false;
        private bool _isLoadingItinerari = false;
        private bool _isLoadingTappe = false;
        private bool _isLoadingInteressi = false;
        private bool _isLoadingEventi = false;
        private bool _isLoadingPosts = false;
        /// <summary>
        /// One instance is used by the first search and by every load-more call; the handlers
        /// change Page and Type in place, so it always holds the last request's values.
        /// </summary>
        private ParametriRicerca? _parametri;
        /// <summary>
        /// The archive's own type: the load handlers overwrite _parametri.Type with their group.
        /// </summary>
        private readonly string? _tipoArchivio;
        /// <summary>
        /// Last page fetched for each group; starting at 1 means a handler's first call requests
        /// page 2.
        /// </summary>
        private int _currentPageDestinazioni = 1;
        private int _currentPageStrutture = 1;
        private int _currentPageItinerari = 1;
        private int _currentPageTappe = 1;
        private int _currentPageInteressi = 1;
        private int _currentPageEventi = 1;
        private int _currentPagePosts = 1;

        public ArchivioPage(ParametriRicerca parametri)
        {
            InitializeComponent();

            // Both sections stay hidden until OnAppearing finds no error and no API message.
            sezioneRisultati.IsVisible = false;
            sezioneMessaggio.IsVisible = false;
            TitoloDestinazioni.IsVisible = true;
            TitoloStrutture.IsVisible = true;
            lblMessaggioDesc.Text = LocalizationResourceManager.GetString("Torna indietro per trovare altri risultati");

            _parametri = parametri;
            // Copied here because the load handlers later overwrite parametri.Type.
            _tipoArchivio = parametri.Type;
            ViewModel = new RisultatiViewModel();
            BindingContext = ViewModel;
            _currentPageDestinazioni = 1;
            _currentPageStrutture = 1;
            _currentPageItinerari = 1;
            _currentPageTappe = 1;
            _currentPageInteressi = 1;
            _currentPageEventi = 1;
            _currentPagePosts = 1;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            LoadingOverlay.IsVisible = true;

            // The search runs only while Contatori is still null, so returning from a detail page
            // keeps the pages already loaded instead of searching again.
            if (ViewModel.Contatori == null)
            {
                await ViewModel.LoadSearchDataAsync(_parametri!);

                if (!string.IsNullOrEmpty(ViewModel.Errore))
                {
                    controlErrore.Errore = ViewModel.Errore;
                }
            }

            // Each later check overwrites Title, so the precedence is SType, Categoria, Etichetta,
            // archive type, Tema; with both Tema and Categoria set, the title is the "Pagina Cat "
            // resource text.
            if (string.IsNullOrEmpty(ViewModel.Errore) && string.IsNullOrEmpty(ViewModel.MessaggioApi))
            {
                if (!string.IsNullOrEmpty(_parametri?.Tema))
                {
                    Title = _parametri.Tema;
                }

                if (!string.IsNullOrEmpty(_tipoArchivio))
                {
                    Title = LocalizationResourceManager.GetString("Archivio_" + _tipoArchivio);
                }

                if (!string.IsNullOrEmpty(_parametri?.Etichetta))
                {
                    Title = _parametri.Etichetta;
                }

                if (!string.IsNullOrEmpty(_parametri?.Categoria))
                {
                    Title = LocalizationResourceManager.GetString("Pagina Cat " + _parametri.Categoria);
                    // With a category filter, the destination group heading is hidden.
                    TitoloDestinazioni.IsVisible = false;
                }

                if (!string.IsNullOrEmpty(_parametri?.SType))
                {
                    Title = LocalizationResourceManager.GetString("Strutture Tipo " + _parametri.SType);
                    // With a structure type filter, the structure group heading is hidden.
                    TitoloStrutture.IsVisible = false;
                }

                if (ViewModel.MessaggioApi != "")
                {
                    sezioneMessaggio.IsVisible = true;
                    lblMessaggio.Text = ViewModel.MessaggioApi;
                }

                sezioneRisultati.IsVisible = true;
            }

            //  Nasconde loader al termine
            LoadingOverlay.IsVisible = false;
        }

        /// <summary>
        /// Fetches the next destinazione page. With total_page 3, calls request pages 2 and then 3,
        /// and any later call does nothing because 3 &gt; 3 is false.
        /// </summary>
        private async void CaricaDestinazioni(object sender, EventArgs e)
        {
            if (_isLoadingDestinazioni)
                return;

            // If Contatori or its destinazione entry is null, the lifted comparison is false and
            // nothing loads.
            if (ViewModel.Contatori?.destinazione?.total_page > _currentPageDestinazioni)
            {
                _isLoadingDestinazioni = true;
                // The counter is advanced before the await, so the page number sent matches the
                // new counter value.
                _currentPageDestinazioni++;
                _parametri!.Page = _currentPageDestinazioni;
                _parametri.Type = "destinazione";

                await ViewModel.LoadMoreSearchDataAsync(_parametri);
                _isLoadingDestinazioni = false;
            }
        }

        /// <summary>
        /// Same paging pattern as CaricaDestinazioni, for the post group.
        /// </summary>
        private async void CaricaPosts(object sender, EventArgs e)
        {
            if (_isLoadingPosts)
                return;

            if (ViewModel.Contatori?.post?.total_page > _currentPagePosts)
            {
                _isLoadingPosts = true;
                _currentPagePosts++;
                _parametri!.Page = _currentPagePosts;
                _parametri.Type = "post";

                await ViewModel.LoadMoreSearchDataAsync(_parametri);
                _isLoadingPosts = false;
            }
        }

        /// <summary>
        /// Same paging pattern, for the struttura group.
        /// </summary>
        private async void CaricaStrutture(object sender, EventArgs e)
        {
            if (_isLoadingStrutture)
                return;

            if (ViewModel.Contatori?.struttura?.total_page > _currentPageStrutture)
            {
                _isLoadingStrutture = true;
                _currentPageStrutture++;
                _parametri!.Page = _currentPageStrutture;
                _parametri.Type = "struttura";

                await ViewModel.LoadMoreSearchDataAsync(_parametri);
                _isLoadingStrutture = false;
            }
        }

        /// <summary>
        /// Same paging pattern, for the itinerario group.
        /// </summary>
        private async void CaricaItinerari(object sender, EventArgs e)
        {
            if (_isLoadingItinerari)
                return;

            if (ViewModel.Contatori?.itinerario?.total_page > _currentPageItinerari)
            {
                _isLoadingItinerari = true;
                _currentPageItinerari++;
                _parametri!.Page = _currentPageItinerari;
                _parametri.Type = "itinerario";

                await ViewModel.LoadMoreSearchDataAsync(_parametri);
                _isLoadingItinerari = false;
            }
        }

        /// <summary>
        /// Same paging pattern, for the tappa group.
        /// </summary>
        private async void CaricaTappe(object sender, EventArgs e)
        {
            if (_isLoadingTappe)
                return;

            if (ViewModel.Contatori?.tappa?.total_page > _currentPageTappe)
            {
                _isLoadingTappe = true;
                _currentPageTappe++;
                _parametri!.Page = _currentPageTappe;
                _parametri.Type = "tappa";

                await ViewModel.LoadMoreSearchDataAsync(_parametri);
                _isLoadingTappe = false;
            }
        }

        /// <summary>
        /// Same paging pattern, for the interesse group.
        /// </summary>
        private async void CaricaInteressi(object sender, EventArgs e)
        {
            if (_isLoadingInteressi)
                return;

            if (ViewModel.Contatori?.interesse?.total_page > _currentPageInteressi)
            {
                _isLoadingInteressi = true;
                _currentPageInteressi++;
                _parametri!.Page = _currentPageInteressi;
                _parametri.Type = "interesse";

                await ViewModel.LoadMoreSearchDataAsync(_parametri);
                _isLoadingInteressi = false;
            }
        }

        /// <summary>
        /// Same paging pattern, for the evento group.
        /// </summary>
        private async void CaricaEventi(object sender, EventArgs e)
        {
            if (_isLoadingEventi)
                return;

            if (ViewModel.Contatori?.evento?.total_page > _currentPageEventi)
            {
                _isLoadingEventi = true;
                _currentPageEventi++;
                _parametri!.Page = _currentPageEventi;
                _parametri.Type = "evento";

                await ViewModel.LoadMoreSearchDataAsync(_parametri);
                _isLoadingEventi = false;
            }
        }

        /// <summary>
        /// Opens the detail page for a tapped item whose gesture parameter is an int id; any other
        /// parameter only flashes the overlay.
        /// </summary>
        private async void OnDetailsItemTapped(object sender, TappedEventArgs e)
        {
            LoadingOverlay.IsVisible = true;

            try
            {
                if (sender is Frame f && e.Parameter is int id)
                    await Navigation.PushAsync(new DettaglioItem(id));
            }
            finally
            {
                // Runs in finally, so the overlay is hidden even if PushAsync throws.
                LoadingOverlay.IsVisible = false;
            }
        }
    }
}
