/*
 * Drives the landing page. The constructor binds a SummaryEnteViewModel and, on iOS only, asks for
 * notification permission. OnAppearing loads the summary once, shows any error through
 * controlErrore, and otherwise fills the title and the show-more button from EnteSummary. The tap
 * and click handlers read an ID or a PostType block from their event parameter and push a detail,
 * news or archive page, wrapping the push so the overlay is hidden even if navigation throws. On
 * Android the back button needs a second press within DoublePressIntervalSeconds to quit.
 */
using Microsoft.Maui.Devices;
using QuaroVio.Models;
using QuaroVio.Models.ViewModels;
using QuaroVio.Pages;
using QuaroVio.Resources;

namespace QuaroVio
{
    public partial class MainPage : BasePage
    {
        public SummaryEnteViewModel ViewModel { get; set; }
        /// <summary>
        /// Time of the last back press that showed the exit alert; it is null until the first
        /// press, so a first press never quits.
        /// </summary>
        private DateTime? _lastBackButtonPressedTime = null;
        private const int DoublePressIntervalSeconds = 6; // Intervallo di tempo (sec) 
    	/// <summary>
    	/// The method is async void so the constructor can start it without awaiting. The result is
    	/// only logged, and other platforms skip the request entirely.
    	/// </summary>
    	async void RequestNotificationPermission()
	    {
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            var status = await Permissions.RequestAsync<Permissions.PostNotifications>();
            if (status == PermissionStatus.Granted)
            {
                Console.WriteLine("Permesso notifiche concesso.");
            }
            else
            {
                Console.WriteLine("Permesso notifiche negato.");
            }
        }
    }          
        public MainPage()
        {
            InitializeComponent();          
			ViewModel = new SummaryEnteViewModel();
            BindingContext = ViewModel;
            RequestNotificationPermission(); // Richiesta permesso notifiche
        }	
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            LoadingOverlay.IsVisible = true;
            // Carica i dati dell'ente e degli eventi
            if (ViewModel.EnteSummary == null)
            {
                // Data is loaded only while EnteSummary is null, so appearing again after a
                // successful load reuses the loaded data.
                await ViewModel.LoadEnteDataAsync();
                if (ViewModel is not null && !string.IsNullOrEmpty(ViewModel.Errore))
                {
                    controlErrore.Errore = ViewModel.Errore;
                }
            }
            // EnteSummary.Nome is read here, so this branch expects a loaded summary whenever
            // Errore is empty.
            if (ViewModel is not null && string.IsNullOrEmpty(ViewModel.Errore))
            {
                Title = ViewModel.EnteSummary.Nome;
                btnShowMore.Text = LocalizationResourceManager.GetString("Scopri") + " " + ViewModel.EnteSummary.Nome;
                btnShowMore.CommandParameter = ViewModel.EnteSummary.ID;
            }
            
            LoadingOverlay.IsVisible = false;
        }
        private async void OnRicercaTabClicked(object? sender, EventArgs e)
        {
            await Navigation.PushAsync(new RicercaPage());
        }
        private async void OpenDetailClicked(object sender, EventArgs e)
        {
            LoadingOverlay.IsVisible = true;
            try
            {
                Button button = (Button)sender;
                // CommandParameter must hold a boxed int, or this cast throws; the finally block
                // still hides the overlay in that case.
                int itemID = (int)button.CommandParameter;
                // The overlay stays visible for 200 ms before the page push starts.
                await Task.Delay(200);
                await Navigation.PushAsync(new DettaglioItem(itemID));
            }
            finally
            {
                LoadingOverlay.IsVisible = false;
            }
        }
        private async void OnPostTypeFrameTapped(object sender, TappedEventArgs e)
        {
            LoadingOverlay.IsVisible = true;
            try
            {
                if (sender is Frame frame)
                {
                    // If the tap parameter is not an EnteSummaryCountItems, the handler only
                    // flashes the overlay and does not navigate.
                    EnteSummaryCountItems postTypeBlock = e.Parameter as EnteSummaryCountItems;
                    if (postTypeBlock != null)
                    {
                        ParametriRicerca nuoviParametri = new ParametriRicerca();
                        nuoviParametri.Type = postTypeBlock.PostType;
                        // Only args named "Cat" and "Tipo" are copied, and other Param names are
                        // ignored. A later duplicate overwrites an earlier one. For example, Args
                        // Cat=A, Tipo=B, Cat=C gives Categoria C and SType B.
                        if (postTypeBlock?.Args?.Count > 0)
                        {
                            foreach (EnteSummaryItemsArgs arg in postTypeBlock.Args)
                            {
                                if (arg.Param == "Cat")
                                {
                                    nuoviParametri.Categoria = arg.Value;
                                }
                                if (arg.Param == "Tipo")
                                {
                                    nuoviParametri.SType = arg.Value;
                                }
                            }

                        }
                        await Navigation.PushAsync(new ArchivioPage(nuoviParametri));
                    }
                }
            }
            finally
            {
                LoadingOverlay.IsVisible = false;
            }
        }
        private async void OnEventoFrameTapped(object sender, TappedEventArgs e)
        {
            LoadingOverlay.IsVisible = true;
            try
            {
                if (sender is Frame frame)
                {
                    // A non-int parameter is ignored, so the tap only shows the overlay briefly.
                    if (e.Parameter is int id)
                    {
                        await Navigation.PushAsync(new QuaroVio.Pages.DettaglioItem(id));
                    }
                }
            }
            finally
            {
                LoadingOverlay.IsVisible = false;
            }

        }
        private async void OnNotiziaFrameTapped(object sender, TappedEventArgs e)
        {
            LoadingOverlay.IsVisible = true;
            try
            {
                if (sender is Frame frame)
                {
                    // This follows the same rule as OnEventoFrameTapped but opens NotiziaItem
                    // instead of DettaglioItem.
                    if (e.Parameter is int id)
                    {
                        await Navigation.PushAsync(new QuaroVio.Pages.NotiziaItem(id));
                    }
                }
            }
            finally
            {
                LoadingOverlay.IsVisible = false;
            }
        }
     	protected override bool OnBackButtonPressed()
        {
            // Verifica se il dispositivo corrente è Android
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
            {
                // Controlla se la pressione precedente è avvenuta meno di 6 secondi fa
                if (_lastBackButtonPressedTime == null || (DateTime.Now - _lastBackButtonPressedTime.Value).TotalSeconds > DoublePressIntervalSeconds)
                {
                    // A press that comes more than 6 seconds after the previous one restarts the
                    // window. For example, presses at 0 s and 7 s both show the alert, while
                    // presses at 0 s and 4 s quit the app.
                    _lastBackButtonPressedTime = DateTime.Now;

                    // Mostra un messaggio di conferma all'utente
                    Dispatcher.Dispatch(async () =>
                    {
                        // The alert runs through Dispatcher so this method can return true at once
                        // instead of waiting for the user to close the dialog.
                        await DisplayAlert(LocalizationResourceManager.GetString("UscitaApp"), LocalizationResourceManager.GetString("UscitaAppDesc"), LocalizationResourceManager.GetString("OK"));
                    });
                    return true; // Non chiudere l'app
                }

                // Se la pressione avviene entro 6 secondi, chiudi l'app
                Application.Current.Quit();
                return false;
            }

            // Comportamento predefinito per altre piattaforme
            return base.OnBackButtonPressed();
        }
    }
}
