/*
 * Holds one user's display title for a row in the users grid.
 */
namespace ValvaRo.SharePointSiteCollections.BusinessLogic
{
    internal class Users
    {
        public string username { set; get; }
    }
}
