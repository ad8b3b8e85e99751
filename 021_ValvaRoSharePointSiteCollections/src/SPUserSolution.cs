using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;

namespace ValvaRo.SharePointSiteCollections
{
    /// <summary>
    /// The class SPUser Solution.
    /// </summary>
    internal class SPUserSolution
    {
    }
}
