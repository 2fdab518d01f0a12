/*
 * Describes a post response: PostApi wraps a messaggio and a DettagliPost, whose metadati nests
 * tempo_lettura, sottoTitolo, temi and CardDefault links to one struttura and many destinazioni.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace QuaroVio.Models
{
    public class PostApi
    {
        public string messaggio { get; set; }

        public DettagliPost data { get; set; }
    }

    public class DettagliPost
    {
        public int ID { get; set; }
        public string tipo { get; set; }
        public string data_pubblicazione { get; set; }
        public string immagine { get; set; }
        public string titolo { get; set; }
        public string excerpt { get; set; }
        public MetadatiPost metadati { get; set; }
    }
    public class MetadatiPost
    {
        /// <summary>
        /// Kept as a string here, unlike the int? TempoLettura in DettagliItem.
        /// </summary>
        public string tempo_lettura { get; set; }
        public string sottoTitolo { get; set; }
        public CardDefault struttura { get; set; }
        public List<string> temi { get; set; }
        public List<CardDefault> destinazioni { get; set; }
    }
}
