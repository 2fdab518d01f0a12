/*
 * Loads the ente summary from the "summary" endpoint and exposes it as bindable properties: the
 * summary, its count items, event cards, news cards, an error text and a visibility flag.
 * LoadEnteDataAsync hides the content, then fetches and deserializes a SummaryEnteApi inside
 * Task.Run. It fills the properties and shows the content only after a usable response; on any
 * failure it stores the message in Errore and keeps the content hidden. Setters raise
 * PropertyChanged only when the value or reference changes.
 */
using System.ComponentModel;
using System.Security.Cryptography;
using QuaroVio.Services;
using QuaroVio.Models;

using System.Text.Json;
using System.Runtime.CompilerServices;

namespace QuaroVio.Models.ViewModels
{
    public class SummaryEnteViewModel : INotifyPropertyChanged
    {
        EnteSummary? Ente;
        string errore = string.Empty;
        List<EnteSummaryCountItems> Items;
        List<CardItem> Eventi;
        List<CardItemNotizia> Notizie;
        bool isContentVisible = false;

		public SummaryEnteViewModel()
        {
        }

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
        public EnteSummary? EnteSummary
        {
            get => Ente;
            set
            {
                if (Ente != value)
                {
                    Ente = value;
                    OnPropertyChanged(nameof(EnteSummary));
                }
            }
        }

        public List<EnteSummaryCountItems> EnteSummaryCountItems
        {
            get => Items;
            set
            {
                if (Items != value)
                {
                    Items = value;
                    OnPropertyChanged(nameof(EnteSummaryCountItems));
                }
            }
        }

        public List<CardItem> EventiList
        {
            get => Eventi;
            set
            {
                if (Eventi != value)
                {
                    Eventi = value;
                    OnPropertyChanged(nameof(EventiList));
                }
            }
        }

        public List<CardItemNotizia> NotizieList
        {
            get => Notizie;
            set
            {
                if (Notizie != value)
                {
                    Notizie = value;
                    OnPropertyChanged(nameof(NotizieList));
                }
            }
        }


        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only this first visibility change happens on the caller's thread; every later update
        /// runs on a thread-pool thread inside Task.Run.
        /// </summary>
        public async Task LoadEnteDataAsync()
        {
            IsContentVisible = false;
            await Task.Run(async () =>
            {
                var apiService = ApiService.Instance;
                var apiUrl = apiService.GetApiUrl("summary");

                try
                {
                    var jsonResponse = await apiService.GetStringAsync(apiUrl);
                    var data = JsonSerializer.Deserialize<SummaryEnteApi>(jsonResponse);

                    if (data != null && data.Data != null)
                    {
                        // The summary and the count items are assigned even when they are null in
                        // the response, while events and news keep their previous lists when
                        // absent.
                        this.EnteSummary = data.Data.Ente;
                        Errore = "";
                        this.EnteSummaryCountItems = data.Data.CountItems;
                        if(data.Data.Eventi != null)
                        {
                            this.EventiList = data.Data.Eventi;
                        }
                        if (data.Data.Notizie != null)
                        {
                            this.NotizieList = data.Data.Notizie;
                        }
                        // Visibility turns on only after every assignment, so a view bound to it
                        // appears with all data already set.
                        IsContentVisible = true;
                    }
                    else
                    {
                        // A body of the literal null, or a response without Data, is treated as an
                        // empty response.
                        Errore = "Risposta da API vuota";
                        IsContentVisible = false;
					}
                }
                catch (HttpRequestException ex)
                {
                    // Both catch blocks keep only the message and hide the content; properties
                    // filled by an earlier successful load are not cleared.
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
