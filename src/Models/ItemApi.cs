/*
 * Describes one detailed item as an envelope of Messaggio and a DettagliItem. DettagliItem is a
 * wide flat record whose fields cover several kinds of item at once, so for any one item most of
 * them may stay null; its nested lists reuse the small card and media types defined below. None of
 * these types has logic or constructors, so every reference and list is null until set, and
 * callers must check before iterating. Dates, prices, distances and durations are kept as raw
 * strings, with no parsing here.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace QuaroVio.Models
{
    public class ItemApi
    {
        public string Messaggio { get; set; }
        public DettagliItem Data { get; set; }
    }

    public class DettagliItem
    {
        public int ID { get; set; }

        public string Tipo { get; set; }
        public string DataPubblicazione { get; set; }
        public string Immagine { get; set; }
        public string Titolo { get; set; }
        public string Contenuto { get; set; }
        public string Tipologia { get; set; }
        public string Email { get; set; }
        public string SitoWeb { get; set; }
        public string Telefono { get; set; }
        public string Cellulare { get; set; }
        public string OverTitolo { get; set; }
        public string SottoTitolo { get; set; }
        public string Ricorrenza { get; set; }
        public string Organizzatore { get; set; }
        public string Orari { get; set; }
        /// <summary>
        /// Nullable, so an absent value can be told apart from an explicit false.
        /// </summary>
        public bool? ShowTappeLink { get; set; }
        public string UrlEvento { get; set; }
        public string UrlRegistrazione { get; set; }
        public string Gpx { get; set; }
        public string InfoAccessibilita { get; set; }

        public string ModalitaPartecipazione { get; set; }
        /// <summary>
        /// TempoLettura, like ClassificazioneAgriturismo below, is an int? so a missing value stays
        /// null instead of reading as 0.
        /// </summary>
        public int? TempoLettura { get; set; }
        public string QuotaMassima { get; set; }
        public string FasciaPrezzo { get; set; }
        public string QuotaMinima { get; set; }
        public string Distanza { get; set; }
        public string Difficolta { get; set; }
        public string Offerta { get; set; }
        public string TipoItinerario { get; set; }
        public string Durata { get; set; }
        /// <summary>
        /// Start and end dates stay strings here; unlike MetadatiEvento in the search models,
        /// nothing converts them.
        /// </summary>
        public string DataInizio { get; set; }
        public string DataFine { get; set; }
        public string GeoDistribuzione { get; set; }
        public string StatoDestinazione { get; set; }
        public string Indirizzo { get; set; }
        /// <summary>
        /// Nullable coordinates: null means no position, whereas a plain double would default to 0
        /// and point to latitude 0, longitude 0.
        /// </summary>
        public double? Lon { get; set; }
        public double? Lat { get; set; }
        public string DescrizioneBreve { get; set; }
        public string Contatto { get; set; }
        public string Piva { get; set; }
        public string StatoStruttura { get; set; }
        public string Proprietario { get; set; }
        public int? ClassificazioneAgriturismo { get; set; }
        public List<string> Temi { get; set; }
        public List<string> Etichette { get; set; }
        public List<string> Categorie { get; set; }
        public List<string> Periodo { get; set; }
        public List<Paragrafo> Paragrafi { get; set; }
        public List<ImageItem> Immagini { get; set; }
        public List<Sponsor> Sponsor { get; set; }

        public List<CardItem> Destinazioni { get; set; }
        public List<CardItem> Posts { get; set; }

        public List<CardItem> Itinerari { get; set; }

        /// <summary>
        /// A single linked card, separate from the Strutture list below.
        /// </summary>
        public CardItem Struttura { get; set; }

        /// <summary>
        /// Tappe use their own card type, which adds an NTappa number next to ID.
        /// </summary>
        public List<CardTappaItem> Tappe { get; set; }

        public List<CardItem> Strutture { get; set; }

        public List<CardItem> ProdottiTipici { get; set; }

        /// <summary>
        /// Menu entries use CardItemMenu, which has no Immagine and carries a
        /// RepertorioMultimediale list instead.
        /// </summary>
        public List<CardItemMenu> Menu { get; set; }

        public List<CardItem> EventiCollegati { get; set; }

        public List<string> Servizi { get; set; }
        public List<RepertorioMultimediale> RepertorioMultimediale { get; set; }
        public List<Link> Links { get; set; }
        /// <summary>
        /// Links and Media share the Link type, so the two lists differ only by which property
        /// holds them.
        /// </summary>
        public List<Link> Media { get; set; }

        public List<SocialCard> Socials { get; set; }
    }

    public class SocialCard
    {
        public string Nome { get; set; }
        public string Url { get; set; }
    }

    public class ImageItem
    {
        public string Url { get; set; }
        public string Nome { get; set; }
        public string Didascalia { get; set; }

        public string Descrizione { get; set; }
    }

    public class CardTappaItem
    {
        /// <summary>
        /// An int, so an unset NTappa reads as 0.
        /// </summary>
        public int NTappa { get; set; }
        public int ID { get; set; }
        public string Titolo { get; set; }
        public string Immagine { get; set; }

        public string Contenuto { get; set; }

    }
    public class CardItem
    {
        public int ID { get; set; }
        public List<string> Categorie { get; set; }
        public string Titolo { get; set; }
        public string Contenuto { get; set; }
        public string Immagine { get; set; }
    }

    public class CardItemMenu
    {
        public int ID { get; set; }
        public List<string> Categorie { get; set; }
        public string Titolo { get; set; }
        public string Contenuto { get; set; }

        public List<RepertorioMultimediale> RepertorioMultimediale { get; set; }
    }

    public class Paragrafo
    {
        public int ID { get; set; }
        public string Titolo { get; set; }
        public string Sottotitolo { get; set; }
        public string Testo { get; set; }

        /// <summary>
        /// Each paragraph nests its own images, media, repertorio and links, repeating the
        /// item-level lists at a smaller scope.
        /// </summary>
        public List<ImageItem> Immagini { get; set; }
        public List<Link> Media { get; set; }

        public List<RepertorioMultimediale> RepertorioMultimediale { get; set; }
        public List<Link> Links { get; set; }
    }

    public class RepertorioMultimediale
    {
        public string Titolo { get; set; }
        public string Tipo { get; set; }
        public string Descrizione { get; set; }
        public string Licenza { get; set; }
        public string LicenzaUrl { get; set; }
        public string Crediti { get; set; }
        /// <summary>
        /// Autori is a list, so one media entry can credit several authors.
        /// </summary>
        public List<string> Autori { get; set; }
        public string Url { get; set; }
    }

    public class Link
    {
        public string Titolo { get; set; }
        public string Descrizione { get; set; }
        public string Url { get; set; }
    }
}
