using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.ShellExtension
{
    /// <summary>
    /// Sends ValvaRo links: opens a new Outlook message whose body links to the given items.
    /// </summary>
    public static class ItemLinker
    {
        /// <summary>
        /// Links to files, or to documents by their web address.
        /// </summary>
        /// <param name="paths">The file paths or web addresses of the items.</param>
        /// <param name="locationsOnly">true lists the locations as text; false links to them.</param>
        public static void FileLink(IEnumerable<string> paths, bool locationsOnly = false)
        {
            Send(paths.Select(path => new KeyValuePair<string, string>(path, Uri.TryCreate(path, UriKind.Absolute, out Uri uri) ? uri.AbsoluteUri : path)), locationsOnly);
        }

        /// <summary>
        /// Links to Outlook items; each path ends with the item's entry id after the last folder separator.
        /// </summary>
        /// <param name="paths">The Outlook paths of the items.</param>
        /// <param name="locationsOnly">true lists the locations as text; false links to them.</param>
        public static void OutlookLink(IEnumerable<string> paths, bool locationsOnly = false)
        {
            Send(paths.Select(path => new KeyValuePair<string, string>(path, "outlook:" + path.Substring(path.LastIndexOf('\\') + 1))), locationsOnly);
        }

        private static void Send(IEnumerable<KeyValuePair<string, string>> links, bool locationsOnly)
        {
            var body = new StringBuilder("<html><body>");
            foreach (var link in links)
            {
                string text = WebUtility.HtmlEncode(link.Key);
                body.Append(locationsOnly ? text : "<a href=\"" + WebUtility.HtmlEncode(link.Value) + "\">" + text + "</a>").Append("<br>");
            }
            body.Append("</body></html>");

            var application = new Outlook.Application();
            var mail = (Outlook.MailItem)application.CreateItem(Outlook.OlItemType.olMailItem);
            mail.HTMLBody = body.ToString();
            mail.Display(false);
        }
    }
}
