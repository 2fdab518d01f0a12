/*
 * Plain holder for a popup's title, description and HTML content.
 */
namespace QuaroVio.Models
{
    public class PopUp
    {
        public string Titolo { get; set; }
        public string Descrizione { get;set; }
        public string Html { get; set; }
    }
}
