using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using QuaroVio.Models;
using QuaroVio.Resources;
using QuaroVio.Services;

namespace QuaroVio.Pages;

public partial class ArchivioPage : ContentPage
{
    private int _strutturaPage = 1;
    private int _destinazionePage = 1;
    private int _itinerarioPage = 1;
    private int _tappaPage = 1;
    private int _interessePage = 1;
    private int _eventoPage = 1;
    private int _postPage = 1;
    private bool _interninet;
    private bool _hasAlert;
    public ArchivioPage()
    {
        InitializeComponent();
        BindingContext = App.Dati;
        App.Dati.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(DatiService.MessaggioApi))
            {
                System.Diagnostics.Debug.WriteLine("changed MessaggioApi in ArchivioPage, Errore, TuristiInCitta: " + App.Dati.MessaggioApi + ", " + App.Dati.Errore + ", " + App.Dati.TuristiInCitta);
            }
            if (e.PropertyName == nameof(DatiService.TuristiInCitta))
            {
                AggiornaTestoAccoglienza();

            }
            if (e.PropertyName == nameof(DatiService.Alert))
            {
                // _hasAlert is true exactly when an alert object is present.
                if (App.Dati.Alert != null)
                {
                    _hasAlert = true;
                }
                else
                {
                    _hasAlert = false;
                }
                // Not awaited; a new alert or terrace-mode change starts a reload without waiting
                // for one already running.
                _ = RicaricaContenuti();
            }
            if (e.PropertyName == nameof(DatiService.ModalitaTerrazza))
            {
                _ = RicaricaContenuti();
            }
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // ModalitaTerrazza is set before the background load, which reads it to choose between the
        // terrace update and the full load. Assigning it here also raises the handler above and
        // starts a reload.
        if (App.Dati.SedeCorrente?.Categoria == Costanti.IniTerrazza)
        {
            App.Dati.ModalitaTerrazza = true;
            controlErrore.IsVisible = false;
        }
        else
        {
            App.Dati.ModalitaTerrazza = false;
        }

        await Task.WhenAll(ControlloConnessione.RicaricaSeNecessario());
        // Aggiorna visibilità titolo seionni se i dati sono già presenti
        TitoloStrutture.IsVisible = App.Dati.Strutture?.Count > 0;
        TitoloDestinazioni.IsVisible = App.Dati.Destinazioni?.Count > 0;

        // This block runs on a thread-pool thread, so OnAppearing returns before the connectivity
        // check and the loads finish. It does nothing when an API message is already set.
        Task.Run(async () =>
        {
            _interninet = await ControlloConnessione.IsOnlineRealAsync();
            if (App.Dati.MessaggioApi == null)
            {
                if (App.Dati.ModalitaTerrazza)
                {
                    await Services.AccountService.AggiornaTuristiTerrazza();
                }
                else if (_interninet)
                {
                    // A null Strutture makes this comparison false (null == 0), so a missing
                    // collection takes the full parallel load below, and only an existing empty
                    // one takes this single-list path.
                    if (App.Dati.Strutture?.Count == 0)
                    {
                        if (OnlineCache.PossoEseguireOperazioniInternet(App.Dati.HasNotInternet))
                        {
                            App.Dati.Strutture = (await App.Api.GetStruttureAsync(1) ?? []).ToObservableCollection();
                        }
                    }
                    else
                    {
                        try
                        {
                            // Terrace mode is switched off before the parallel load. The
                            // assignment triggers the PropertyChanged handler, which starts
                            // RicaricaContenuti alongside this load.
                            App.Dati.ModalitaTerrazza = false;
                            if (OnlineCache.PossoEseguireOperazioniInternet(App.Dati.HasNotInternet))
                            {
                                var struttureTask = App.Api.GetStruttureAsync(1);
                                var destinazioniTask = App.Api.GetDestinazioniAsync(1);
                                var postsTask = App.Api.GetPostsAsync(1);
                                var eventiTask = App.Api.GetEventiAsync(1);
                                var interessiTask = App.Api.GetInteressiAsync(1);
                                var itinerariTask = App.Api.GetItinerariAsync(1);
                                var tappeTask = App.Api.GetTappeAsync(1);
                                var datiUtenteTask = Services.AccountService.AggiornaDatiUtenteAsync();
                                // All seven first pages and the user data are awaited together.
                                // The collections are assigned only after every task has finished,
                                // so one failed task skips every assignment.
                                await Task.WhenAll(struttureTask, destinazioniTask, postsTask, eventiTask,
                                                   interessiTask, itinerariTask, tappeTask, datiUtenteTask);
                                // A null result becomes an empty collection, so a section gets an
                                // empty list rather than null.
                                App.Dati.Strutture = (await struttureTask ?? []).ToObservableCollection();
                                App.Dati.Destinazioni = (await destinazioniTask ?? []).ToObservableCollection();
                                App.Dati.Posts = (await postsTask ?? []).ToObservableCollection();
                                App.Dati.Eventi = (await eventiTask ?? []).ToObservableCollection();
                                App.Dati.Interessi = (await interessiTask ?? []).ToObservableCollection();
                                App.Dati.Itinerari = (await itinerariTask ?? []).ToObservableCollection();
                                App.Dati.Tappe = (await tappeTask ?? []).ToObservableCollection();
                                _ = App.Dati.CaricaPrefrenzeAsync();
                            }
                            else
                            {
                                if (!App.Dati.HasNotInternet)
                                {
                                    // This reload runs only when the cache refuses internet
                                    // operations and the no-internet flag is false.
                                    await ControlloConnessione.RicaricaSeNecessario();
                                }
                            }
                        }
                        finally
                        {

                            // This runs whether the fetch succeeded, was skipped or threw.
                            OnlineCache.SegnaCommitSuccesso(App.Dati.HasNotInternet);
                        }

                        // Aggiorna visibilità titoli dopo il caricamento
                        TitoloStrutture.IsVisible = App.Dati.Strutture?.Count > 0;
                        TitoloDestinazioni.IsVisible = App.Dati.Destinazioni?.Count > 0;
                    }
                }
            }
        });
    }
    public void AggiornaTestoAccoglienza()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // A reload happens only when the welcome text is blank and there is either no API
            // message or the no-results message.
            if (string.IsNullOrWhiteSpace(App.Dati.TestoAccoglienza) && (App.Dati.MessaggioApi == null || App.Dati.MessaggioApi == Costanti.NoResults))
            {
                await ControlloConnessione.RicaricaSeNecessario();
            }
        });
    }

    private static async Task AttendiAperturaServizi(string? testoControllo)
    {
        if (!string.IsNullOrEmpty(testoControllo) &&
            (testoControllo.Contains(Strings.AccoglienzaCittaAperta) || testoControllo.Contains(Strings.MessaggioStrutture)))
        {
            // When the message contains either opening text, this waits 2000 ms. Because it sits
            // in the same WhenAll as the fetches, a reload then takes at least 2 seconds.
            await Task.Delay(2000);
        }
    }

    private async Task RicaricaContenuti(bool subitoIn2Pagina = false)

    {
        System.Diagnostics.Debug.WriteLine("RicaricaContenuti, SedeCorrente: " + App.Dati.SedeCorrente);
        // IsLoading is cleared in finally, so the overlay is hidden even when a fetch throws. The
        // empty catch drops that exception.
        App.Dati.IsLoading = true;
        try
        {
            // Reset da LoadingOverlay
            App.Dati.Strutture = null;
            // The lists are cleared before the fetches start, so their sections stay hidden until
            // new data is assigned.
            App.Dati.Destinazioni = null;
            App.Dati.Posts = null;
            App.Dati.Eventi = null;
            App.Dati.Interessi = null;
            App.Dati.Itinerari = null;
            App.Dati.Tappe = null;
            // Every counter is set to 2 here, so after a reload each threshold handler skips its
            // first-page branch. CaricaSuccesivi also returns early as long as any counter is
            // above 1.
            _strutturaPage = 2;
            _destinazionePage = 2;
            _itinerarioPage = 2;
            _tappaPage = 2;
            _interessePage = 2;
            _eventoPage = 2;
            _postPage = 2;
            List<Task> tasks =
            [
                App.Api.GetPostsAsync(1),

                App.Api.GetStruttureAsync(1),

                App.Api.GetDestinazioniAsync(1)];
            if (App.Dati.ModalitaTerrazza)
            {
                // In terrace mode only posts, accommodations, destinations and the terrace tourist
                // update are fetched. The other four lists remain null after the reset.
                tasks.Add(Services.AccountService.AggiornaTuristiTerrazza());
            }
            else
            {
                tasks.Add(AttendiAperturaServizi(App.Dati.MessaggioApi));

                // When true, events, experiences, itineraries and stops fetch page 2. Posts,
                // accommodations and destinations always fetch page 1.
                if (subitoIn2Pagina)
                {

                    tasks.Add(App.Api.GetEventiAsync(2));

                    tasks.Add(App.Api.GetInteressiAsync(2));

                    tasks.Add(App.Api.GetItinerariAsync(2));

                    tasks.Add(App.Api.GetTappeAsync(2));

                }
                else
                {
                    tasks.Add(App.Api.GetEventiAsync(1));

                    tasks.Add(App.Api.GetInteressiAsync(1));

                    tasks.Add(App.Api.GetItinerariAsync(1));

                    tasks.Add(App.Api.GetTappeAsync(1));

                }
            }
            await Task.WhenAll(tasks);
            await RestoreScrollPos();
            AggiornaTestoAccoglienza();
        }
        catch { }
        finally { App.Dati.IsLoading = false; }
    }

    private async Task CaricaSuccesivi()
    {

        // This guard lets the method run only while every counter is still 1 or below. After any
        // section has passed its first page, the method does nothing.
        if (_strutturaPage > 1 || _destinazionePage > 1 || _itinerarioPage > 1 ||
            _tappaPage > 1 || _interessePage > 1 || _eventoPage > 1 || _postPage > 1)
            return;

        await Task.WhenAll(
            App.Api.GetPostsAsync(1),

            App.Api.GetStruttureAsync(1),

            App.Api.GetDestinazioniAsync(1),

            App.Api.GetEventiAsync(1),

            App.Api.GetInteressiAsync(1),

            App.Api.GetItinerariAsync(1),

            App.Api.GetTappeAsync(1)
        );
    }


    private async void CaricaStrutture(object? sender, EventArgs e)
    {
        // The six calls start here, before the page check, so they run in both branches.
        // Accommodations are the only list not requested.
        var chiamate = new Task[]
        {
            App.Api.GetPostsAsync(1),

            App.Api.GetDestinazioniAsync(1),

            App.Api.GetEventiAsync(1),

            App.Api.GetInteressiAsync(1),

            App.Api.GetItinerariAsync(1),

            App.Api.GetTappeAsync(1)
        };
        // Struttura è in cima, quindi si sta scorrendo dall'alto

        if (_strutturaPage <= 1)
        {
            await Task.WhenAll(chiamate);
            // Once set to 2, later threshold hits take the else branch instead of repeating the
            // first-page calls.
            _strutturaPage = 2;       // evita loop
        }
        else
        {
            await Task.WhenAll(chiamate);
            // Not awaited; CaricaSuccesivi returns at once while any counter is above 1.
            _ = CaricaSuccesivi();  // gestisce gli altri
        }
    }



    private async void CaricaDestinazioni(object? sender, EventArgs e)
    {

        if (_destinazionePage == 1)
        {
            // Every list except destinations is requested. The counter moves to 2 only after all
            // of them complete.
            await Task.WhenAll(
            App.Api.GetPostsAsync(1),
            App.Api.GetStruttureAsync(1),
            App.Api.GetEventiAsync(1),
            App.Api.GetInteressiAsync(1),
            App.Api.GetItinerariAsync(1),

            App.Api.GetTappeAsync(1)
            );
            _destinazionePage = 2;
        }
        else
        {
            await CaricaSuccesivi(); 
        }
    }


    private async void CaricaItinerari(object? sender, EventArgs e)
    {

        if (_itinerarioPage == 1)
        {
            await Task.WhenAll(
            App.Api.GetPostsAsync(1),
            App.Api.GetStruttureAsync(1),
            App.Api.GetDestinazioniAsync(1),
            App.Api.GetEventiAsync(1),
            App.Api.GetInteressiAsync(1),

            App.Api.GetTappeAsync(1)
            );
            _itinerarioPage = 2;
        }
        else
        {
            await CaricaSuccesivi();
        }
    }


    private async void CaricaTappe(object? sender, EventArgs e)
    {

        // There is no else branch, so once the counter is 2 this handler does nothing more.
        if (_tappaPage == 1)
        {
            await Task.WhenAll(
            App.Api.GetPostsAsync(1),
            App.Api.GetStruttureAsync(1),
            App.Api.GetDestinazioniAsync(1),
            App.Api.GetEventiAsync(1),
            App.Api.GetInteressiAsync(1),

            App.Api.GetItinerariAsync(1)
            );
            _tappaPage = 2;
        }
    }


    private async void CaricaInteressi(object? sender, EventArgs e)
    {

        if (_interessePage == 1)
        {
            await Task.WhenAll(
            App.Api.GetPostsAsync(1),
            App.Api.GetStruttureAsync(1),
            App.Api.GetDestinazioniAsync(1),
            App.Api.GetEventiAsync(1),
            App.Api.GetItinerariAsync(1),
            App.Api.GetTappeAsync(1)
            );
            _interessePage = 2;
        }
        else
        {
            await CaricaSuccesivi();
        }
    }


    private async void CaricaEventi(object? sender, EventArgs e)
    {

        if (_eventoPage == 1)
        {

            await Task.WhenAll(
            App.Api.GetPostsAsync(1),
            App.Api.GetStruttureAsync(1),
            App.Api.GetDestinazioniAsync(1),
            App.Api.GetInteressiAsync(1),
            App.Api.GetItinerariAsync(1),
            App.Api.GetTappeAsync(1)
            );
            _eventoPage = 2;
        }
        else
        {
            await CaricaSuccesivi();
        }
    }

    private async void CaricaPosts(object? sender, EventArgs e)
    {

        // There is no else branch, so once the counter is 2 this handler does nothing more.
        if (_postPage == 1)
        {
            // The results are not assigned anywhere here; only the counter changes afterwards.
            var struttureTask = App.Api.GetStruttureAsync(1);
            var destinazioniTask = App.Api.GetDestinazioniAsync(1);
            var eventiTask = App.Api.GetEventiAsync(1);
            var interessiTask = App.Api.GetInteressiAsync(1);
            var itinerariTask = App.Api.GetItinerariAsync(1);
            var tappeTask = App.Api.GetTappeAsync(1);

            await Task.WhenAll(struttureTask, destinazioniTask, eventiTask,
                             interessiTask, itinerariTask, tappeTask);

            _postPage = 2;
        }
    }


    private async void OnChiamaLocale(object? sender, EventArgs e)
    {
        // The button's BindingContext is the Struttura card it sits in. Taps on anything else are
        // ignored.
        if ((sender as Element)?.BindingContext is Struttura item)
        {
            await item.DialNumberLocal();
        }
    }

    private async void OnSitoLocale(object? sender, EventArgs e)
    {
        if ((sender as Element)?.BindingContext is Struttura item)
        {
            await item.OpenWebsite();
        }
    }
}
