namespace Pellenex.ValvaRo.FilingUI.Model
{
    using System.Linq;

    /// <summary>
    /// The signed-in Outlook user, as the filing stamps name them.
    /// </summary>
    public static class OutlookUserInformation
    {
        public static string UserName
        {
            get { return Utilities.ApplicationObject.Session.CurrentUser.Name; }
        }

        /// <summary>
        /// The first letter of each part of the user's name, e.g. "Jo Bloggs" gives "JB".
        /// </summary>
        public static string UserInitials
        {
            get { return string.Concat(UserName.Split(new[] { ' ', '.', '-' }, System.StringSplitOptions.RemoveEmptyEntries).Select(part => char.ToUpperInvariant(part[0]))); }
        }
    }
}
