/*
 * Collects search filters set through one constructor whose parameters are all optional, so
 * callers name only those they need.
 */
using System;

namespace QuaroVio.Models
{
    public class ParametriRicerca
    {
        public string Tema { get; set; }
        public string Categoria { get; set; }
        public string Type { get; set; }
        public string SType { get; set; }
        public int? Page { get; set; }
        public string Q { get; set; }
        public string Etichetta { get; set; }
        public double? Lat { get; set; }
        public double? Lon { get; set; }
        
        public int? Distance { get; set; }

        /// <summary>
        /// Page and Distance default to 0 rather than null, so new ParametriRicerca() leaves them
        /// at 0 while every string and coordinate is null.
        /// </summary>
        public ParametriRicerca(string tema = null, string categoria = null, string type = null, string sType = null, string etichetta = null, double? lat = null, double? lon = null, int? distance = 0, int? page = 0, string q = null)
        {
            Page = page;
            Tema = tema;
            Categoria = categoria;
            Type = type;
            SType = sType;
            Etichetta = etichetta;
            Lat = lat;
            Lon = lon;
            Distance = distance;
            Q = q;
        }
    }
}
