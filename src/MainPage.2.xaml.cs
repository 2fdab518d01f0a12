using System;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Maui.Controls;
using QuaroVio.Models;
using QuaroVio.Services;
using QuaroVio.Controls; // Importa lo spazio dei nomi dove hai spostato il UserControl
using QuaroVio.Service;
using QuaroVio.Pages;
using QuaroVio.Pages.Elementi;
using QuaroVio.Resources;

namespace QuaroVio;

public partial class MainPage : BasePage
{
    object locker = new object();

    public MainPage()
    {
        InitializeComponent();  // Carico XAML

        // The constructor returns early when there is no internet access, so the retry command,
        // the page binding context and the first load are never set up in that case.
        bool isConnected = Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
        if(!isConnected)
        {
            // Gestire la mancanza di connessione, ad esempio mostrando un messaggio all'utente
            controlErrore.BindingContext = new StackErrore(Strings.ErroreConnessioneInternet);
            return; // Non procedere con il caricamento dei dati se non c'è connessione
        }
        else
        {
            EnteSummary? enteSummary = DataManager.EnteSummary;

            if (enteSummary == null)
            {
                controlErrore.BindingContext = new StackErrore(Strings.ErroreConnessione);
            }
            else
            {
                controlErrore.BindingContext = new StackErrore(Strings.ErroriConnessioneServer);
            }
        }

        // Retry goes through the same locked loader, so repeated taps wait up to ten seconds and
        // are otherwise dropped.
        controlErrore.ReloadData = new Command(() => TryLoadEventMain(this, EventArgs.Empty));

        BindingContext = this;

        LoadingOverlay.IsVisible = false; // Nascondi l'overlay di caricamento

        TryLoadEventMain(this, EventArgs.Empty);
    }

    private async void TryLoadEventMain(object? sender, EventArgs e)
    {
        // The lock is held across an await in an async void handler; Monitor.Exit must run on the
        // thread that entered, so this relies on the UI synchronization context resuming on the
        // same thread.
        if(Monitor.TryEnter(locker, TimeSpan.FromSeconds(10)))
        {
            try
            {
                LoadingOverlay.IsVisible = true; // Mostra l'overlay di caricamento

                // Waits three seconds before loading, so the overlay is always visible for at
                // least that long.
                await Task.Delay(3000);

                // The error panel is shown only when no summary could be loaded; a cached summary
                // counts as success.
                if (!LoadAllEvent())
                    controlErrore.IsVisible = true;
                else
                    controlErrore.IsVisible = false;
            }
            finally
            {
                LoadingOverlay.IsVisible = false; // Nascondi l'overlay di caricamento
            }
            
            Monitor.Exit(locker);
        }
    }

    private bool LoadAllEvent()
    {
        // A summary already held by DataManager skips the service call entirely.
        if(DataManager.EnteSummary != null)
            return true;

        EnteSummary? enteSummary = GestioneSoftware.Instance.MyAriaService.GetEnteSummary() ?? null;


        if (enteSummary == null)
            return false;
    
        EnteSummary = enteSummary;

        return true;
    }

    private async void OpenDetailClicked(object? sender, EventArgs e)
    {
        // con Navigator una pagina ha al suo interno tante istanze della stessa pagina posso istanziarla e passarla come argomento per visuaizzarla
        try
        {
            EventsPage eventPage = new EventsPage();

            await App.Controller!.NavigationToPage(eventPage);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Errore", $"Impossibile aprire la pagina: {ex.Message}", "OK");
        }
    }

}
