/*
 * Integer codes written by CmsSecurityStore into the protocol_id and group_type_id columns of
 * cms_security.
 */
namespace ValvaRo.AutoDiscovery.DataComponents.Database
{
    internal enum CmsProtocol
    {
        FileSystem = 1,
        SharePoint = 2,
        /// <summary>
        /// Every data source row CmsSecurityStore inserts uses this code.
        /// </summary>
        ProjectWise = 3
    }
    internal enum CmsGroupType
    {
        Group = 1,
        AccessList = 2,
        Everyone = 3
    }
}
