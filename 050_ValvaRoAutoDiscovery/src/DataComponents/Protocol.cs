/*
 * Source kinds numbered implicitly from 0; ProjectWise is 8 here but 3 in CmsProtocol.
 */
namespace ValvaRo.AutoDiscovery.DataComponents
{
    public enum Protocol
    {
        Teams,
        SharePoint,
        FileSystem,
        ViewPoint,
        Procore,
        Synergy,
        Quatator,
        OneDrive,
        ProjectWise
    }
}
