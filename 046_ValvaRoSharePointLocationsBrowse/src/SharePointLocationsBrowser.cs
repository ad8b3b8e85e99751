/*
 * Kinds of location the browser lists, and the protocols used to reach them.
 */
namespace ValvaRo.SharePointLocationsBrowser
{
    public enum LocationType
    {
        DocumentLibrary,

        Site,

        Folder,

        File,
    }

    public enum LocationProtocol
    {
        SharePoint,
        OneDrive,
        Graph,
    }
}
