/*
 * Shows one indexed email or calendar item as an HTML page in a WinForms WebBrowser, wrapping the
 * query's matching terms in the HighlightStart and HighlightEnd markup. Show hides the browser
 * when no metadata is given. Otherwise it builds the page with GenerateHtmlPreview and assigns it
 * only when it differs from the page already shown. GenerateHtmlPreview reads fields from the
 * Metadata by name and writes a header, extra appointment details for certain message classes,
 * then the body. Searchable text fields go through the Highlighter created in the constructor;
 * dates are formatted as text, and the folder and recurrence pattern are HTML-encoded directly.
 */
namespace MmSearch
{
	using System;
	using System.Globalization;
	using System.Net;
	using System.Text;
	using System.Windows.Forms;
	using Cyredor.Search;
	using Common.Utilities;

    internal class PreviewManager
    {
        /// <summary>
        /// The markup that opens a highlighted term
        /// </summary>
        private const string HighlightStart = "<span style=\"background-color:#FFFF00;\">";

        /// <summary>
        /// The markup that closes a highlighted term
        /// </summary>
        private const string HighlightEnd = "</span>";

        /// <summary>
        /// The HTML Preview
        /// </summary>
		private WebBrowser htmlPreview;

        /// <summary>
        /// The Highlighter
        /// </summary>
        private Highlighter highlighter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewManager"/> class.
        /// </summary>
        /// <param name="htmlPreview">The HTML Preview</param>
        /// <param name="indexData">The Index Data</param>
        public PreviewManager(WebBrowser htmlPreview, Index indexData)
        {
            this.htmlPreview = htmlPreview;
            // Built once per manager with the index data and the two markers, and reused for every
            // preview.
            this.highlighter = new Highlighter(indexData, HighlightStart, HighlightEnd);
        }

        /// <summary>
        /// Shows the specified Query Processor
        /// </summary>
        /// <param name="queryProcessor">The Query Processor</param>
        /// <param name="emailMetadata">The Email Metadata</param>
        internal void Show(QueryProcessor queryProcessor, Metadata emailMetadata)
        {
            bool htmlPreviewVisible = emailMetadata != null;
            // A null item hides the browser but leaves its last page in place.
            this.htmlPreview.Visible = htmlPreviewVisible;

            if (htmlPreviewVisible)
            {
                // Show always passes true, so the HtmlEncode branches in GenerateHtmlPreview run
                // only for a false argument.
                string newPreview = this.GenerateHtmlPreview(queryProcessor, emailMetadata, true);
                string currPreview = this.htmlPreview.DocumentText;

                // Assigning DocumentText makes the browser load the page again, so an unchanged
                // preview is left alone.
                if (newPreview != currPreview)
                {
                    this.htmlPreview.DocumentText = newPreview;
                }
            }
        }

        /// <summary>
        /// Generates the Html Preview
        /// </summary>
        /// <param name="queryProcessor">The Query Processor</param>
        /// <param name="email">The Email</param>
        /// <param name="highlightFields">Indicates whether we are highlighting the fields</param>
        /// <returns>The Html Preview</returns>
        private string GenerateHtmlPreview(QueryProcessor queryProcessor, Metadata email, bool highlightFields)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<font face=\"Segoe UI\">");
            html.Append("<p>");
            html.Append("<font size=+1>");
            // Subject, Categories and From are tested for emptiness after highlighting, so the
            // highlighter runs even on empty fields. Cc, Bcc, Comment and Attachments below test
            // the raw text first.
            string subject = highlightFields ? this.HighlightFieldContents(queryProcessor, "Subject", email) : WebUtility.HtmlEncode((string)email["Subject"]);
            if (subject.Length > 0)
            {
                html.Append("<strong>");
                html.Append(subject);
                html.Append("</strong><br>");
            }
            string categories = highlightFields ? this.HighlightFieldContents(queryProcessor, "Categories", email) : WebUtility.HtmlEncode((string)email["Categories"]);
            if (categories.Length > 0)
            {
                html.Append("<hr>");
                html.Append("<strong>");
                html.Append(categories);
                html.Append("</strong>");
                html.Append("<hr>");
                html.Append("<br>");
            }
            string from = highlightFields ? this.HighlightFieldContents(queryProcessor, "From", email) : WebUtility.HtmlEncode((string)email["From"]);
            if (from.Length > 0)
            {
                html.Append(from);
                html.Append("<br>");
            }
            html.Append("<font size=-1>");
            // SentDate passes through Metadata.UtcToLocalTime. The date and long time are joined
            // with a space in the current culture, so the string is never empty and the Sent line
            // is written for every item.
            DateTime sentDate = Metadata.UtcToLocalTime((DateTime)email["SentDate"]);
            string sent = string.Format(CultureInfo.CurrentCulture, "{0} {1}", sentDate.ToShortDateString(), sentDate.ToLongTimeString());
            if (sent.Length > 0)
            {
                html.Append("<strong>");
                html.Append("Sent: ");
                html.Append("</strong>");
                html.Append(sent);
                html.Append("<br>");
            }
            string to = highlightFields ? this.HighlightFieldContents(queryProcessor, "To", email) : WebUtility.HtmlEncode((string)email["To"]);
            if (to.Length > 0)
            {
                html.Append("<strong>");
                html.Append("To: ");
                html.Append("</strong>");
                html.Append(to);
                html.Append("<br>");
            }
            // The raw value is checked first, so the highlighter runs only for a non-empty Cc.
            string cc = (string)email["Cc"];
            if (cc.Length > 0)
            {
                cc = highlightFields ? this.HighlightFieldContents(queryProcessor, "Cc", email) : WebUtility.HtmlEncode(cc);
                html.Append("<strong>");
                html.Append("Cc: ");
                html.Append("</strong>");
                html.Append(cc);
                html.Append("<br>");
            }
            string bcc = (string)email["Bcc"];
            if (bcc.Length > 0)
            {
                bcc = highlightFields ? this.HighlightFieldContents(queryProcessor, "Bcc", email) : WebUtility.HtmlEncode(bcc);
                html.Append("<strong>");
                html.Append("Bcc: ");
                html.Append("</strong>");
                html.Append(bcc);
                html.Append("<br>");
            }
            string comment = (string)email["Comment"];
            if (comment.Length > 0)
            {
                comment = highlightFields ? this.HighlightFieldContents(queryProcessor, "Comment", email) : WebUtility.HtmlEncode(comment);
                html.Append("<strong>");
                html.Append("Comment: ");
                html.Append("</strong>");
                html.Append(comment);
                html.Append("<br>");
            }

            string attachments = (string)email["Attachments"];
            if (attachments.Length > 0)
            {
                attachments = highlightFields ? this.HighlightFieldContents(queryProcessor, "Attachments", email) : WebUtility.HtmlEncode(attachments);
                html.Append("<strong>");
                html.Append("Attachments: ");
                html.Append("</strong>");
                html.Append(attachments);
                html.Append("<br>");
            }

			// Starts from the stored folder name; a successful location lookup replaces it with
			// the location's full path.
			var folder = email.FolderName;
			try
			{
				// The lookup key joins the protocol and folder name with a colon. Any exception,
				// or a null result, leaves the stored folder name in place.
				var location = JsonLocation.GetLocationFromPath(email.Protocol+":"+email.FolderName);
				if (location != null)
				{
					folder = location.GetFullPath();
				}
			}
			catch (Exception)
			{
			}
            if (folder.Length > 0)
            {
                // Trailing backslashes are removed, so Inbox\Sub\ shows as Inbox\Sub.
                char[] charToTrim = new char[] { '\\' };
                html.Append("<strong>");
                html.Append("Folder: ");
                html.Append("</strong>");
                html.Append(WebUtility.HtmlEncode(folder.TrimEnd(charToTrim)));
                html.Append("<br>");
            }

            object messageClassObj = email["MessageClass"];
			// Equals compares the stored value with each string by exact, case-sensitive text.
			// Only these seven message classes get the appointment block.
			if (messageClassObj.Equals("IPM.Appointment") ||
				messageClassObj.Equals("IPM.Appointment.MP") ||
				messageClassObj.Equals("IPM.Schedule.Meeting.Resp.Pos") ||
				messageClassObj.Equals("IPM.Schedule.Meeting.Canceled") ||
				messageClassObj.Equals("IPM.Schedule.Meeting.Resp.Neg") ||
				messageClassObj.Equals("IPM.Schedule.Meeting.Request") ||
				messageClassObj.Equals("IPM.Schedule.Meeting.Resp.Tent"))
            {
                // As with SentDate, the formatted start and end strings are never empty, so both
                // lines are always written for these classes.
                DateTime startTime = Metadata.UtcToLocalTime((DateTime)email["AppointmentStartTime"]);
                string strStartTime = string.Format(CultureInfo.CurrentCulture, "{0} {1}", startTime.ToShortDateString(), startTime.ToLongTimeString());
                if (strStartTime.Length > 0)
                {
                    html.Append("<strong>");
                    html.Append("Start Time: ");
                    html.Append("</strong>");
                    html.Append(strStartTime);
                    html.Append("<br>");
                }
                DateTime endTime = Metadata.UtcToLocalTime((DateTime)email["AppointmentEndTime"]);
                string strEndTime = string.Format(CultureInfo.CurrentCulture, "{0} {1}", endTime.ToShortDateString(), endTime.ToLongTimeString());
                if (strEndTime.Length > 0)
                {
                    html.Append("<strong>");
                    html.Append("End Time: ");
                    html.Append("</strong>");
                    html.Append(strEndTime);
                    html.Append("<br>");
                }
                // The location is highlighted like the header fields and, like them, tested only
                // after highlighting.
                string location = highlightFields ? this.HighlightFieldContents(queryProcessor, "AppointmentLocation", email) : WebUtility.HtmlEncode((string)email["AppointmentLocation"]);
                if (location.Length > 0)
                {

                    html.Append("<strong>");
                    html.Append("Meeting Location: ");
                    html.Append("</strong>");
                    html.Append(location);
                    html.Append("<br>");
                }
                // The pattern is shown only when Convert.ToBoolean reads Recurring as true, and it
                // is encoded rather than highlighted.
                if (Convert.ToBoolean(email["Recurring"]))
                {
                    string recurrencePattern = (string)email["RecurrencePattern"];
                    if (recurrencePattern.Length > 0)
                    {
                        html.Append("<strong>");
                        html.Append("Recurrence Pattern: ");
                        html.Append("</strong>");
                        html.Append(WebUtility.HtmlEncode(recurrencePattern));
                        html.Append("<br>");
                    }
                }
                // Unlike the other lines, All Day Event is written for every appointment-class
                // item, as Yes or No.
                string isAllDayEvent = Convert.ToBoolean(email["AllDayEvent"]) ? "Yes" : "No";
                html.Append("<strong>");
                html.Append("All Day Event: ");
                html.Append("</strong>");
                html.Append(isAllDayEvent);
                html.Append("<br>");
            }

            html.Append("<hr>");
            html.Append("<font size=-1>");
            var body = highlightFields ? this.HighlightFieldContents(queryProcessor, "Body", email) : WebUtility.HtmlEncode((string)email["Body"]);
            html.Append("<p>");
            html.Append(body);
            html.Append("</p>");
            // These replacements run over the whole builder, not just the body, so newlines in
            // header fields change too. "\n\n" must go first: "a\n\nb\nc" becomes
            // "a</p><p>b<br>c", while replacing single newlines first would leave no double ones.
            html.Replace("\n\n", "</p><p>");
            html.Replace("\n", "<br>");
            // This tag follows the body's own </p> and pairs with the <p> opened before the
            // header.
            html.Append("</p>");

            return html.ToString();
        }

        /// <summary>
        /// Highlights the fields contents
        /// </summary>
        /// <param name="queryProcessor">The Query Processor</param>
        /// <param name="field">The field</param>
        /// <param name="document">The document</param>
        /// <returns>The highlighted content</returns>
        private string HighlightFieldContents(QueryProcessor queryProcessor, string field, Metadata document)
        {
            // The highlighter returns the field HTML-escaped, with only the highlight tags as
            // markup, so markup inside the field shows as text.
            return this.highlighter.Highlight(queryProcessor, document, field);
        }
    }
}
