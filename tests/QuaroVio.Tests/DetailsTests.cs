using QuaroVio.Models.ViewModels;
using QuaroVio.Pages;
using Xunit;

namespace QuaroVio.Tests;

public class DetailsTests : PhoneTest
{
    public DetailsTests(ApiFixture api) : base(api) { }

    /// <summary>
    /// Boots at the default position and taps btnShowMore on the home page, which lands on the
    /// town's detail page; several tests start from there.
    /// </summary>
    private void OpenTown()
    {
        Boot();
        Phone.Tap("btnShowMore");
    }

    [Fact]
    public void DetailsShowEverySectionTheItemFills()
    {
        OpenTown();

        var town = Screen();
        // The screen text begins with the page type and its title, so StartsWith tells which page
        // is on top.
        Assert.StartsWith("page: DettaglioItem: Borgo di Quaroni", town);
        Assert.Contains("Quaroni è un borgo medievale che domina la valle del fiume Vio.", town);
        // The description is shown as plain text, without its HTML tags.
        Assert.DoesNotContain("<strong>", town);
        Assert.Contains("[sezioneDettagli]", town);
        Assert.Contains("Piazza del Comune 1, Quaroni", town);
        Assert.Contains("[sezioneParagrafi]", town);
        Assert.Contains("[controlGalleriaImmagini]", town);
        Assert.Contains("Passeggiata nel borgo", town);
        Assert.Contains("Ufficio turistico", town);
        Assert.Contains("facebook.svg", town);
        Assert.Contains("Cantina Vio", town);
        Assert.Contains("[titoloDestinazioni] Destinazioni collegate", town);
        Assert.Contains("[titoloStrutture] Strutture collegate", town);
        Assert.Contains("[titoloProdottiTipici] Prodotti tipici", town);
        Assert.Contains("Anello della Rocca", town);
        // The marker sits at 43.3, 13.4, while Boot's default position is 43.318, 13.4. A
        // difference of 0.018 degrees of latitude is about 2.0 km, which the label below prints
        // with one decimal digit and a comma.
        Assert.Contains("L.marker([43.3, 13.4]).addTo(map);", town);
        // The phone stands 2 km north of the town.
        Assert.Contains("[lblPosizione] Ti stai trovando a 2,0 Km di distanza da questo punto di interesse", town);

        // A linked destination opens its own detail page on top of the town's.
        Phone.Tap("Rocca Vecchia");
        Assert.StartsWith("page: DettaglioItem: Rocca Vecchia", Screen());
    }

    [Fact]
    public void EachKindShowsItsOwnSections()
    {
        // This position is close enough to the hotel for its distance to fall below a kilometre.
        Boot(lat: 43.3052, lon: 13.4);
        Phone.Tap("Agriturismi");
        Phone.Tap("Agriturismo Le Querce");
        var agri = Screen();
        // Only the farm stay shows the classification image and only the hotel shows the type
        // label, so each kind hides the other's field.
        Assert.Contains("[imgClassificazioneAgriturismo] cat_agriturismo_3.png", agri);
        Assert.DoesNotContain("[lblTipologia]", agri);

        // Two Backs leave the detail and its archive, returning to the home page where the next
        // block can be tapped.
        Phone.Back();
        Phone.Back();
        Phone.Tap("Dove dormire");
        Phone.Tap("Hotel La Rocca");
        var hotel = Screen();
        Assert.Contains("[lblTipologia] Albergo", hotel);
        Assert.DoesNotContain("[imgClassificazioneAgriturismo]", hotel);
        Assert.Contains("[lblTelefono] Telefono:", hotel);
        // Under a kilometre the distance is in metres.
        Assert.Contains("Ti stai trovando a 316 mt di distanza", hotel);

        Phone.Back();
        Phone.Back();
        Phone.Tap("Festa della Musica");
        // A one-day event shows a single date; a range shows Dal and Al with both dates.
        Assert.Contains("[lblDate] 21/06/2027", Screen());
        Phone.Back();
        Phone.Tap("Sagra del Tartufo");
        Assert.Contains("[lblDate] Dal 10/10/2027 Al 12/10/2027", Screen());

        Phone.Back();
        Phone.Tap("Itinerari");
        Phone.Tap("Anello della Rocca");
        var itinerario = Screen();
        Assert.Contains("[titoloTappe] Le tappe dell'itinerario", itinerario);
        Assert.Contains("Camminamento di ronda", itinerario);
        // An itinerary lists its stops instead of a map section, and each stop opens as its own
        // detail page.
        Assert.DoesNotContain("[sezioneMappa]", itinerario);
        Phone.Tap("Camminamento di ronda");
        Assert.StartsWith("page: DettaglioItem: Camminamento di ronda", Screen());

        // Three Backs leave the stop, the itinerary and the archive before switching to the Altro
        // tab.
        Phone.Back();
        Phone.Back();
        Phone.Back();
        Phone.Tab("Altro");
        Phone.Tap("Magazine");
        Phone.Tap("Riapre il museo della rocca");
        var post = Screen();
        // The reading time reads minuto for one post and minuti for the other, and posts show no
        // heart button.
        Assert.Contains("[lblTempoLetturaMinuti] minuto", post);
        Assert.DoesNotContain("[secHeartButton]", post);
        Phone.Back();
        Phone.Tap("Nuovi sentieri segnalati");
        Assert.Contains("[lblTempoLetturaMinuti] minuti", Screen());
    }

    [Fact]
    public void HeartKeepsTheFavouriteThatPreferitiShowsAndExports()
    {
        OpenTown();
        // A freshly booted phone shows the town's heart empty.
        Assert.Contains("[HeartButton] heart_empty.png", Screen());

        Phone.Tap("HeartButton");
        // The confirmation appears as an alert in Log, not on the screen.
        Assert.Contains("alert: Lista preferiti: Il contenuto è stato aggiunto ai tuoi preferiti. Puoi visualizzare tutti i contenuti salvati andando nella sezione preferiti del menù laterale.", Log.Lines);
        Assert.Contains("[HeartButton] heart_filled.png", Screen());
        // Favourites are stored in the device setting favoriteHeartIds as item id text.
        Assert.Equal("100", Phone.Device.Get("favoriteHeartIds", ""));

        Phone.Back();
        Phone.Tab("Altro");
        Phone.Tap("I miei preferiti");
        var preferiti = Screen();
        Assert.Contains("Borgo di Quaroni", preferiti);
        Assert.DoesNotContain("[lblNoPreferiti]", preferiti);

        Phone.Tap("lblBtnPreferiti");
        // The export button opens the portal's PDF export with the saved ids in the ids parameter.
        Assert.Contains("open: https://portal.example//wp-admin/admin-ajax.php?action=myguide_export_pdf&qrCode=no&ids=100", Log.Lines);

        Phone.Tap("Borgo di Quaroni");
        Phone.Tap("HeartButton");
        Assert.Contains("[HeartButton] heart_empty.png", Screen());
        // Removing the last favourite leaves the setting as an empty string rather than removing
        // it; otherwise the fallback "x" would be returned.
        Assert.Equal("", Phone.Device.Get("favoriteHeartIds", "x"));
        Assert.Contains(Log.Lines, l => l.StartsWith("alert: Lista preferiti: Il contenuto è stato rimosso dai tuoi preferiti."));
    }

    [Fact]
    public void FavouriteNoLongerOnTheServerShowsTheServerMessage()
    {
        Boot();
        // The stored id 999 matches nothing the server returns, so the list shows the empty
        // message instead of a section.
        Phone.Device.Set("favoriteHeartIds", "999");
        Phone.Tab("Altro");

        Phone.Tap("I miei preferiti");

        var preferiti = Screen();
        Assert.Contains("[lblNoPreferiti] Nessun preferito trovato", preferiti);
        Assert.DoesNotContain("[sezioneListaPreferiti]", preferiti);
    }

    [Fact]
    public async Task ANewerLoadKeepsTheDetailsLoadingUntilItsOwnAnswer()
    {
        Boot();
        var viewModel = new DettagliItemViewModel();

        // Both loads start before either is awaited, so the second request overlaps the first.
        var first = viewModel.LoadDataAsync(100);
        var second = viewModel.LoadDataAsync(101);
        await first;

        // When the first load ends, IsLoading must stay true unless the second load has also
        // finished. The earlier answer must not clear the flag while the newer one is still
        // pending.
        Assert.True(viewModel.IsLoading || second.IsCompleted);
        await second;
        Assert.False(viewModel.IsLoading);
        // The item shown is the one from the later request, id 101.
        Assert.Equal("Rocca Vecchia", viewModel.Item.Titolo);
    }

    [Fact]
    public void ParagraphOpensItsPageWithEverySectionAndMediaLinks()
    {
        OpenTown();

        // Leggi opens the town's La storia paragraph on its own page, with its subtitle, text,
        // images and media links.
        Phone.Tap("Leggi");

        var paragrafo = Screen();
        Assert.StartsWith("page: ParagrafoPage: La storia", paragrafo);
        Assert.Contains("[lblSottotitolo] Dalle origini al Medioevo", paragrafo);
        Assert.Contains("[lblTesto] Il borgo nasce attorno alla rocca", paragrafo);
        Assert.Contains("https://media.quarovio.example/img/storia2.jpg", paragrafo);
        Assert.Contains("Racconto della rocca", paragrafo);
        Assert.Contains("Archivio storico", paragrafo);
        // Media links inside a paragraph open through the launcher and are recorded as open:
        // lines.
        Phone.Tap("Documentario sulla storia");
        Assert.Contains("open: https://video.quarovio.example/storia.mp4", Log.Lines);
    }

    [Fact]
    public void MapsLinksAndMediaOpenTheirPlayerOrTheLauncher()
    {
        OpenTown();

        Phone.Tap("Avvia la navigazione con Google Maps");
        Phone.Tap("Ufficio turistico");
        Phone.Tap("Guida del borgo in PDF");
        Phone.Tap("facebook.svg");
        Phone.Tap("Cantina Vio");
        Phone.Tap("Download File");
        // Only the open: lines are compared, in tap order, so each of the six taps must open
        // exactly one link.
        Assert.Equal(new[]
        {
            "open: https://www.google.com/maps/place/43.3,13.4",
            "open: https://turismo.quaroni.example/",
            "open: https://media.quarovio.example/doc/guida.pdf",
            "open: https://facebook.example/quaroni",
            "open: https://www.cantinavio.example/",
            "open: https://media.quarovio.example/doc/mappa.pdf",
        }, Log.Lines.Where(l => l.StartsWith("open:")));

        // Audio and video play in a pop-up page that holds an HTML source tag; Chiudi closes it
        // and returns to the detail page.
        Phone.Tap("Audio");
        var audio = Screen();
        Assert.StartsWith("page: PopUpPage", audio);
        Assert.Contains("<source src='https://media.quarovio.example/audio/campane.mp3' type='audio/mpeg'>", audio);
        Phone.Tap("Chiudi");
        Phone.Tap("Video");
        Assert.Contains("<source src='https://media.quarovio.example/video/passeggiata.mp4' type='video/mp4'>", Screen());
        Phone.Tap("Chiudi");
        Assert.StartsWith("page: DettaglioItem", Screen());

        // Gallery images are tapped by their URL and open an image page. An image without a
        // description hides that label.
        Phone.Tap("https://media.quarovio.example/img/galleria1.jpg");
        var immagine = Screen();
        Assert.StartsWith("page: DettaglioImmaginePage", immagine);
        Assert.Contains("[lblTitolo] Il borgo al tramonto", immagine);
        Assert.Contains("[lblDescrizione] Vista dalla collina di fronte.", immagine);
        Phone.Back();
        Phone.Tap("https://media.quarovio.example/img/galleria2.jpg");
        Assert.DoesNotContain("[lblDescrizione]", Screen());
    }

    [Fact]
    public void MenuAudioAndVideoOpenThePopUpPlayer()
    {
        Boot();
        Phone.Tap("Dove mangiare");
        Phone.Tap("Ristorante Da Nello");

        // A restaurant's audio and video open the same pop-up player, and Back closes it just as
        // Chiudi does.
        Phone.Tap("Lo chef racconta il menu");
        var audio = Screen();
        Assert.Contains("[lblTitolo] Ascola il file audio", audio);
        Assert.Contains("menu.mp3", audio);
        Phone.Back();
        Phone.Tap("La preparazione in cucina");
        Assert.Contains("cucina.mp4", Screen());
    }

    [Fact]
    public void UnknownItemShowsTheErrorSection()
    {
        Boot();

        // Push opens the detail page for id 999 directly, without any link leading to it.
        Phone.Push(() => new DettaglioItem(999));

        var page = Screen();
        Assert.Contains("[secErrore]", page);
        Assert.Contains("Contenuto non trovato", page);
        Assert.DoesNotContain("[secDati]", page);
    }

    [Fact]
    public void NotiziaShowsItsContentAndOpensItsMediaLinks()
    {
        Boot();
        // The home news entry opens its notizia page, whose press-release link opens through the
        // launcher.
        Phone.Tap("Riapre il museo della rocca");

        var news = Screen();
        Assert.Contains("Riapre il museo della rocca. Tutte le novità dal borgo di Quaroni", news);
        Phone.Tap("Comunicato stampa");
        Assert.Contains("open: https://www.quaroni.example/comunicati/801.pdf", Log.Lines);
    }
}
