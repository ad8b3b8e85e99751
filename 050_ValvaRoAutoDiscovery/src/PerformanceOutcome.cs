/*
 * Numbered 0 to 5, so NotDiscovered compares above Excellent.
 */
namespace ValvaRo.AutoDiscovery
{
    public enum PerformanceOutcome
    {
        NotRecommended,
        Poor,
        Ok,
        Good,
        Excellent,
        NotDiscovered
    }
}
