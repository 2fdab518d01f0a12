// Stand-in for the tourism content API (a server that can't be had here): a minimal API on
// localhost that answers the routes ApiService builds, each with the JSON shape of the class that
// reads it, computed from data.json and the request.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace QuaroVio.ContentApi;

public static class ContentApiServer
{
    public const string DefaultUrl = "http://localhost:5080";
    private const int PageSize = 10;
    private const int DefaultSemanticLimit = 5;
    private static readonly string[] Kinds = { "destinazione", "struttura", "evento", "itinerario", "tappa", "interesse", "post" };
    private static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };

    public static WebApplication Create(string url = DefaultUrl, string dataPath = null)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataPath ?? Path.Combine(AppContext.BaseDirectory, "data.json")))!.AsObject();
        var items = data["Items"]!.AsArray().Select(n => n!.AsObject()).ToList();
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var api = app.MapGroup("/custom/api");

        api.MapGet("/summary", () => Reply(new
        {
            Data = new
            {
                Ente = data["Ente"],
                CountItems = data["CosaFare"]!.AsArray().Select(block => CountBlock(block!.AsObject(), items)),
                Eventi = items.Where(i => Kind(i) == "evento" && Date(i, "DataFine") >= DateTime.Today)
                    .OrderBy(i => Date(i, "DataInizio")).Select(Card),
                Notizie = items.Where(i => Kind(i) == "post").OrderByDescending(i => Str(i, "DataPubblicazione")).Take(5)
                    .Select(i => new { ID = Id(i), Titolo = Str(i, "Titolo"), DataPubblicazione = Str(i, "DataPubblicazione") }),
            }
        }));

        api.MapGet("/details", (string id, string ids, string html) =>
        {
            if (ids != null)
            {
                var cards = ids.Split(',').Select(s => items.FirstOrDefault(i => Id(i).ToString() == s.Trim())).Where(i => i != null)
                    .Select(i => new { ID = Id(i), Nome = Str(i, "Titolo"), Immagine = Str(i, "Immagine"), Tipo = Kind(i) }).ToList();
                return Reply(new { Messaggio = cards.Count > 0 ? "" : "Nessun preferito trovato", Data = cards.Count > 0 ? cards : null });
            }
            var item = items.FirstOrDefault(i => Id(i).ToString() == id);
            if (item == null)
                return Reply(new { Messaggio = "Contenuto non trovato", Data = (object)null });
            return Reply(new { Messaggio = "", Data = Details(item, items, html == "1") });
        });

        api.MapGet("/markers", (double? lat, double? lon, double? distance) =>
        {
            var markers = items.Where(i => i["Lat"] != null && i["Lon"] != null).Select(i => new
            {
                Tipo = Kind(i),
                ID = Id(i),
                Immagine = Str(i, "Immagine"),
                Titolo = Str(i, "Titolo"),
                Lat = (double)i["Lat"],
                Lon = (double)i["Lon"],
                Metri = lat.HasValue && lon.HasValue ? Metres(lat.Value, lon.Value, (double)i["Lat"], (double)i["Lon"]) : (double?)null,
            }).ToList();
            if (lat.HasValue && lon.HasValue)
                markers = markers.Where(m => distance == null || m.Metri <= distance).OrderBy(m => m.Metri).ToList();
            return Reply(new
            {
                Messaggio = markers.Count > 0 ? "" : "Nessun punto di interesse nelle vicinanze",
                Items = markers.Select(m => new { m.Tipo, m.ID, m.Immagine, m.Titolo, m.Lat, m.Lon, Distanza = m.Metri.HasValue ? $"{m.Metri:F0} m" : null }),
            });
        });

        api.MapGet("/search", (string tema, string categoria, string sTipo, string type, string etichetta, int? page) =>
        {
            var found = items.Where(i => Kinds.Contains(Kind(i))
                && (tema == null || Has(i, "Temi", tema)) && (categoria == null || Has(i, "Categorie", categoria))
                && (sTipo == null || Str(i, "sTipo") == sTipo) && (etichetta == null || Has(i, "Etichette", etichetta))).ToList();
            var count = Kinds.ToDictionary(k => k, k =>
            {
                int total = found.Count(i => Kind(i) == k);
                return new { total, total_page = (total + PageSize - 1) / PageSize };
            });
            var asked = type == null ? Kinds : Kinds.Where(k => k == type).ToArray();
            var results = asked.ToDictionary(k => k, k => found.Where(i => Kind(i) == k)
                .Skip((Math.Max(page ?? 1, 1) - 1) * PageSize).Take(PageSize).Select(SearchResult).ToList());
            return Reply(new { messaggio = found.Count > 0 ? "" : "Nessun risultato per questa ricerca", count, items = results });
        });

        api.MapGet("/discover", () => Reply(new
        {
            Messaggio = "",
            Data = new
            {
                Temi = data["Temi"],
                Etichette = data["Etichette"],
                Interessi = items.Where(i => Kind(i) == "interesse").Select(i => new { ID = Id(i), Title = Str(i, "Titolo"), Img = Str(i, "Immagine") }),
            }
        }));

        api.MapGet("/compact_search", (string q, int? page) =>
        {
            var words = Words(q);
            int current = Math.Max(page ?? 1, 1);
            var ranked = items.Where(i => Kinds.Contains(Kind(i)))
                .Select(i => (item: i, title: Str(i, "Titolo").ToLowerInvariant(), text: PlainText(Str(i, "Contenuto")).ToLowerInvariant()))
                .Where(x => words.Length > 0 && words.All(w => x.title.Contains(w) || x.text.Contains(w)))
                .Select(x => (x.item, rilevanza: words.Sum(w => 3 * Occurrences(x.title, w) + Occurrences(x.text, w))))
                .OrderByDescending(x => x.rilevanza).ThenBy(x => Id(x.item)).ToList();
            var pageItems = ranked.Skip((current - 1) * PageSize).Take(PageSize).Select(x => new
            {
                Tipo = Kind(x.item),
                Rilevanza = (double)x.rilevanza,
                ID = Id(x.item),
                Titolo = Str(x.item, "Titolo"),
                Immagine = Str(x.item, "Immagine"),
                Excerpt = Excerpt(x.item),
                TempoLettura = x.item["TempoLettura"]?.ToString(),
            }).ToList();
            return Reply(new { Messaggio = ranked.Count > 0 ? "" : "Nessun contenuto trovato per questa ricerca", CurrentPage = current, Items = pageItems });
        });

        api.MapGet("/semantic_search", (string q, string limit) =>
        {
            var words = Words(q);
            int max = int.TryParse(limit, out var n) && n > 0 ? n : DefaultSemanticLimit;
            var scored = items.Where(i => Kinds.Contains(Kind(i))).Select(i =>
            {
                var text = (Str(i, "Titolo") + " " + PlainText(Str(i, "Contenuto"))).ToLowerInvariant();
                return (item: i, score: words.Length == 0 ? 0 : (double)words.Count(w => text.Contains(w)) / words.Length);
            }).Where(x => x.score > 0).OrderByDescending(x => x.score).ThenBy(x => Id(x.item)).Take(max).ToList();
            return Reply(new
            {
                Message = scored.Count > 0 ? "" : "Nessun risultato semantico",
                Status = scored.Count > 0 ? "ok" : "empty",
                Data = scored.Select(x => new
                {
                    ID = Id(x.item),
                    Title = Str(x.item, "Titolo"),
                    Image = Str(x.item, "Immagine"),
                    Content = Excerpt(x.item),
                    Type = Kind(x.item),
                    Score = x.score.ToString("0.00", CultureInfo.InvariantCulture),
                }),
            });
        });

        api.MapGet("/compact_search_media", (string q, int? page) =>
        {
            var words = Words(q);
            int current = Math.Max(page ?? 1, 1);
            var found = data["Media"]!.AsArray().Select(m => m!.AsObject())
                .Where(m => words.All(w => (Str(m, "Titolo") + " " + Str(m, "Descrizione")).ToLowerInvariant().Contains(w))).ToList();
            return Reply(new
            {
                Messaggio = found.Count > 0 ? "" : "Nessun file multimediale trovato",
                CurrentPage = current,
                Items = found.Skip((current - 1) * PageSize).Take(PageSize),
            });
        });

        return app;
    }

    private static IResult Reply(object body) => Results.Json(body, Json);

    private static string Kind(JsonObject item) => Str(item, "Tipo");
    private static int Id(JsonObject item) => (int)item["ID"]!;
    private static string Str(JsonObject item, string name) => item[name]?.ToString() ?? "";
    private static bool Has(JsonObject item, string list, string value) =>
        item[list] is JsonArray values && values.Any(v => v?.ToString() == value);
    private static DateTime Date(JsonObject item, string name) =>
        DateTime.TryParse(Str(item, name), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
    private static string[] Words(string q) =>
        (q ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    private static int Occurrences(string text, string word) => Regex.Matches(text, Regex.Escape(word)).Count;

    private static string PlainText(string html) =>
        Regex.Replace(Regex.Replace(html ?? "", "<[^>]+>", " "), @"\s+", " ").Trim();

    private static string Excerpt(JsonObject item)
    {
        var text = PlainText(Str(item, "Contenuto"));
        return text.Length <= 160 ? text : text[..160];
    }

    private static object Card(JsonObject item) => new
    {
        ID = Id(item),
        Categorie = item["Categorie"],
        Titolo = Str(item, "Titolo"),
        Contenuto = Excerpt(item),
        Immagine = Str(item, "Immagine"),
    };

    private static object CountBlock(JsonObject block, List<JsonObject> items)
    {
        string kind = Str(block, "PostType");
        var args = block["Args"]!.AsArray().Select(a => (param: Str(a!.AsObject(), "Param"), value: Str(a.AsObject(), "Value"))).ToList();
        int count = items.Count(i => Kind(i) == kind && args.All(a =>
            a.param == "Cat" ? Has(i, "Categorie", a.value) : a.param == "Tipo" ? Str(i, "sTipo") == a.value : true));
        return new { Count = count, Nome = Str(block, "Nome"), PostType = kind, Args = block["Args"], Img = Str(block, "Img") };
    }

    private static double Metres(double lat1, double lon1, double lat2, double lon2)
    {
        const double radius = 6371000;
        double p1 = lat1 * Math.PI / 180, p2 = lat2 * Math.PI / 180;
        double dp = p2 - p1, dl = (lon2 - lon1) * Math.PI / 180;
        double h = Math.Sin(dp / 2) * Math.Sin(dp / 2) + Math.Cos(p1) * Math.Cos(p2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
        return 2 * radius * Math.Asin(Math.Sqrt(h));
    }

    /// <summary>A search result of one kind, with the metadata that kind carries.</summary>
    private static object SearchResult(JsonObject item)
    {
        var result = new JsonObject
        {
            ["ID"] = Id(item),
            ["title"] = Str(item, "Titolo"),
            ["immagine"] = Str(item, "Immagine"),
            ["excerpt"] = Excerpt(item),
        };
        switch (Kind(item))
        {
            case "struttura":
                result["metadati"] = new JsonObject { ["tipologia"] = Str(item, "Tipologia") };
                break;
            case "evento":
                result["metadati"] = new JsonObject
                {
                    ["data_inizio"] = new DateTimeOffset(Date(item, "DataInizio"), TimeSpan.Zero).ToUnixTimeSeconds().ToString(),
                    ["data_fine"] = new DateTimeOffset(Date(item, "DataFine"), TimeSpan.Zero).ToUnixTimeSeconds().ToString(),
                };
                break;
            case "post":
                result["tempo_lettura"] = Str(item, "TempoLettura");
                break;
        }
        return result;
    }

    /// <summary>The whole item, its dates as the app shows them and its linked items as cards.</summary>
    private static JsonObject Details(JsonObject item, List<JsonObject> items, bool html)
    {
        var details = item.DeepClone().AsObject();
        if (!html)
            details["Contenuto"] = PlainText(Str(item, "Contenuto"));
        foreach (var name in new[] { "DataInizio", "DataFine" })
            if (item[name] != null)
                details[name] = Date(item, name).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        var linked = (item["Collegati"] as JsonArray ?? new JsonArray()).Select(id => items.FirstOrDefault(i => Id(i) == (int)id!))
            .Where(i => i != null).ToList();
        JsonArray Cards(string kind) => new(linked.Where(i => Kind(i) == kind).Select(i => JsonSerializer.SerializeToNode(Card(i), Json)).ToArray());
        details["Destinazioni"] = Cards("destinazione");
        details["Strutture"] = Cards("struttura");
        details["ProdottiTipici"] = Cards("prodotto_tipico");
        details["EventiCollegati"] = Cards("evento");
        details["Itinerari"] = Cards("itinerario");
        details["Posts"] = Cards("post");
        details["Tappe"] = new JsonArray(items.Where(i => Kind(i) == "tappa" && (int?)i["Itinerario"] == Id(item)).OrderBy(i => (int)i["NTappa"]!)
            .Select(i => (JsonNode)new JsonObject
            {
                ["NTappa"] = (int)i["NTappa"]!,
                ["ID"] = Id(i),
                ["Titolo"] = Str(i, "Titolo"),
                ["Immagine"] = Str(i, "Immagine"),
                ["Contenuto"] = Excerpt(i),
            }).ToArray());
        return details;
    }
}
