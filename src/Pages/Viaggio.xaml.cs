/*
 * Loads a discovery page's data into a DiscoverCardViewModel that serves as its binding context,
 * then turns taps on themes, labels and interests into navigation. Data loads when the page
 * appears, but only while Temi is still null, so coming back to the page reuses what was already
 * loaded. Each tap handler shows LoadingOverlay while the next page is pushed and hides it in a
 * finally block, so the overlay also clears if navigation throws.
 */
using QuaroVio.Models;
using QuaroVio.Models.ViewModels;

namespace QuaroVio.Pages
{
    public partial class Viaggio : ContentPage
    {
        public DiscoverCardViewModel ViewModel { get; set; }

        public Viaggio()
        {
            InitializeComponent();
            // Hidden by default; OnAppearing shows it only after loading more than six interests.
            ShowMoreInteressi.IsVisible = false;
            Title = QuaroVio.Resources.LocalizationResourceManager.GetString("Inizia il tuo viaggio da qui");
            ViewModel = new DiscoverCardViewModel();
            BindingContext = ViewModel;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            LoadingOverlay.IsVisible = true;
            // If loading leaves Temi null, for example after an error, the next appearance tries
            // again.
            if (ViewModel.Temi == null)
            {
                // Carica i dati della pagina
                await ViewModel.LoadDataAsync();
                // Se c'è un errore, mostralo
                if (!string.IsNullOrEmpty(ViewModel.Errore))
                {
                    controlErrore.Errore = ViewModel.Errore;
                }
                // Se ci sono più di 6 interessi, mostra il link "Mostra di più"
                if (ViewModel.Interessi != null && ViewModel.Interessi.Count > 6)
                {
                    ShowMoreInteressi.IsVisible = true;
                }
            }
            LoadingOverlay.IsVisible = false;
        }

        private async void OnTemaFrameTapped(object sender, TappedEventArgs e)
        {
            LoadingOverlay.IsVisible = true;
            try
            {
                // The tap parameter must be a string slug; any other parameter skips navigation
                // but still hides the overlay.
                if (sender is Frame frame && e.Parameter is string slug)
                {
                    ParametriRicerca parameters = new(slug);
                    await Navigation.PushAsync(new ArchivioPage(parameters));
                }
            }
            finally
            {
                LoadingOverlay.IsVisible = false;
            }
        }
        private async void OnEtichettaFrameTapped(object sender, TappedEventArgs e)
        {
            LoadingOverlay.IsVisible = true;
            try
            {
                if (sender is Frame frame && e.Parameter is string etichetta)
                {
                    // The tapped label goes in the fifth constructor position, with the first four
                    // arguments null.
                    ParametriRicerca parameters = new(null, null, null, null, etichetta);
                    await Navigation.PushAsync(new ArchivioPage(parameters));
                }
            }
            finally
            {
                LoadingOverlay.IsVisible = false;
            }
        }
        private async void OnMoreInteressiTapped(object sender, TappedEventArgs e)
        {
            LoadingOverlay.IsVisible = true;
            try
            {
                if (sender is Label label)
                {
                    // Passes the literal "interesse" as the third argument, with the first two
                    // null.
                    ParametriRicerca parameters = new(null, null, "interesse");
                    await Navigation.PushAsync(new ArchivioPage(parameters));
                }
            }
            finally
            {
                LoadingOverlay.IsVisible = false;
            }
        }

        private async void OnInteresseFrameTapped(object sender, TappedEventArgs e)
        {
            LoadingOverlay.IsVisible = true;
            try
            {
                // Interest taps carry an int id and open a detail page instead of the archive.
                if (sender is Frame frame && e.Parameter is int id)
                {
                    await Navigation.PushAsync(new DettaglioItem(id));
                }
            }
            finally
            {
                LoadingOverlay.IsVisible = false;
            }
        }
    }
}
