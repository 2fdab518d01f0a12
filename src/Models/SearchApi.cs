/*
 * Describes a search response split by item kind. SearchApi carries per-kind totals in
 * ResultsCountSearch and per-kind result lists in ResultsSearch, both using the same seven
 * lowercase property names. Result types share ID, title, immagine and excerpt; ResultsStruttura
 * adds a tipologia, ResultsPost a tempo_lettura, and ResultsEvento metadata whose Unix timestamps
 * MetadatiEvento turns into Italian date text.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace QuaroVio.Models
{
    public class SearchApi
    {
        public string messaggio { get; set; }
        public ResultsCountSearch count { get; set; }
        public ResultsSearch items { get; set; }
    }

    public class ResultsCountSearch
    {
        /// <summary>
        /// All seven members are required, so any object initializer creating ResultsCountSearch
        /// must set every one or the code does not compile.
        /// </summary>
        public required ResultsItemCount destinazione { get; set; }
        public required ResultsItemCount struttura { get; set; }
        public required ResultsItemCount evento { get; set; }
        public required ResultsItemCount itinerario { get; set; }
        public required ResultsItemCount tappa { get; set; }
        public required ResultsItemCount interesse { get; set; }
    
        public required ResultsItemCount post { get; set; }
    }

    public class ResultsSearch
    {
        public List<ResultsDestinazione> destinazione { get; set; }
        public List<ResultsStruttura> struttura { get; set; }
        public List<ResultsItinerario> itinerario { get; set; }
        public List<ResultsTappa> tappa { get; set; }
        public List<ResultsInteresse> interesse { get; set; }
        public List<ResultsPost> post { get; set; }

        public List<ResultsEvento> evento { get; set; }
    }

    public class ResultsDestinazione
    {
        public int ID { get; set; }
        public string title { get; set; }
        public string immagine { get; set; }
        public string excerpt { get; set; }
    }

    public class ResultsStruttura
    {
        public int ID { get; set; }
        public string title { get; set; }
        public string immagine { get; set; }
        public string excerpt { get; set; }
        public ResultsMetadatiStruttura metadati { get; set; }
    }

    public class ResultsItinerario
    {
        public int ID { get; set; }
        public string title { get; set; }
        public string immagine { get; set; }
        public string excerpt { get; set; }
    }

    public class ResultsTappa
    {
        public int ID { get; set; }
        public string title { get; set; }
        public string immagine { get; set; }
        public string excerpt { get; set; }
    }

    public class ResultsInteresse
    {
        public int ID { get; set; }
        public string title { get; set; }
        public string immagine { get; set; }
        public string excerpt { get; set; }
    }

    public class ResultsEvento
    {
        public int ID { get; set; }
        public string title { get; set; }
        public string immagine { get; set; }
        public string excerpt { get; set; }
        public MetadatiEvento metadati { get; set; }

        /// <summary>
        /// Forwards the formatted dates; when metadati is null these return null rather than the
        /// fallback text.
        /// </summary>
        public string DataInizioFormattata => metadati?.DataInizioFormattata;
        public string DataFineFormattata => metadati?.DataFineFormattata;


    }

    public class MetadatiEvento
    {
        public string data_inizio { get; set; }
        public string data_fine { get; set; }

        public string DataInizioFormattata => ConvertiDaTimestamp(data_inizio);
        public string DataFineFormattata => ConvertiDaTimestamp(data_fine);

        /// <summary>
        /// Reads the string as Unix seconds and formats the resulting date in Italian, e.g. "0"
        /// gives "giovedì, 01 gennaio 1970". Null or empty input returns "Data non valida";
        /// non-numeric text makes long.Parse throw, and a value outside the supported range makes
        /// FromUnixTimeSeconds throw.
        /// </summary>
        private static string ConvertiDaTimestamp(string timestamp)
        {
            if (!string.IsNullOrEmpty(timestamp))
            {
                // DateTime of the offset gives the UTC clock time, so the shown day is the UTC
                // day, not the local one.
                DateTime data = DateTimeOffset.FromUnixTimeSeconds(long.Parse(timestamp)).DateTime;
                return data.ToString("dddd, dd MMMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("it-IT"));
            }
            return "Data non valida";
        }
    }

    public class ResultsPost
    {
        public int ID { get; set; }
        public string title { get; set; }
        public string immagine { get; set; }
        public string excerpt { get; set; }
        public string tempo_lettura { get; set; }


    }

    public class ResultsMetadatiStruttura
    {
        public string tipologia { get; set; }
    }

    public class ResultsItemCount
    {
        public int total { get; set; }
        /// <summary>
        /// total_page is unsigned, so it cannot hold a negative page count, while total is a signed
        /// int.
        /// </summary>
        public uint total_page { get; set; }
    }
}
