using System;
using System.ComponentModel.DataAnnotations;
using QuaroVio.Models;

namespace QuaroVio.Controls;

public partial class SocialControl
{
    /// <summary>
    /// Registered under the name "Socials", which differs from the field name. The default list is
    /// a single instance shared by every control that never sets the property.
    /// </summary>
    public static readonly BindableProperty SocialProperty =
        BindableProperty.Create(
            propertyName: "Socials",
            returnType: typeof(List<SocialCard>),
            declaringType: typeof(SocialControl),
            defaultValue: new List<SocialCard>(), // Inizializza con una lista vuota di default
            defaultBindingMode: BindingMode.OneWay);

    public List<SocialCard> Socials
    {
        get => (List<SocialCard>)GetValue(SocialProperty);
        set => SetValue(SocialProperty, value);
    }

    /// <summary>
    /// Bound to each icon's tap, where the parameter carries that item's Url. A null or malformed
    /// Url only gets logged, because new Uri throws inside the try.
    /// </summary>
    private async void OnLinkUrlTapped(object sender, TappedEventArgs e)
    {
        // Verifica che sia stato passato un URL
        if (e.Parameter != null)
        {
            string url = e.Parameter.ToString();
            try
            {
                // Apre l'URL nel browser del dispositivo
                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(url));
            }
            catch (Exception ex)
            {
                // Gestione di eventuali errori
                Console.WriteLine($"Errore nell'aprire l'URL: {ex.Message}");
            }
        }
        else
        {
            Console.WriteLine("Il sender non è un Label.");
        }
    }


    public SocialControl()
    {
        InitializeComponent();
        // The XAML bindings to Socials resolve against the control itself, so an outer
        // BindingContext does not reach them.
        BindingContext = this; // Imposta il BindingContext del controllo
    }
}
