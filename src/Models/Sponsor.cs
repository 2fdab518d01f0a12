/*
 * Sponsor entry with title, image and website, listed on DettagliItem.
 */
using System.Text.Json.Serialization;

namespace QuaroVio.Models
{
    public class Sponsor
    {
        public string Titolo { get; set; }
        public string Immagine { get; set; }
        public string SitoWeb { get; set; }
    }
}
