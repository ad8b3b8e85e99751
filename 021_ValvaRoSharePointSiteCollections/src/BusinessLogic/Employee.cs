/*
 * Holds one display name; the users form fills it with a group title per row.
 */
namespace ValvaRo.SharePointSiteCollections.BusinessLogic
{
    class Employee
    {
        public string EmpName { set; get; }
    }
}
