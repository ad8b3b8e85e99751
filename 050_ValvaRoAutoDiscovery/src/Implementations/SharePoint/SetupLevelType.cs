/*
 * Five levels, numbered implicitly 0 to 4 in declared order.
 */
namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    public enum SetupLevelType
    {
        Consolidation,
        Site,
        DocLib,
        Directory,
        Folder
    }
}
