/*
 * Holds the general options: whether the app runs minimised, and its output directory.
 */
namespace ValvaRo.AutoDiscovery
{
    public class GeneralSettings
    {
        public bool Minimised { get; set; }
        public string OutputDirectory { get; set; }
    }
}
