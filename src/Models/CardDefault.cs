/*
 * Minimal card of ID, titolo, immagine and excerpt, reused by MetadatiPost for struttura and
 * destinazioni.
 */
using System.Text.Json.Serialization;

namespace QuaroVio.Models
{
    public class CardDefault
    {
        public int ID { get; set; }
        public string titolo { get; set; }
        public string immagine { get; set; }
        public string excerpt { get; set; }
    }
}
