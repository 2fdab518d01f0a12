/*
 * Loads map markers from the "markers" endpoint on a thread-pool task and exposes them, together
 * with a server message and an error text, as change-notifying properties. Markers starts as an
 * empty list.
 */
using System.ComponentModel;
using System.Text.Json;
using QuaroVio.Services;

namespace QuaroVio.Models.ViewModels
{
    public class MapViewModel : INotifyPropertyChanged
    {
        private string _messaggioApi = string.Empty;
        private string _errore = string.Empty;
        private List<ResultMap> _markers = new();

        public string MessaggioApi
        {
            get => _messaggioApi;
            set
            {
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

        public List<ResultMap> Markers
        {
            get => _markers;
            set
            {
                if (_markers != value)
                {
                    _markers = value;
                    OnPropertyChanged(nameof(Markers));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public async Task LoadDataAsync()
        {
            // The property setters, and thus PropertyChanged, run on a thread-pool thread.
            await Task.Run(async () =>
            {
                // Esegui la chiamata API
                var apiService = ApiService.Instance;
                string apiUrl = apiService.GetApiUrl("markers");
                
                try
                {
                    var responseString = await apiService.GetStringAsync(apiUrl);

                    // Elabora la risposta
                    var json_res = JsonSerializer.Deserialize<MapMarkerApi>(responseString);

                    if(json_res != null) {
                        // Aggiorna la UI con i markers
                        Errore = "";
                        // An empty message does not overwrite MessaggioApi, so a message from an
                        // earlier load stays visible.
                        if (json_res.Messaggio != "") {
                            MessaggioApi = json_res.Messaggio;
                        }
                        // A null or empty item list keeps the previous markers instead of clearing
                        // the map.
                        if(json_res.Items != null && json_res.Items.Count > 0)
                        {
                            Markers = json_res.Items;
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    // On failure, only Errore changes; the markers and message from the last
                    // successful load remain.
                    Errore = ex.Message;
                }
                catch(Exception ex)
                {
                    Errore = ex.Message;
                }
            });
        }
    }
}
