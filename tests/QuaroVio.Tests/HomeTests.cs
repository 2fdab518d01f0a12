/*
 * Checks the home page shown after boot: the town header and its Scopri button, the news and event
 * lists, the Cosa fare blocks that open filtered archives, and the error panel shown when the
 * content API cannot be reached. Each test boots a fresh phone and reads the rendered screen text
 * or the log.
 */
using Xunit;

namespace QuaroVio.Tests;

public class HomeTests : PhoneTest
{
    public HomeTests(ApiFixture api) : base(api) { }

    [Fact]
    public void HomeShowsTheTownAndScopriOpensItsDetails()
    {
        Boot();
        var home = Screen();
        Assert.StartsWith("page: MainPage: Quaroni", home);
        Assert.Contains("https://media.quarovio.example/img/ente.jpg", home);
        Assert.Contains("[btnShowMore] Scopri Quaroni", home);

        Phone.Tap("btnShowMore");

        Assert.StartsWith("page: DettaglioItem: Borgo di Quaroni", Screen());
    }

    [Fact]
    public void NewsShowTitleAndDateAndOpenTheirNotizia()
    {
        Boot();
        var home = Screen();
        // Line endings are normalised so the date and title lines compare the same way on any
        // platform. The card shows the date in ISO form, while the notizia page shows the weekday
        // and month.
        Assert.Contains("2026-11-30\nRiapre il museo della rocca", home.ReplaceLineEndings("\n"));

        Phone.Tap("Riapre il museo della rocca");

        var news = Screen();
        Assert.StartsWith("page: NotiziaItem: Notizie dal Comune", news);
        Assert.Contains("[lblDate] lunedì 30 novembre", news);
    }

    [Fact]
    public void EventsOpenTheirDetails()
    {
        Boot();
        Assert.Contains("Sagra del Tartufo", Screen());

        Phone.Tap("Sagra del Tartufo");

        Assert.StartsWith("page: DettaglioItem: Sagra del Tartufo", Screen());
    }

    [Fact]
    public void CosaFareBlockOpensTheArchiveOfItsTypeAndArgs()
    {
        Boot();
        // The block shows its label with the item count, here 2, on the next line.
        Assert.Contains("Dove dormire\n2", Screen().ReplaceLineEndings("\n"));

        Phone.Tap("Dove dormire");

        var archive = Screen();
        // Tipo alloggio sets SType, whose title wins over the post type's.
        Assert.StartsWith("page: ArchivioPage: Strutture ricettive", archive);
        Assert.Contains("Hotel La Rocca", archive);
        Assert.Contains("B&B Il Glicine", archive);
        // The archive is filtered to lodging, so the restaurant is left out.
        Assert.DoesNotContain("Ristorante Da Nello", archive);
        Assert.DoesNotContain("[TitoloStrutture]", archive);
    }

    [Fact]
    public void UnreachableApiShowsTheErrorPanel()
    {
        // The API goes down before boot, so the first home load fails. The next test's constructor
        // calls Up and brings the API back.
        Api.Down();
        Boot();

        var home = Screen();
        Assert.Contains("[controlErrore]", home);
        Assert.Contains("Connection refused", home);
        Assert.DoesNotContain("[btnShowMore]", home);
        // The background task's first cycle, run from App.OnStart, fails on the markers request.
        Assert.Contains("alert: Errore: Errore nel rilevamento della posizione: Connection refused (localhost:5080)", Log.Lines);
    }
}
