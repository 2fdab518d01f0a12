/*
 * Holds a discover response: DiscoverApi pairs a Messaggio with one DiscoverCard, which groups
 * three lists. Temi and Etichette share the Nome, Slug and Img shape, while Interessi use an ID
 * and a Title instead of a slug.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace QuaroVio.Models
{
    public class DiscoverApi
    {
        public string Messaggio { get; set; }
        public DiscoverCard Data { get; set; }
    }

    public class DiscoverCard
    {
        public List<ItemDiscoverCard> Temi { get; set; }
        public List<ItemDiscoverCard> Etichette { get; set; }

        public List<ItemDiscoverInteressiCard> Interessi { get; set; }
    }

    
    public class ItemDiscoverInteressiCard
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Img { get; set; }
    }

    public class ItemDiscoverCard
    {
        public string Nome { get; set; }
        public string Slug { get; set; }
        public string Img { get; set; }
    }
}
