/*
 * Groups discovered locations under one name and protocol; the constructor starts with an empty
 * list so callers can add locations straight away.
 */
using System.Collections.Generic;

namespace ValvaRo.AutoDiscovery.DataComponents
{
    public class Collection
    {
        public List<Location> Locations { get; set; }
        public string Name { get; set; }
        public Protocol Protocol { get; set; }

        public Collection(string name, Protocol protocol)
        {
            Name = name;
            Protocol = protocol;
            Locations = new List<Location>();
        }
    }
}
