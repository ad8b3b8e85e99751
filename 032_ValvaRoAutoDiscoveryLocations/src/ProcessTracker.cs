/*
 * Static flags shared between the discovery run and its monitoring task.
 */
namespace ValvaRo.AutoDiscoveryLocations
{
    internal static class ProcessTracker
    {
        public static bool WritingToDatabase { get; set; }
        public static bool RunningAutoDiscovery { get; set; }
    }
}
