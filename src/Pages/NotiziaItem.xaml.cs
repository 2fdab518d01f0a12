/*
 * Shows a single news item in a MAUI page. The constructor builds and binds the view model, sets a
 * localized title and stores the item id. Each time the page appears, the tab bar is hidden, the
 * item is loaded if none is held yet, and the publication date is formatted. Then either the data
 * section or the error section is revealed. Leaving the page restores the tab bar. Tap handlers
 * either push a detail page for an integer id or open a link in the external browser.
 */
using System.Globalization;
using QuaroVio.Models.ViewModels;
using QuaroVio.Resources;

namespace QuaroVio.Pages;

public partial class NotiziaItem : ContentPage
{
    private DettagliItemViewModel ViewModel { get; set; }
    private int _idItem { get; set; }
    public NotiziaItem(int Id)
    {
        InitializeComponent();
        // Created once per page instance, so an item loaded on first appearance is kept and reused
        // when the page appears again.
        ViewModel = new();
        BindingContext = ViewModel;
        Title = LocalizationResourceManager.GetString("Notizie_dal_comune");
        _idItem = Id;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        Shell.SetTabBarIsVisible(this, false);
        // Both sections start hidden, so neither shows while loading. Exactly one is made visible
        // at the end, depending on Errore.
        secErrore.IsVisible = false;
        secDati.IsVisible = false;

        if (ViewModel.Item == null)
        {
            await ViewModel.LoadDataAsync(_idItem, false);
            if (!string.IsNullOrEmpty(ViewModel.Errore))
            {
                controlErrore.Errore = ViewModel.Errore;
            }

        }
        if (string.IsNullOrEmpty(ViewModel.Errore))
        {
            if (!string.IsNullOrEmpty(ViewModel.Item?.DataPubblicazione))
            {
                // The format gives the full Italian weekday, a two-digit day and the full month
                // name, without the year. Text that fails to parse is shown unchanged.
                if (DateTime.TryParse(ViewModel.Item?.DataPubblicazione, out DateTime parsedDate))
                {
                    CultureInfo it = new("it-IT");
                    lblDate.Text = parsedDate.ToString("dddd dd MMMM", it);
                }
                else
                {
                    lblDate.Text = ViewModel.Item?.DataPubblicazione;
                }
            }
        }


        // Imposta IsLoading su false al termine del caricamento
        ViewModel.IsLoading = false;

        if(string.IsNullOrEmpty(ViewModel.Errore))
        {
            secDati.IsVisible = true;
        }
        else
        {
            secErrore.IsVisible = true;
        }

    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Undoes the hiding done in OnAppearing.
        Shell.SetTabBarIsVisible(this,true);
    }

    private async void OnItemTapped(object sender, TappedEventArgs e)
    {
        // Navigation happens only when a Frame or Label sender carries an int parameter. Other
        // taps are ignored.
        if (sender is Frame || sender is Label)
        {
            // Ottieni il parametro del comando
            if (e.Parameter is int id)
            {
                // Naviga verso la pagina di dettaglio passando l'ID dell'elemento cliccato
                await Navigation.PushAsync(new DettaglioItem(id));
            }


        }
    }

    private async void OnLinkUrlTapped(object sender, TappedEventArgs e)
    {
        // Ottieni l'URL dal parametro del comando
        var url = e.Parameter;

        if (url != null)
        {
            // The Uri constructor throws on malformed text. Because it sits inside the try, that
            // error is logged instead of escaping the handler.
            string urlString = url.ToString();
            try
            {
                // Apri l'URL nel browser esterno
                await Launcher.OpenAsync(new Uri(urlString));
            }
            catch (Exception ex)
            {
                // Gestisci eventuali errori
                Console.WriteLine("Errore nell'aprire l'URL: " + ex.Message);
            }
        }
        else
        {
            // Reached whenever the tap carries no parameter, so nothing is opened.
            Console.WriteLine("Il sender non è un Label.");
        }
    }

}
