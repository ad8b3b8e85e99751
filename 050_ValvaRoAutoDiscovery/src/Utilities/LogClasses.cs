/*
 * Two enums that label log entries, one by event and one by protocol, each numbered implicitly
 * from 0 in declared order. Their numbers differ from Protocol: ProjectWise is 5 in LogProtocol
 * but 8 in Protocol.
 */
namespace ValvaRo.AutoDiscovery.Utilities
{
    public enum LogEvent
    {
        CentralAutoDiscoveryStart,
        CentralAutoDiscoveryEnd,
        ProjectWiseAutoDiscoveryStart,
        ProjectWiseAutoDiscoveryData,
        ProjectWiseAutoDiscoveryEnd,
        UserCacheGenerationStart,
        UserCacheGenerationData,
        UserCacheGenerationEnd
    }
    public enum LogProtocol
    {
        Teams,
        SharePoint,
        Metadata,
        FileSystem,
        OneDrive,
        ProjectWise,
        ProjectWiseUserCache,
        CentralDiscovery
    }
}
