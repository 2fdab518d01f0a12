/*
 * A reusable view that shows a titled list of multimedia entries and opens their audio, video or
 * web links when tapped. The title and the list are bindable properties, and the control makes
 * itself its own binding context so its XAML reads them directly. Audio and video taps build a
 * small HTML page around the tapped URL and show it in a modal PopUpPage. Web links go to the
 * system launcher instead.
 */
using System.Collections.ObjectModel;
using System.Net;
using QuaroVio.Converters;
using QuaroVio.Models;
using QuaroVio.Pages;
using QuaroVio.Resources;

namespace QuaroVio.Controls;

public partial class RepertorioMultimedialeControl : ContentView
{
    /// <summary>
    /// Registered under the TitoloSezione name with an empty-string default; two-way binding lets
    /// changes made here flow back to the bound source.
    /// </summary>
    public static readonly BindableProperty TitoloProperty = BindableProperty.Create(
       nameof(TitoloSezione),
       typeof(string),
       typeof(RepertorioMultimedialeControl),
       string.Empty,
       BindingMode.TwoWay
       );

    /// <summary>
    /// Values are copied from the base model when the Item is built, so reassigning a property on
    /// the original afterwards does not change the Item.
    /// </summary>
    public class Item : RepertorioMultimediale
    {
        public string HtmlAudio { get; set; }

        public Item(RepertorioMultimediale baseModel, string htmlAudio)
        {
            Titolo = baseModel.Titolo;
            Tipo = baseModel.Tipo;
            Descrizione = baseModel.Descrizione;
            Licenza = baseModel.Licenza;
            LicenzaUrl = baseModel.LicenzaUrl;
            Crediti = baseModel.Crediti;
            Autori = baseModel.Autori;
            Url = baseModel.Url;
            HtmlAudio = htmlAudio;
        }
    }

    ObservableCollection<Item> Items { get; set; }

    public RepertorioMultimedialeControl()
    {
        InitializeComponent();

        // Bindings in the XAML resolve against this control's own TitoloSezione and
        // RepertorioMultimediale rather than an inherited context.
        BindingContext = this;
    }

    public string TitoloSezione
    {
        get => (string)GetValue(TitoloProperty);
        set => SetValue(TitoloProperty, value);
    }

    /// <summary>
    /// The default list is created once at registration, so every control never given a list shares
    /// that same instance.
    /// </summary>
    public static readonly BindableProperty RepertorioMultimedialeProperty = BindableProperty.Create(
        nameof(RepertorioMultimediale),
        typeof(List<RepertorioMultimediale>),
        typeof(RepertorioMultimedialeControl),
        new List<RepertorioMultimediale>(),
        BindingMode.TwoWay
    );

    public List<RepertorioMultimediale> RepertorioMultimediale
    {
        get => (List<RepertorioMultimediale>)GetValue(RepertorioMultimedialeProperty);
        set => SetValue(RepertorioMultimedialeProperty, value);
    }

    private async void OnLinkAudioTapped(object sender, TappedEventArgs e)
    {
        // The tap parameter carries the URL; a null or empty value leaves the handler without
        // doing anything.
        var url = e?.Parameter;
        if (url is not null)
        {
            var urlString = url.ToString();
            if (!string.IsNullOrEmpty(urlString))
            {
                var popupModel = new PopUp()
                {
                    Titolo = LocalizationResourceManager.GetString("Ascola il file audio"),
                };

                // Encoding turns quotes and angle brackets into entities, so a URL such as a'b
                // becomes a&#39;b and cannot close the single-quoted src attribute.
                var srcAttribute = WebUtility.HtmlEncode(urlString);

                var html = $@"
                <html>
                    <body>
                        <div>
                            <audio controls style='width:100%;'>
                                <source src='{srcAttribute}' type='audio/mpeg'>
                                Il tuo browser non supporta il tag audio.
                            </audio>
                        </div>
                    </body>
                </html>";

                popupModel.Html = html;
                await Navigation.PushModalAsync(new PopUpPage(popupModel));
            }
        }
    }

    /// <summary>
    /// Same flow as the audio handler, but with an mp4 video element sized to the full page.
    /// </summary>
    private async void OnLinkVideoTapped(object sender, TappedEventArgs e)
    {
        var url = e?.Parameter;
        if (url is not null)
        {
            var urlString = url.ToString();
            if (!string.IsNullOrEmpty(urlString))
            {
                var popupModel = new PopUp()
                {
                    Titolo = LocalizationResourceManager.GetString("Video"),
                };

                var srcAttribute = WebUtility.HtmlEncode(urlString);

                var html = $@"
                <html>
                    <body>
                        <video controls style='width:100%;height:100%;'>
                            <source src='{srcAttribute}' type='video/mp4'>
                            Il tuo browser non supporta il tag video.
                        </video>
                    </body>
                </html>";

                popupModel.Html = html;
                await Navigation.PushModalAsync(new PopUpPage(popupModel));
            }
        }
    }

    private async void OnLinkUrlTapped(object sender, TappedEventArgs e)
    {
        var url = e?.Parameter;
        if (url is not null)
        {
            var urlString = url.ToString();
            // Logica da eseguire quando si clicca sull'etichetta
            try
            {
                // Unlike the other handlers there is no empty check here: new Uri throws for an
                // empty or relative string, and the catch below only logs it.
                await Launcher.OpenAsync(new Uri(urlString));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore nell'aprire l'URL: " + ex.Message);
            }
        }
        else
        {
            // Reached only when the tap parameter is null.
            Console.WriteLine("Il sender non è un Label.");
        }
    }

}
