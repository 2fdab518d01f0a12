/*
 * Fetches the "discover" endpoint and spreads its data into three lists (Temi, Etichette,
 * Interessi), plus a server message, an error text and a content-visibility flag, all with change
 * notification. LoadDataAsync hides the content first and runs the request on a thread-pool task.
 * Content becomes visible only when the response parses and its message is empty. A non-empty
 * message, a null parse or any exception leaves it hidden, with Messaggio or Errore telling why.
 */
using System.ComponentModel;
using System.Text.Json;
using QuaroVio.Services;

namespace QuaroVio.Models.ViewModels
{
    public class DiscoverCardViewModel : INotifyPropertyChanged
    {
        public string Errore
        {
            get => errore;
            set
            {
                if (errore != value)
                {
                    errore = value;
                    OnPropertyChanged(nameof(Errore));
                }
            }
        }

        public bool IsContentVisible
        {
            get => isContentVisible;
            set
            {
                if (isContentVisible != value)
                {
                    isContentVisible = value;
                    OnPropertyChanged(nameof(IsContentVisible));
                }
            }
        }
        private string errore = string.Empty;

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

        /// <summary>
        /// Has no initializer, so Messaggio is null until the first successful parse, unlike
        /// Errore, which starts empty.
        /// </summary>
        private string _messaggio;

        public List<ItemDiscoverCard> Temi
        {
            get => _temi;
            set
            {
                if (_temi != value)
                {
                    _temi = value;
                    OnPropertyChanged(nameof(Temi));
                }
            }
        }

        public List<ItemDiscoverCard> Etichette
        {
            get => _etichette;
            set
            {
                if (_etichette != value)
                {
                    _etichette = value;
                    OnPropertyChanged(nameof(Etichette));
                }
            }
        }

        public List<ItemDiscoverInteressiCard> Interessi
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

        private List<ItemDiscoverCard> _temi;
        private List<ItemDiscoverCard> _etichette;
        private List<ItemDiscoverInteressiCard> _interessi;
        private bool isContentVisible;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public async Task LoadDataAsync()
        {
            // Hidden before the request starts, so content from an earlier load is not shown while
            // reloading.
            IsContentVisible = false;

            // The setters below, and therefore PropertyChanged, run on a thread-pool thread rather
            // than on the caller's thread.
            await Task.Run(async () =>
            {
                // Esegui la chiamata API
                var apiService = ApiService.Instance;
                string apiUrl = apiService.GetApiUrl("discover");

                try
                {
                    var responseString = await apiService.GetStringAsync(apiUrl);

                    // Elabora la risposta
                    var json_res = JsonSerializer.Deserialize<DiscoverApi>(responseString);

                    if (json_res != null)
                    {
                        // Missing lists become empty lists, so bound views never receive null.
                        Temi = json_res.Data.Temi ?? new List<ItemDiscoverCard>();
                        Etichette = json_res.Data.Etichette ?? new List<ItemDiscoverCard>();
                        Interessi = json_res.Data.Interessi ?? new List<ItemDiscoverInteressiCard>();
                        Messaggio = json_res.Messaggio;
                        Errore = "";
                        // A non-empty message hides the content even though the three lists have
                        // already been replaced.
                        if (Messaggio != "")
                        {
                            IsContentVisible = false;
                            return;
                        }

                        IsContentVisible = true;
                        return;
                    }

                    // Reached only when deserialization yields null, as for a body of the JSON
                    // literal null. Messaggio keeps its previous value here.
                    Errore = "Risposta da API vuota";
                    IsContentVisible = false;
                }
                catch (HttpRequestException ex)
                {
                    // Errore gets the raw exception message; the lists and Messaggio keep their
                    // values from the last successful load.
                    Errore = ex.Message;
                    IsContentVisible = false;
                }
                catch (Exception ex)
                {
                    Errore = ex.Message;
                    IsContentVisible = false;
                }
            });
        }
    }
}
