/*
 * Five bands numbered implicitly 0 to 4 in declared order.
 */
namespace ValvaRo.AutoDiscovery
{
    public enum MicrosoftLicenseRange
    {
        From0To1000,
        From1001To5000,
        From5001To15000,
        From15001To50000,
        Above50000
    }
}
