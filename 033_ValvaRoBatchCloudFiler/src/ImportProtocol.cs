/*
 * Batch destination kinds with display text; SharePoint Online is the only one.
 */
using System.ComponentModel;

namespace ValvaRo.BatchCloudFiler
{
    public enum ImportProtocol
    {
        [Description("SharePoint Online")]
        SharePointOnline
    }
}
