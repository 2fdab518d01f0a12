/*
 * Describes a summary for one ente: its identity, per-type counts, events and news. Unlike the
 * other envelopes it has no message field, only Data.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace QuaroVio.Models
{
    public class SummaryEnteApi
    {
        public DataSummary Data { get; set; }
    }

    public class DataSummary
    {
        public EnteSummary Ente { get; set; }
        public List<EnteSummaryCountItems> CountItems { get; set; }

        /// <summary>
        /// Events reuse the generic CardItem, while news use CardItemNotizia with only ID, title
        /// and a publication date string.
        /// </summary>
        public List<CardItem> Eventi { get; set; }

        public List<CardItemNotizia> Notizie { get; set; }
    }

    public class EnteSummary
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public string Img { get; set; }
    }

    public class EnteSummaryCountItems
    {
        public int Count { get; set; }
        public string Nome { get; set; }
        public string PostType { get; set; }

        /// <summary>
        /// Args pairs Param names with Value strings, kept alongside PostType and Count for each
        /// counted group.
        /// </summary>
        public List<EnteSummaryItemsArgs> Args { get; set; }
        public string Img { get; set; }
    }

    public class EnteSummaryItemsArgs
    {
        public string Param { get; set; }
        public string Value { get; set; }
    }

    public class CardItemNotizia
    {
        public int ID { get; set; }
        public string Titolo { get; set; }
        public string DataPubblicazione { get; set; }
    }
}
