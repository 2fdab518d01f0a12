/*
 * Prepares the item detail page each time it appears. It reads an animated HTML snippet from the
 * app package, subscribes to location updates, hides every optional section and fills the static
 * labels with localized text, then loads the item through the view model if none is held yet. When
 * the view model reports no error, each section is shown only when the item carries data for it,
 * and the coordinates build a Leaflet map page for a WebView. Finally the loading flag is cleared
 * and either the data block or the error block is revealed, depending on ViewModel.Errore.
 */
using QuaroVio.Models;
using QuaroVio.Controls;
using QuaroVio.Helpers;
using QuaroVio.Services;
using QuaroVio.Resources;
using Microsoft.Extensions.DependencyInjection;

namespace QuaroVio.Pages
{
    public partial class DettaglioItem : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            using Stream stream = await FileSystem.OpenAppPackageFileAsync("gif_traveler.html");
            using StreamReader reader = new StreamReader(stream);
            string htmlContent = await reader.ReadToEndAsync();
            // BaseUrl makes relative references inside the snippet resolve against the Android
            // asset folder, where packaged files are served.
            GifTraveler.Source = new HtmlWebViewSource
            {
                Html = htmlContent,
                BaseUrl = "file:///android_asset/"
            };
            // The handler is attached only when the background task exists, so a page built
            // without it simply gets no location updates.
            if (_geolocationBackgroundTask != null)
            {
                _geolocationBackgroundTask.LocationUpdated += OnLocationUpdated;
            }
            Shell.SetTabBarIsVisible(this, false);
            // Both outcome blocks start hidden, and only one of them is revealed at the end, once
            // the load and layout are done.
            secErrore.IsVisible = false;
            secDati.IsVisible = false;
            imgClassificazioneAgriturismo.IsVisible = false;
            lblTipologia.IsVisible = false;
            // Labels are refilled from the localization lookup on every appearance, and a colon is
            // appended to the labels that precede a value.
            lblTelefono.Text = LocalizationResourceManager.GetString("Telefono") + ":";
            lblCellulare.Text = LocalizationResourceManager.GetString("Cellulare") + ":";
            lblFasciaPrezzo.Text = LocalizationResourceManager.GetString("Fascia di prezzo");
            lblPiva.Text = LocalizationResourceManager.GetString("Piva") + ":";
            lblStatoStruttura.Text = LocalizationResourceManager.GetString("Stato struttura");
            titoloDestinazioni.Text = LocalizationResourceManager.GetString("Destinazioni collegate");
            lblUrlEvento.Text = LocalizationResourceManager.GetString("Pagina dell'evento");
            lblUrlRegistrazione.Text = LocalizationResourceManager.GetString("Pagina per la registrazione all'evento");
            titoloStrutture.Text = LocalizationResourceManager.GetString("Strutture collegate");
            titoloProdottiTipici.Text = LocalizationResourceManager.GetString("Prodotti Tipici");
            lblDifficolta.Text = LocalizationResourceManager.GetString("Difficoltà") + ":";
            lblDurata.Text = LocalizationResourceManager.GetString("Durata (in giorni)") + ":";
            lblDistanza.Text = LocalizationResourceManager.GetString("Distanza (in Km)") + ":";
            lblQuotaMassima.Text = LocalizationResourceManager.GetString("Quota massima") + ":";
            lblQuotaMinima.Text = LocalizationResourceManager.GetString("Quota minima") + ":";
            lblTipoItinerario.Text = LocalizationResourceManager.GetString("Tipo itinerario") + ":";
            lblModalitaPartecipazione.Text = LocalizationResourceManager.GetString("Modalità di partecipazione");
            lblInfoAccessibilita.Text = LocalizationResourceManager.GetString("Informazioni sull'accessibilità");
            titoloTappe.Text = LocalizationResourceManager.GetString("Le tappe del'itinerario");
            // Optional sections are reset to hidden here and turned on further down only when the
            // item has matching data. This way, an appearance with an already loaded item
            // re-derives visibility from scratch.
            sezioneGalleriaImmagini.IsVisible = false;
            controlRepertorioMultimediale.IsVisible = false;
            controlSponsor.IsVisible = false;
            sezioneParagrafi.IsVisible = false;
            sezioneDettagli.IsVisible = false;
            sezioneMappa.IsVisible = false;
            lblPosizione.IsVisible = false;
            // This flag is set by one combined check over many item fields and is then applied
            // once to sezioneDettagli.
            bool rendiSezioneDettagliVisibile = false;
            // The load runs only when no item is held, so returning to the page reuses the loaded
            // item and only re-applies the layout.
            if (ViewModel.Item == null)
            {
                await ViewModel.LoadDataAsync(_idItem, false);
                if (!string.IsNullOrEmpty(ViewModel.Errore))
                {
                    // Only the error text is passed to the error control here; which block becomes
                    // visible is decided at the end of the method.
                    controlErrore.Errore = ViewModel.Errore;
                }
                // A load cancelled because the page was left brings neither item nor error; the
                // next appearance loads again.
                if (ViewModel.Item == null && string.IsNullOrEmpty(ViewModel.Errore))
                    return;
            }
            // Everything in this block reads ViewModel.Item, so it relies on a load that ended
            // without an error having set the item.
            if (string.IsNullOrEmpty(ViewModel.Errore))
            {
                Title = ViewModel.Item.Titolo.ToString();
                // The heart button is hidden for the types post, interesse and prodotto_tipico.
                // Other types call LoadFavoriteIds before UpdateHeartIcon, in that order.
                if (ViewModel.Item.Tipo == "post" || ViewModel.Item.Tipo == "interesse" || ViewModel.Item.Tipo == "prodotto_tipico")
                {
                    secHeartButton.IsVisible = false;
                }
                else
                {
                    LoadFavoriteIds();
                    UpdateHeartIcon();
                }
                // For a struttura with a classification, the values 1 to 5 select the matching
                // image; for example, 3 sets cat_agriturismo_3.png. Any other value leaves Source
                // unchanged, but the image is still made visible. A struttura without a
                // classification shows the tipologia label instead.
                if (ViewModel.Item.Tipo == "struttura" && ViewModel.Item.ClassificazioneAgriturismo.HasValue)
                {
                    var classificazione = ViewModel.Item.ClassificazioneAgriturismo;
                    if (classificazione.HasValue)
                    {
                        switch (classificazione.Value)
                        {
                            case 1:
                                imgClassificazioneAgriturismo.Source = "cat_agriturismo_1.png";
                                break;
                            case 2:
                                imgClassificazioneAgriturismo.Source = "cat_agriturismo_2.png";
                                break;
                            case 3:
                                imgClassificazioneAgriturismo.Source = "cat_agriturismo_3.png";
                                break;
                            case 4:
                                imgClassificazioneAgriturismo.Source = "cat_agriturismo_4.png";
                                break;
                            case 5:
                                imgClassificazioneAgriturismo.Source = "cat_agriturismo_5.png";
                                break;
                        }
                    }
                    imgClassificazioneAgriturismo.IsVisible = true;
                }
                else if (ViewModel.Item.Tipo == "struttura")
                {
                    lblTipologia.IsVisible = true;
                }
                // The unit word depends on TempoLettura: a value of 1 or 0 keeps Minuto, while 2
                // or more switches to Minuti. When the value is null, the label text is left as it
                // was.
                if (ViewModel.Item?.TempoLettura is not null)
                {
                    lblTempoLetturaMinuti.Text = LocalizationResourceManager.GetString("Minuto");
                    if (ViewModel.Item.TempoLettura > 1)
                    {
                        lblTempoLetturaMinuti.Text = LocalizationResourceManager.GetString("Minuti");
                    }
                }
                if (ViewModel.Item?.Paragrafi != null && ViewModel.Item.Paragrafi.Count > 0)
                {
                    sezioneParagrafi.IsVisible = true;
                }
                // The short description is hidden for null or empty text; this label is not part
                // of the reset above.
                if (string.IsNullOrEmpty(ViewModel.Item.DescrizioneBreve))
                {
                    lblDescrizioneBreve.IsVisible = false;
                }
                if (ViewModel.Item.Links != null && ViewModel.Item.Links.Any())
                {
                    controlLinks.TitoloSezione = LocalizationResourceManager.GetString("Collegamenti utili");
                    controlLinks.Links = ViewModel.Item.Links;
                    controlLinks.IsVisible = true;
                }
                // Both dates must be present for the label to be filled. Equal dates show a single
                // date; different ones read "Dal A Al B", with the localized words placed around
                // the two values.
                if (!string.IsNullOrEmpty(ViewModel.Item?.DataInizio) && !string.IsNullOrEmpty(ViewModel.Item.DataFine))
                {
                    string dataInizio = ViewModel.Item.DataInizio;
                    string dataFine = ViewModel.Item.DataFine;
                    string Date = "";
                    if (dataInizio == dataFine)
                    {
                        Date = dataInizio;
                    }
                    else
                    {
                        Date = LocalizationResourceManager.GetString("Dal") + " " + dataInizio + " " + LocalizationResourceManager.GetString("Al") + " " + dataFine;
                    }
                    lblDate.Text = Date;
                }
                if (ViewModel.Item?.Immagini != null && ViewModel.Item.Immagini.Any())
                {
                    controlGalleriaImmagini.Titolo = LocalizationResourceManager.GetString("Galleria immagini");
                    controlGalleriaImmagini.GalleriaImmagini = ViewModel.Item.Immagini;
                    sezioneGalleriaImmagini.IsVisible = true;
                }
                if (ViewModel.Item?.RepertorioMultimediale != null && ViewModel.Item.RepertorioMultimediale.Any())
                {
                    controlRepertorioMultimediale.TitoloSezione = LocalizationResourceManager.GetString("Archivio Multimediale");
                    controlRepertorioMultimediale.RepertorioMultimediale = ViewModel.Item.RepertorioMultimediale;
                    controlRepertorioMultimediale.IsVisible = true;
                }
                if (ViewModel.Item?.Socials != null && ViewModel.Item.Socials.Any())
                {
                    controlSocial.Socials = ViewModel.Item.Socials;
                }
                if (ViewModel.Item?.Sponsor != null && ViewModel.Item.Sponsor.Any())
                {
                    controlSponsor.Sponsor = ViewModel.Item.Sponsor;
                    controlSponsor.IsVisible = true;
                }
                // A ShowTappeLink value of true hides the stages section. A value of null or false
                // leaves the section's visibility unchanged, since it is not reset above.
                if (ViewModel.Item?.ShowTappeLink != null && ViewModel.Item.ShowTappeLink.HasValue && ViewModel.Item.ShowTappeLink.Value)
                {
                    SezioneTappe.IsVisible = false;
                }
                // The coordinates are stored for CaricaPosizioneAsync, which is started without
                // being awaited, so the map page is built while that call runs.
                if (ViewModel.Item.Lat != null && ViewModel.Item.Lon != null)
                {
                    _poiLat = ViewModel.Item.Lat.GetValueOrDefault();
                    _poiLon = ViewModel.Item.Lon.GetValueOrDefault();
                    CaricaPosizioneAsync();
                    // The coordinate's ToString output follows the current culture, so any decimal
                    // comma is replaced with a dot for JavaScript; for example, 45,123 becomes
                    // 45.123.
                    string script = $@"
                        L.marker([{ViewModel.Item.Lat.ToString().Replace(",", ".")}, {ViewModel.Item.Lon.ToString().Replace(",", ".")}]).addTo(map);";
                    // The doubled braces in this interpolated string produce literal braces for
                    // the CSS and the tile URL template. The map is centred on the item at zoom
                    // 17, and the marker script is appended after the tile layer.
                    var htmlSource = new HtmlWebViewSource
                    {
                        Html = $@"
                        <!DOCTYPE html>
                        <html>
                        <head>
                            <meta name='viewport' content='initial-scale=1, maximum-scale=1'>
                            <style>
                                #map {{ height: 100%; width: 100%; }}
                                html, body {{ height: 100%; margin: 0; padding: 0; }}
                            </style>
                            <link rel='stylesheet' href='https://unpkg.com/leaflet@1.7.1/dist/leaflet.css' />
                            <script src='https://unpkg.com/leaflet@1.7.1/dist/leaflet.js'></script>
                        </head>
                        <body>
                            <div id='map'></div>
                            <script>
                                var map = L.map('map').setView([{ViewModel.Item.Lat.ToString().Replace(",", ".")}, {ViewModel.Item.Lon.ToString().Replace(",", ".")}], 17);
                                L.tileLayer('https://{{s}}.tile.openstreetmap.org/{{z}}/{{x}}/{{y}}.png', {{
                                    attribution: 'Map data &copy; <a href=""https://www.openstreetmap.org/copyright"">OpenStreetMap</a> contributors'
                                }}).addTo(map);
                                {script}
                            </script>
                        </body>
                        </html>"
                    };
                    osmWebView.Source = htmlSource;
                    sezioneMappa.IsVisible = true;
                }
                // The details section is shown when at least one address, contact, coordinate,
                // date, route or period value is present.
                if (!string.IsNullOrEmpty(ViewModel.Item.Indirizzo) || !string.IsNullOrEmpty(ViewModel.Item.Proprietario) || !string.IsNullOrEmpty(ViewModel.Item.SitoWeb) || !string.IsNullOrEmpty(ViewModel.Item.Telefono) || !string.IsNullOrEmpty(ViewModel.Item.FasciaPrezzo) || !string.IsNullOrEmpty(ViewModel.Item.Cellulare) || !string.IsNullOrEmpty(ViewModel.Item.Email) || (ViewModel.Item.Lat != null && ViewModel.Item.Lon != null) || !string.IsNullOrEmpty(ViewModel.Item.DataInizio) || !string.IsNullOrEmpty(ViewModel.Item.DataFine) || !string.IsNullOrEmpty(ViewModel.Item.Difficolta) || !string.IsNullOrEmpty(ViewModel.Item.Durata) || !string.IsNullOrEmpty(ViewModel.Item.Distanza) || !string.IsNullOrEmpty(ViewModel.Item.QuotaMinima) || !string.IsNullOrEmpty(ViewModel.Item.QuotaMassima) || !string.IsNullOrEmpty(ViewModel.Item.TipoItinerario) || (ViewModel.Item.Periodo != null && ViewModel.Item.Periodo.Count > 0))
                {
                    rendiSezioneDettagliVisibile = true;
                }
                if (rendiSezioneDettagliVisibile)
                {
                    sezioneDettagli.IsVisible = true;
                }
            }
            // The loading flag is cleared only after the layout has been applied, and on the error
            // path as well.
            ViewModel.IsLoading = false;
            // Exactly one of the two outcome blocks becomes visible, chosen by whether an error
            // text is set.
            if (string.IsNullOrEmpty(ViewModel.Errore))
            {
                secDati.IsVisible = true;
            }
            else
            {
                secErrore.IsVisible = true;
            }
        }
    }
}
