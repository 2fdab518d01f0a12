/*
 * Holds map markers: a Messaggio plus a list of ResultMap points, each with type, ID, title, image
 * and a distance kept as text.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace QuaroVio.Models
{
    public class MapMarkerApi
    {
        public string Messaggio { get; set; }
        public List<ResultMap> Items { get; set; }
    }

    public class ResultMap
    {
        public string Tipo { get; set; }
        public int ID { get; set; }

        public string Immagine { get; set; }
        public string Titolo { get; set; }
        /// <summary>
        /// Not nullable: an unset coordinate reads as 0.
        /// </summary>
        public double Lat { get; set; }
        public double Lon { get; set; }
        public string Distanza { get; set; }
    }
}
