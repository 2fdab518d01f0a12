/*
 * Runs searches against the "search" endpoint from ApiService and exposes the results as bindable
 * properties: one list per result kind, counters, an API message and an error text.
 * LoadSearchDataAsync builds a filtered URL, then fetches and deserializes a SearchApi response,
 * and replaces each list that the response carries. LoadMoreSearchDataAsync also sends a page
 * number and appends the returned page to the one list named by the Type filter. Every setter
 * raises PropertyChanged only when the stored reference or string changes, so adding items to a
 * list that is already held raises no notification. Both loaders do their work and their property
 * updates inside Task.Run.
 */
using System.ComponentModel;
using System.Security.Cryptography;
using QuaroVio.Services;
using QuaroVio.Models;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace QuaroVio.Models.ViewModels
{
    public class RisultatiViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// The list fields stay null until a response carries that kind of result;
        /// LoadMoreSearchDataAsync reads these fields directly and treats null as having no earlier
        /// page.
        /// </summary>
        List<ResultsDestinazione> _destinazioni;
        List<ResultsEvento> _eventi;
        List<ResultsStruttura> _strutture;
        List<ResultsItinerario> _itinerari;
        List<ResultsTappa> _tappe;
        List<ResultsInteresse> _interessi;
        List<ResultsPost> _posts;
        ResultsCountSearch? _contatori;
        string _messaggioApi = string.Empty;
        string _errore = string.Empty;

        public string MessaggioApi
        {
            get => _messaggioApi;
            set
            {
                // String != compares text, so assigning the same message again raises no event.
                if (_messaggioApi != value)
                {
                    _messaggioApi = value;
                    OnPropertyChanged(nameof(MessaggioApi));
                }
            }
        }

        public string Errore
        {
            get => _errore;
            set
            {
                if (_errore != value)
                {
                    _errore = value;
                    OnPropertyChanged(nameof(Errore));
                }
            }
        }
        public ResultsCountSearch? Contatori
        {
            get => _contatori;
            set
            {
                if (_contatori != value)
                {
                    _contatori = value;
                    OnPropertyChanged(nameof(Contatori));
                }
            }
        }

        public List<ResultsDestinazione> Destinazioni
        {
            get => _destinazioni;
            set
            {
                // List<T> does not overload !=, so this compares references: a newly built list
                // always notifies, and reassigning the same instance never does.
                if (_destinazioni != value)
                {
                    _destinazioni = value;
                    OnPropertyChanged(nameof(Destinazioni));
                }
            }
        }


        public List<ResultsStruttura> Strutture
        {
            get => _strutture;
            set
            {
                if (_strutture != value)
                {
                    _strutture = value;
                    OnPropertyChanged(nameof(Strutture));
                }
            }
        }

        public List<ResultsItinerario> Itinerari
        {
            get => _itinerari;
            set
            {
                if (_itinerari != value)
                {
                    _itinerari = value;
                    OnPropertyChanged(nameof(Itinerari));
                }
            }
        }

        public List<ResultsTappa> Tappe
        {
            get => _tappe;
            set
            {
                if (_tappe != value)
                {
                    _tappe = value;
                    OnPropertyChanged(nameof(Tappe));
                }
            }
        }


        public List<ResultsInteresse> Interessi
        {
            get => _interessi;
            set
            {
                if (_interessi != value)
                {
                    _interessi = value;
                    OnPropertyChanged(nameof(Interessi));
                }
            }
        }

        public List<ResultsPost> Posts
        {
            get => _posts;
            set
            {
                if (_posts != value)
                {
                    _posts = value;
                    OnPropertyChanged(nameof(Posts));
                }
            }
        }

        public List<ResultsEvento> Eventi
        {
            get => _eventi;
            set
            {
                if (_eventi != value)
                {
                    _eventi = value;
                    OnPropertyChanged(nameof(Eventi));
                }
            }
        }

        /// <summary>
        /// Handlers run synchronously on the setter's thread, which inside the loaders is a
        /// thread-pool thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lists that are absent from the response keep their earlier contents, so results from a
        /// previous search can stay next to new ones; failures are stored in Errore and no
        /// exception leaves the method.
        /// </summary>
        public async Task LoadSearchDataAsync(ParametriRicerca parametri)
        {
            // The request, the deserialization and every property update run on a thread-pool
            // thread rather than on the caller's thread.
            await Task.Run(async () =>
            {
                var apiService = ApiService.Instance;
                var apiUrl = apiService.GetApiUrl("search");
                // Each filter begins with "&" and is appended, escaped, to the URL from GetApiUrl.
                // A null parameter is left out, but an empty string is still sent, as "&tema=".
                string filters = "";
                if (parametri.Tema != null) filters += "&tema=" + Uri.EscapeDataString(parametri.Tema);
                if (parametri.Categoria != null) filters += "&categoria=" + Uri.EscapeDataString(parametri.Categoria);
                if (parametri.SType != null) filters += "&sTipo=" + Uri.EscapeDataString(parametri.SType);
                if (parametri.Type != null) filters += "&type=" + Uri.EscapeDataString(parametri.Type);
                if (parametri.Etichetta != null) filters += "&etichetta=" + Uri.EscapeDataString(parametri.Etichetta);
                apiUrl += filters;

                try
                {
                    var jsonResponse = await apiService.GetStringAsync(apiUrl);
                    // A JSON body of the literal null gives a null result and leads to the "empty
                    // response" branch; malformed JSON throws and is handled by the general catch.
                    var data = JsonSerializer.Deserialize<SearchApi>(jsonResponse);

                    if (data != null)
                    {
                        // Errore is cleared only after a non-null response arrives, so an error
                        // raised by this request is never overwritten by a stale success.
                        Errore = "";
                        // Counters are replaced even when the response has no count, in which case
                        // Contatori becomes null.
                        Contatori = data.count;
                        // An empty or missing message leaves the previous MessaggioApi in place.
                        if (!string.IsNullOrEmpty(data.messaggio))
                            MessaggioApi = data.messaggio;
                        // Each list is replaced, not merged; a kind that is missing or null in
                        // items keeps whatever list it held before.
                        if (data.items != null && data.items.destinazione != null)
                            Destinazioni = data.items.destinazione;
                        if (data.items != null && data.items.struttura != null)
                            Strutture = data.items.struttura;
                        if (data.items != null && data.items.itinerario != null)
                            Itinerari = data.items.itinerario;
                        if (data.items != null && data.items.tappa != null)
                            Tappe = data.items.tappa;
                        if (data.items != null && data.items.post != null)
                            Posts = data.items.post;
                        if (data.items != null && data.items.evento != null)
                            Eventi = data.items.evento;
                        if (data.items != null && data.items.interesse != null)
                            Interessi = data.items.interesse;
                    }
                    else
                    {
                        Errore = "Risposta da API vuota";
                    }
                }
                catch (HttpRequestException ex)
                {
                    // Both catch blocks end the same way: only the exception message is kept, in
                    // Errore, and the lists stay as they were.
                    Errore = ex.Message;
                }
                catch (Exception ex)
                {
                    Errore = ex.Message;
                }
            });
        }
        /// <summary>
        /// Only the list named by Type grows; with a null Type, or a Type outside the seven cases
        /// below, the page is fetched but nothing changes.
        /// </summary>
        public async Task LoadMoreSearchDataAsync(ParametriRicerca parametri)
        {

            await Task.Run(async () =>
            {
                var apiService = ApiService.Instance;
                var apiUrl = apiService.GetApiUrl("search");
                string filters = "";
                // Stays empty when Type is null, so the switch matches no case.
                string type = "";
                if (parametri.Tema != null) filters += "&tema=" + Uri.EscapeDataString(parametri.Tema);
                if (parametri.Categoria != null) filters += "&categoria=" + Uri.EscapeDataString(parametri.Categoria);
                if (parametri.SType != null) filters += "&sTipo=" + Uri.EscapeDataString(parametri.SType);
                if (parametri.Type != null)
                {
                    type = parametri.Type;
                    filters += "&type=" + Uri.EscapeDataString(parametri.Type);
                }
                if (parametri.Etichetta != null) filters += "&etichetta=" + Uri.EscapeDataString(parametri.Etichetta);
                // Page is appended through its string form without escaping; when Page is null, no
                // page parameter is sent.
                if (parametri.Page != null) filters += "&page=" + parametri.Page;

                apiUrl += filters;

                try
                {
                    var jsonResponse = await apiService.GetStringAsync(apiUrl);
                    var data = JsonSerializer.Deserialize<SearchApi>(jsonResponse);

                    // Unlike the first loader, a null response or null items is ignored silently:
                    // Errore, Contatori and MessaggioApi are left untouched.
                    if (data != null && data.items != null)
                    {
                        switch (type)
                        {
                            case "destinazione":
                                if (data.items.destinazione != null)
                                    Destinazioni = _destinazioni?.Concat(data.items.destinazione).ToList() ?? data.items.destinazione;
                                break;
                            case "evento":
                                if (data.items.evento != null)
                                    Eventi = _eventi?.Concat(data.items.evento).ToList() ?? data.items.evento;
                                break;
                            case "struttura":
                                if (data.items.struttura != null)
                                    Strutture = _strutture?.Concat(data.items.struttura).ToList() ?? data.items.struttura;
                                break;
                            case "post":
                                if (data.items.post != null)
                                    Posts = _posts?.Concat(data.items.post).ToList() ?? data.items.post;
                                break;
                            case "itinerario":
                                if (data.items.itinerario != null)
                                    Itinerari = _itinerari?.Concat(data.items.itinerario).ToList() ?? data.items.itinerario;
                                break;
                            case "tappa":
                                if (data.items.tappa != null)
                                    Tappe = _tappe?.Concat(data.items.tappa).ToList() ?? data.items.tappa;
                                break;
                            case "interesse":
                                if (data.items.interesse != null)
                                    Interessi = _interessi?.Concat(data.items.interesse).ToList() ?? data.items.interesse;
                                break;

                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    // Failures here go to MessaggioApi, not Errore, so Errore keeps its last
                    // value.
                    MessaggioApi = ex.Message;
                }
                catch (Exception ex)
                {
                    MessaggioApi = ex.Message;
                }
            });
        }
    }
}
