/*
 * Shows a titled list of links as a reusable view and opens a link's URL in the system handler
 * when it is tapped, with the XAML binding to this control's own TitoloSezione and Links
 * properties.
 */
using System;
using QuaroVio.Models;

namespace QuaroVio.Controls;

public partial class LinksControl : ContentView
{
    public LinksControl()
    {
        InitializeComponent();
        // Pointing the binding context at the control itself lets its XAML bind directly to
        // TitoloSezione and Links.
        BindingContext = this;
    }

    public static readonly BindableProperty TitoloProperty =
        BindableProperty.Create(
            nameof(TitoloSezione),
            typeof(string),
            typeof(LinksControl),
            string.Empty);

    public string TitoloSezione
    {
        get { return (string)GetValue(TitoloProperty); }
        set { SetValue(TitoloProperty, value); }
    }

    public static readonly BindableProperty LinksProperty =
        BindableProperty.Create(
            nameof(Links),
            typeof(List<Link>),
            typeof(LinksControl),
            new List<Link>());

    public List<Link> Links
    {
        get { return (List<Link>)GetValue(LinksProperty); }
        set { SetValue(LinksProperty, value); }
    }

    private async void OnLinkUrlTapped(object sender, TappedEventArgs e)
    {
        if (e.Parameter != null)
        {
            string url = e.Parameter.ToString();
            try
            {
                // Both building the Uri, which throws on a malformed or relative string, and
                // launching it sit inside the try, so either failure is only logged.
                await Launcher.OpenAsync(new Uri(url));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore nell'aprire l'URL: " + ex.Message);
            }
        }
        else
        {
            Console.WriteLine("Il sender non è un Label.");
        }
    }
}
