/*
 * Holds three strings for one location entry: a collection, a description, and a location that
 * stays null when the constructor is not given one.
 */
namespace ValvaRo.AutoDiscovery.Implementations
{
    class PreviewLocation
    {
        public string Collection { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }

        public PreviewLocation(string collection, string description, string location = null)
        {
            this.Collection = collection;
            this.Description = description;
            this.Location = location;
        }

    }
}
