/*
 * Covers text search and the archive pages. Search runs only beyond three characters, pages its
 * text results ten at a time, and keeps its results after a detail page is visited. Theme and
 * magazine archives group items by kind and load further pages on demand. The media archive pages,
 * filters and opens items with their licence and download links. Count checks that loading more
 * appends entries without repeating any.
 */
using Xunit;

namespace QuaroVio.Tests;

public class SearchArchiveTests : PhoneTest
{
    public SearchArchiveTests(ApiFixture api) : base(api) { }

    /// <summary>
    /// Counts the screen lines that equal text once a trailing carriage return is dropped, so a
    /// title repeated by a second page load counts twice.
    /// </summary>
    private static int Count(string screen, string text) =>
        screen.Split('\n').Count(l => l.TrimEnd('\r') == text);

    [Fact]
    public void SearchShowsSemanticAndTextMatchesPagesOnAndOpensAResult()
    {
        Boot();
        Phone.Tab("Cerca");
        // Type fills the search bar, but the search runs only when btnAvviaRicerca is tapped.
        Phone.Type("searchBar", "borgo");
        Phone.Tap("btnAvviaRicerca");

        var results = Screen();
        Assert.Contains("[semanticCollectionResults]", results);
        Assert.Contains("[collectionResults]", results);
        // Exactly ten text matches fill the page, so more can be asked for.
        Assert.Contains("[btnCaricaAltro]", results);
        // This match belongs to the second page of text results.
        Assert.DoesNotContain("Nuova area picnic al lago", results);

        Phone.Tap("btnCaricaAltro");
        var more = Screen();
        Assert.Contains("Nuova area picnic al lago", more);
        // Page two adds the remaining match without repeating any result from page one.
        Assert.Equal(1, Count(more, "Il borgo premiato tra i più belli"));
        Assert.DoesNotContain("[btnCaricaAltro]", more);

        Phone.Tap("Nuova area picnic al lago");
        Assert.StartsWith("page: DettaglioItem: Nuova area picnic al lago", Screen());
    }

    [Fact]
    public void SearchOfThreeCharactersStartsNothingAndNoMatchShowsTheMessage()
    {
        Boot();
        Phone.Tab("Cerca");
        // "lag" is three characters long, too short to start a search, so the placeholder stays
        // and no match is listed.
        Phone.Type("searchBar", "lag");
        Phone.Tap("btnAvviaRicerca");
        var nothing = Screen();
        Assert.Contains("[sezionePlaceholder]", nothing);
        Assert.DoesNotContain("Lago delle Ninfe", nothing);

        Phone.Type("searchBar", "astronave");
        Phone.Tap("btnAvviaRicerca");
        var none = Screen();
        // A search of four or more characters that finds nothing replaces the placeholder with the
        // message.
        Assert.Contains("[lblMessaggio] Nessun contenuto trovato per questa ricerca", none);
        Assert.DoesNotContain("[sezionePlaceholder]", none);

        // A later search that finds something keeps its results after a detail page.
        Phone.Type("searchBar", "borgo");
        Phone.Tap("btnAvviaRicerca");
        Phone.Tap("Il borgo premiato tra i più belli");
        Phone.Back();
        var back = Screen();
        // Back from the detail returns the earlier results, and the no-match message from the
        // previous search stays gone.
        Assert.Contains("[collectionResults]", back);
        Assert.DoesNotContain("Nessun contenuto trovato per questa ricerca", back);
    }

    [Fact]
    public void ThemeArchiveShowsEachKindWithResultsInItsSection()
    {
        Boot();
        Phone.Tab("Inizia il viaggio");
        Phone.Tap("Natura");

        var archive = Screen();
        // The archive's title reads "natura" in lower case, unlike the Natura button that opened
        // it.
        Assert.StartsWith("page: ArchivioPage: natura", archive);
        // Each section heading is followed by its cards, each showing an image and then a title.
        Assert.Contains("[TitoloDestinazioni] Destinazioni\nhttps://media.quarovio.example/img/borgo.jpg\nBorgo di Quaroni", archive.ReplaceLineEndings("\n"));
        // Excerpts are cut to 100 characters.
        Assert.Contains("\nQuaroni è un borgo medievale che domina la valle del fiume Vio. Le sue mura custodiscono piazze, chi...\n", archive.ReplaceLineEndings("\n"));
        // Itineraries, stops, experiences and articles each get their own section heading.
        Assert.Contains("Itinerari turistici", archive);
        Assert.Contains("Tappe", archive);
        Assert.Contains("Esperienze", archive);
        // An event card shows its dates; a post card its reading time.
        Assert.Contains("domenica, 15 agosto 2027", archive);
        Assert.Contains("Articoli", archive);
        // No structure has this theme, so its section stays hidden.
        Assert.DoesNotContain("[TitoloStrutture]", archive);

        Phone.Tap("Cascata del Vio");
        Assert.StartsWith("page: DettaglioItem: Cascata del Vio", Screen());
    }

    [Fact]
    public void ArchiveLoadsTheNextPageOfASectionAtItsEnd()
    {
        Boot();
        Phone.Tab("Altro");
        Phone.Tap("Magazine");
        // Only the first page of articles is shown at first.
        Assert.DoesNotContain("Nuova area picnic al lago", Screen());

        // More scrolls the Articoli section to its end, which asks for its next page.
        Phone.More("Articoli");
        var more = Screen();
        Assert.Contains("Nuova area picnic al lago", more);
        // The appended page leaves the first article shown exactly once.
        Assert.Equal(1, Count(more, "Riapre il museo della rocca"));

        // total_page is 2: the end of the list asks for nothing more.
        Phone.More("Articoli");
        // The picnic article still appears once, so nothing was appended a second time.
        Assert.Equal(1, Count(Screen(), "Nuova area picnic al lago"));
    }

    [Fact]
    public void ArchiveWithUnreachableApiShowsTheError()
    {
        Boot();
        Phone.Tab("Altro");
        // The API drops after the Altro tab is shown, so only the magazine archive's request
        // fails.
        Api.Down();

        Phone.Tap("Magazine");

        var archive = Screen();
        Assert.Contains("[controlErrore]", archive);
        Assert.Contains("Connection refused", archive);
    }

    [Fact]
    public void ThemeWithNoContentShowsTheApiMessage()
    {
        Boot();
        Phone.Tab("Inizia il viaggio");

        Phone.Tap("Benessere");

        // The empty theme shows the message text that the API returns.
        Assert.Contains("Nessun risultato per questa ricerca", Screen());
    }

    [Fact]
    public void MediaArchivePagesSearchesAndOpensAnItem()
    {
        Boot();
        Phone.Tab("Altro");
        Phone.Tap("ARCHIVIO MULTIMEDIALE");
        var first = Screen();
        Assert.Contains("Affreschi della chiesa", first);
        // This item is not on the first page of the media archive.
        Assert.DoesNotContain("Ritratto di un artigiano", first);

        // btnCaricaAltro loads the remaining items, including documents and images.
        Phone.Tap("btnCaricaAltro");
        var all = Screen();
        Assert.Contains("Regolamento del parco", all);
        Assert.Contains("Veduta del borgo", all);

        Phone.Type("searchBar", "campane");
        // The search replaces the list with its matches only.
        Phone.Tap("btnAvviaRicerca");
        var found = Screen();
        Assert.Contains("Le campane di Santa Lucia", found);
        Assert.DoesNotContain("Veduta del borgo", found);

        Phone.Tap("Le campane di Santa Lucia");
        var item = Screen();
        // The item page shows the summary, licence, source and author.
        Assert.StartsWith("page: RepertorioItemPage", item);
        Assert.Contains("Le campane di Santa Lucia in breve.", item);
        Assert.Contains("CC BY-SA 4.0", item);
        Assert.Contains("Archivio comunale di Quaroni", item);
        Assert.Contains("Marta Bianchi", item);

        // Licence and file links open through the launcher and are recorded in Log.
        Phone.Tap("Vai all'indirizzo della licenza");
        Phone.Tap("Scarica il file");
        Assert.Contains("open: https://creativecommons.org/licenses/by-sa/4.0/", Log.Lines);
        Assert.Contains("open: https://media.quarovio.example/archivio/905.mp3", Log.Lines);
    }

    [Fact]
    public void MediaArchiveImageShowsInlineWithoutDownload()
    {
        Boot();
        Phone.Tab("Altro");
        Phone.Tap("ARCHIVIO MULTIMEDIALE");

        Phone.Tap("Veduta del borgo");

        var item = Screen();
        Assert.Contains("https://media.quarovio.example/archivio/901.jpg", item);
        // An image item is shown inline and offers no download link.
        Assert.DoesNotContain("Scarica il file", item);
    }
}
