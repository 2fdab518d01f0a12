/*
 * Loads one item's details by id from the "details" endpoint and exposes the item, a loading flag,
 * the server message and an error text as change-notifying properties for a bound page. Every
 * LoadDataAsync call cancels the previous one through the shared _cts and creates a new source, so
 * only the most recent request's token stays live. CancelLoadData cancels the current request
 * without starting another. Errore is filled either from a non-empty server message or from the
 * exception that ended the load.
 */
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Text.Json;
using QuaroVio.Services;

namespace QuaroVio.Models.ViewModels
{
    public class DettagliItemViewModel : INotifyPropertyChanged
    {
        private CancellationTokenSource _cts;
        /// <summary>
        /// Because the setter only notifies on change, the IsLoading = true at the start of the
        /// first load raises no event; the page already sees the loading state.
        /// </summary>
        private bool isLoading = true; // Indica se stiamo caricando i dati innanzitutto
        private string _messaggio = string.Empty;
        private string _errore = string.Empty;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public string Messaggio
        {
            get => _messaggio;
            set
            {
                if (_messaggio != value)
                {
                    _messaggio = value;
                    OnPropertyChanged(nameof(Messaggio));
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
        /// <summary>
        /// Private auto-property backing Item; only the Item setter raises the change event.
        /// </summary>
        private DettagliItem _item { get; set; }

        public DettagliItem Item
        {
            get => _item;
            set
            {
                if (_item != value)
                {
                    _item = value;
                    OnPropertyChanged(nameof(Item));
                }
            }
        }


        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Leaves _cts in place, so the next LoadDataAsync cancels it again before replacing it.
        /// </summary>
        public void CancelLoadData()
        {
            // Cancella eventuali task precedenti
            _cts?.Cancel();
        }

        /// <summary>
        /// Example: post_id 42 requests the details URL with "?id=42", plus "&amp;html=1" when
        /// isHtml is true.
        /// </summary>
        public async Task LoadDataAsync(int post_id, bool isHtml = false)
        {
            // Cancella eventuali task precedenti
            _cts?.Cancel();
            // The finally block compares against this new source to tell whether this call is
            // still the latest one.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            // Esegui la chiamata API
            var apiService = ApiService.Instance;

            string apiUrl = apiService.GetApiUrl("details") + "?id=" + post_id;
            if(isHtml)
            {
                apiUrl += "&html=1";
            }
            try
            {
                // State is reset before the await so a previous error or message is not shown
                // while the new request runs.
                IsLoading = true;
                Errore = "";
                Messaggio = "";
                
                var response = await apiService.GetStringAsync(apiUrl, token);

                // A cancellation that arrives after the response has come back still stops here,
                // before Item or Messaggio are touched. The OperationCanceledException handler
                // then runs and leaves Errore as it was reset.
                token.ThrowIfCancellationRequested();
                
                // Elabora la risposta
                var json_res = JsonSerializer.Deserialize<ItemApi>(response);

                    if (json_res != null) {
                        // A non-empty server message takes precedence: Item is left as it was and
                        // the message is the error the page shows.
                        if(json_res.Messaggio != "")
                        {
                            Messaggio = json_res.Messaggio;
                            Errore = json_res.Messaggio;
                        }
                        else
                        {
                            Item = json_res.Data;
                        }
                    }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not reported to the page; only the console gets a line.
                Console.WriteLine("LoadDataAsync è stato cancellato.");
            }
            catch (HttpRequestException ex) {
                Errore = "Errore di rete: " +  ex.Message;
                Console.WriteLine($"HttpRequestException in LoadDataAsync: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Also catches JsonException from malformed response bodies, shown with the
                // generic prefix.
                Errore = "Errore generico: " + ex.Message;
                Console.WriteLine($"Eccezione generica in LoadDataAsync: {ex.Message}");
            }
            finally
            {
                // A load superseded by a newer one leaves IsLoading to that newer load.
                if (token == _cts.Token)
                    IsLoading = false;
            }
        }
    }
}
