/*
 * Drives the booted app through the "Inizia il viaggio" and "Altro" tabs and checks the text of
 * each page it reaches. Each test boots, taps visible labels or bracketed element names, and reads
 * Screen(), whose first line names the page and its title. Back() returns to the tab before the
 * next tap. Link taps are checked through Log, and Api.Down() cuts off the backend partway through
 * a test.
 */
using Xunit;

namespace QuaroVio.Tests;

public class ViaggioAltroTests : PhoneTest
{
    public ViaggioAltroTests(ApiFixture api) : base(api) { }

    [Fact]
    public void ViaggioShowsThemesTagsAndInterestsThatOpenTheirArchive()
    {
        Boot();
        Phone.Tab("Inizia il viaggio");
        var viaggio = Screen();
        Assert.StartsWith("page: Viaggio: Inizia il tuo viaggio da qui", viaggio);
        Assert.Contains("Storia", viaggio);
        Assert.Contains("Famiglie", viaggio);
        Assert.Contains("Osservazione delle stelle", viaggio);

        Phone.Tap("Storia");
        var tema = Screen();
        Assert.StartsWith("page: ArchivioPage: storia", tema);
        Assert.Contains("Rocca Vecchia", tema);
        // The absent place shows that the archive lists only items of the tapped theme, not every
        // place.
        Assert.DoesNotContain("Lago delle Ninfe", tema);

        Phone.Back();
        Phone.Tap("Sport");
        var etichetta = Screen();
        Assert.StartsWith("page: ArchivioPage: sport", etichetta);
        Assert.Contains("Sentiero dei Mulini", etichetta);
        // The same filtering holds for a tag: an item outside "sport" must not appear.
        Assert.DoesNotContain("Hotel La Rocca", etichetta);

        Phone.Back();
        Phone.Tap("Degustazione di vini");
        Assert.StartsWith("page: DettaglioItem: Degustazione di vini", Screen());
    }

    [Fact]
    public void MoreThanSixInterestsShowTheLinkToAllOfThem()
    {
        Boot();
        Phone.Tab("Inizia il viaggio");
        // A bracketed name in Screen() is an element's name, and Tap accepts it just as it accepts
        // a visible label.
        Assert.Contains("[ShowMoreInteressi] Visualizza tutte le esperienze", Screen());

        Phone.Tap("ShowMoreInteressi");

        var archive = Screen();
        Assert.StartsWith("page: ArchivioPage: ARCHIVIO INTERESSE TURISTICO", archive);
        Assert.Contains("Trekking sulle colline", archive);
        Assert.Contains("Osservazione delle stelle", archive);
    }

    [Fact]
    public void AltroOpensFavouritesMagazineAndMediaArchive()
    {
        Boot();
        Phone.Tab("Altro");

        Phone.Tap("I miei preferiti");
        var preferiti = Screen();
        Assert.StartsWith("page: Preferiti", preferiti);
        Assert.Contains("Salva le tue esperienze preferite e scopri i pin colorati della mappa.", preferiti);
        Assert.Contains("[lblNoPreferiti] Non hai ancora aggiunto nessun preferito", preferiti);
        // With no favourites saved, the empty-state label is shown and the list section is left
        // off the screen entirely.
        Assert.DoesNotContain("[sezioneListaPreferiti]", preferiti);
        Phone.Back();

        Phone.Tap("Magazine");
        Assert.StartsWith("page: ArchivioPage: ARCHIVIO NOTIZIE", Screen());
        Phone.Back();

        Phone.Tap("ARCHIVIO MULTIMEDIALE");
        Assert.StartsWith("page: RepertorioPage: ARCHIVIO MULTIMEDIALE", Screen());
    }

    [Fact]
    public void CmsPageShowsItsHtmlAndHandsEachLinkTapToTheLauncher()
    {
        Boot();
        Phone.Tab("Altro");

        Phone.Tap("ACCESSIBILITÀ");
        var cms = Screen();
        Assert.StartsWith("page: CMSPage", cms);
        Assert.Contains("<h2>Dichiarazione di accessibilità</h2>", cms);

        Phone.Link("https://www.quaroni.example/accessibilita");
        // Tapping the same link twice must give two log lines, so each tap reaches the launcher
        // and repeats are not merged.
        Phone.Link("https://www.quaroni.example/accessibilita");
        Assert.Equal(2, Log.Lines.Count(l => l == "open: https://www.quaroni.example/accessibilita"));

        Phone.Back();
        Phone.Tap("Termini di utilizzo");
        Assert.Contains("<li>I contenuti sono forniti dal comune di Quaroni.</li>", Screen());
    }

    [Fact]
    public void CmsPageWithUnreachableApiShowsTheError()
    {
        Boot();
        Phone.Tab("Altro");
        // The API goes down only after boot and the tab switch, so only the CMS page's own fetch
        // fails and it shows its error control instead of HTML.
        Api.Down();

        Phone.Tap("ACCESSIBILITÀ");

        Assert.Contains("[controlErrore]", Screen());
    }
}
