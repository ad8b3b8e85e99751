/*
 * Builds an HTML preview of one indexed email from its Metadata fields, using font, strong, br and
 * hr markup. The Highlighter marks query terms in a yellow background span. Generate always asks
 * for highlighting. The preview emits subject, categories, sender, sent time, To, Cc, Bcc,
 * comment, attachments and folder, in that order. Calendar details follow for seven appointment
 * and meeting message classes, and the body comes last. Empty text header fields are left out,
 * while date lines are always written.
 */
using System;
using System.Text;
using System.Globalization;
using Cyredor.Search;
using Common.Utilities;
namespace MmSearch
{
    public class PreviewGenerator
    {
        /// <summary>
        /// For highlighting important terms.
        /// </summary>
        private Highlighter highlighter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewGenerator"/> class.
        /// </summary>
        public PreviewGenerator(Index indexData)
        {
            // The highlighter gets the opening and closing tags of an inline span with a yellow
            // background, used to mark matched terms.
            this.highlighter = new Highlighter(indexData, "<span style=\"background-color:#FFFF00;\">", "</span>");
        }

        /// <summary>
        /// Generates a preview in html.
        /// </summary>
        public string Generate(QueryProcessor queryProcessor, Metadata emailMetadata)
        {
            // Passes true, so every field that supports it is run through the highlighter before
            // being added.
            return this.GenerateHtmlPreview(queryProcessor, emailMetadata, true);
        }

        /// <summary>
        /// Generates a preview in html.
        /// </summary>
        /// <param name="email">Email metadata.</param>
        /// <param name="highlightFields">Specified whether to add HTML highlighting codes to the data.</param>
        /// <returns>Preview in html format.</returns>
        private string GenerateHtmlPreview(QueryProcessor queryProcessor, Metadata email, bool highlightFields)
        {
            StringBuilder previewBuilder = new StringBuilder();
            // Every section sits inside this Segoe UI font tag; the subject block also raises the
            // size by one step.
            previewBuilder.Append("<font face=\"Segoe UI\">");

            // Subject block
            previewBuilder.Append("<p>");
            previewBuilder.Append("<font size=+1>");
            // With highlighting on, the text comes from the highlighter, which takes the query
            // processor, the metadata and the field name; otherwise the raw Subject value is cast
            // to string.
            string subject = highlightFields ? HighlightFieldContents(queryProcessor, "Subject", email) : (string)email["Subject"];
            // A zero-length subject adds nothing, not even the line break.
            if (subject.Length > 0)
            {                
                previewBuilder.Append("<strong>");
                // Text to highlight: Subject
                previewBuilder.Append(subject);
                previewBuilder.Append("</strong>");
                previewBuilder.Append("<br>");
            }
            string categories = highlightFields ? HighlightFieldContents(queryProcessor, "Categories", email) : (string)email["Categories"];
            // Categories are set off between two horizontal rules and followed by a break.
            if (categories.Length > 0)
            {
                previewBuilder.Append("<hr>");
                previewBuilder.Append("<strong>");
                previewBuilder.Append(categories);
                previewBuilder.Append("</strong>");
                previewBuilder.Append("<hr>");
                previewBuilder.Append("<br>");
            }

            // Sender
            string from = highlightFields ? HighlightFieldContents(queryProcessor, "From", email) : (string)email["From"];
            // From is produced the same way as the subject and written without a label.
            if (from.Length > 0)
            {
                // Text to highlight: From
                previewBuilder.Append(from);
                previewBuilder.Append("<br>");
            }

            previewBuilder.Append("<font size=-1>");
            // Sent time is converted with Metadata.UtcToLocalTime and shown as the current
            // culture's short date, a space, then its long time.
            DateTime lSentDate = Metadata.UtcToLocalTime((DateTime)email["SentDate"]);
            string sentDate = string.Format(CultureInfo.CurrentCulture, "{0} {1}", lSentDate.ToShortDateString(), lSentDate.ToLongTimeString());
            // The formatted text always holds at least the separating space, so this check never
            // skips the line.
            if (sentDate.Length > 0)
            {
                previewBuilder.Append("<strong>");
                previewBuilder.Append("Sent: ");
                previewBuilder.Append("</strong>");
                // Text to highlight: Sent Date
                previewBuilder.Append(sentDate);
                previewBuilder.Append("<br>");
            }

            // To
            string to = highlightFields ? HighlightFieldContents(queryProcessor, "To", email) : (string)email["To"];
            // To gets a bold label, as do the fields after it.
            if (to.Length > 0)
            {
                previewBuilder.Append("<strong>");
                previewBuilder.Append("To: ");
                previewBuilder.Append("</strong>");
                // Text to highlight: To
                previewBuilder.Append(to);
                previewBuilder.Append("<br>");
            }

            // CC
            string cc = (string)email["Cc"];
            // Cc is tested on its raw value and highlighted only when non-empty, so an empty field
            // costs no highlighter call; Bcc, Comment and Attachments below follow the same
            // pattern.
            if (cc.Length > 0)
            {
                if (highlightFields) cc = HighlightFieldContents(queryProcessor, "Cc", email);
                previewBuilder.Append("<strong>");
                previewBuilder.Append("Cc: ");
                previewBuilder.Append("</strong>");
                // Text to highlight: Cc
                previewBuilder.Append(cc);
                previewBuilder.Append("<br>");
            }

            // BCC
            string bcc = (string)email["Bcc"];
            if (bcc.Length > 0)
            {
                if (highlightFields) bcc = HighlightFieldContents(queryProcessor, "Bcc", email);
                previewBuilder.Append("<strong>");
                previewBuilder.Append("Bcc: ");
                previewBuilder.Append("</strong>");
                // Text to highlight: Bcc
                previewBuilder.Append(bcc);
                previewBuilder.Append("<br>");
            }
            
            // Comments
            string comment = (string)email["Comment"];
            if (comment.Length > 0)
            {                
                if (highlightFields) comment = HighlightFieldContents(queryProcessor, "Comment", email);
                previewBuilder.Append("<strong>");
                previewBuilder.Append("Comment: ");
                previewBuilder.Append("</strong>");
                // Text to highlight: Comment
                previewBuilder.Append(comment);
                previewBuilder.Append("<br>");
            }

            // Attachments
            string attachments = (string)email["Attachments"];
            if (attachments.Length > 0)
            {
                if (highlightFields) attachments = HighlightFieldContents(queryProcessor, "Attachments", email);
                previewBuilder.Append("<strong>");
                previewBuilder.Append("Attachments: ");
                previewBuilder.Append("</strong>");
                // Text to highlight: Attachments
                previewBuilder.Append(attachments);
                previewBuilder.Append("<br>");
            }

            // Folder name
            string folderName = email.FolderName;
            // The folder path is resolved by joining protocol and folder name with a colon; if
            // resolution returns null or throws, the plain folder name stays in use.
            try
            {
                JsonLocation location = JsonLocation.GetLocationFromPath(email.Protocol + ":" + email.FolderName);
                if (location!=null)
                {
                    folderName = location.GetFullPath();
                }
            }
            catch (Exception)
            {
            }
            
            // An empty folder name, raw or resolved, leaves out the Folder line.
            if (folderName.Length > 0)
            {
                char[] charsToTrim = { '\\' };
                previewBuilder.Append("<strong>");
                previewBuilder.Append("Folder: ");
                previewBuilder.Append("</strong>");
                // Trailing backslashes are trimmed, so Mail\Inbox\ is shown as Mail\Inbox.
                previewBuilder.Append(folderName.TrimEnd(charsToTrim));
                previewBuilder.Append("<br>");
            }
                        
           // Calendar item details
            object messageClass = email["MessageClass"];
            // These are exact, case-sensitive string matches on the MessageClass value; any other
            // class skips the calendar block.
            if (messageClass.Equals("IPM.Appointment") 
                || messageClass.Equals("IPM.Appointment.MP") 
                || messageClass.Equals("IPM.Schedule.Meeting.Resp.Pos") 
                || messageClass.Equals("IPM.Schedule.Meeting.Canceled") 
                || messageClass.Equals("IPM.Schedule.Meeting.Resp.Neg") 
                || messageClass.Equals("IPM.Schedule.Meeting.Request") 
                || messageClass.Equals("IPM.Schedule.Meeting.Resp.Tent"))
            {
                // Start time
                DateTime lStartTime = Metadata.UtcToLocalTime((DateTime)email["AppointmentStartTime"]);
                // Start and end times use the same local conversion and format as the sent time.
                string startTime = string.Format(CultureInfo.CurrentCulture, "{0} {1}", lStartTime.ToShortDateString(), lStartTime.ToLongTimeString());
                if (startTime.Length > 0)
                {
                    previewBuilder.Append("<strong>");
                    previewBuilder.Append("Start Time: ");
                    previewBuilder.Append("</strong>");
                    // Text to highlight: Start Time
                    previewBuilder.Append(startTime);
                    previewBuilder.Append("<br>");
                }

                // End time
                DateTime lEndTime = Metadata.UtcToLocalTime((DateTime)email["AppointmentEndTime"]);
                string endTime = string.Format(CultureInfo.CurrentCulture, "{0} {1}", lEndTime.ToShortDateString(), lEndTime.ToLongTimeString());
                if (endTime.Length > 0)
                {
                    previewBuilder.Append("<strong>");
                    previewBuilder.Append("End Time: ");
                    previewBuilder.Append("</strong>");
                    // Text to highlight: End Time
                    previewBuilder.Append(endTime);
                    previewBuilder.Append("<br>");
                }

                // Location
                string appLocation = highlightFields ? HighlightFieldContents(queryProcessor, "AppointmentLocation", email) : (string)email["AppointmentLocation"];
                // Meeting location goes through the highlighter like the header fields; the
                // recurrence pattern below is written as stored.
                if (appLocation.Length > 0)
                {
                    previewBuilder.Append("<strong>");
                    previewBuilder.Append("Meeting Location: ");
                    previewBuilder.Append("</strong>");
                    // Text to highlight: Meeting Location
                    previewBuilder.Append(appLocation);
                    previewBuilder.Append("<br>");
                }

                // Recurring
                if (Convert.ToBoolean(email["Recurring"]))
                {
                    string pattern = (string)email["RecurrencePattern"];
                    // The pattern line appears only when Recurring converts to true and the
                    // pattern text is non-empty.
                    if (pattern.Length > 0)
                    {
                        previewBuilder.Append("<strong>");
                        previewBuilder.Append("Recurrence Pattern: ");
                        previewBuilder.Append("</strong>");
                        // Text to highlight: Recurrence Pattern
                        previewBuilder.Append(pattern);
                        previewBuilder.Append("<br>");
                    }
                }

                // AllDayEvent
                string allDayEvent = Convert.ToBoolean(email["AllDayEvent"]) ? "Yes" : "No";
                // The all-day line is always written for calendar items, as Yes or No from
                // Convert.ToBoolean.
                previewBuilder.Append("<strong>");
                previewBuilder.Append("All Day Event: ");
                previewBuilder.Append("</strong>");
                // Text to highlight: All Day Event
                previewBuilder.Append(allDayEvent);
                previewBuilder.Append("<br>");
            }

            // Body text
            previewBuilder.Append("<hr>");
            previewBuilder.Append("<font size=-1>");
            // The body is always written, inside its own paragraph, even when it is empty.
            string body = highlightFields ? HighlightFieldContents(queryProcessor, "Body", email) : (string)email["Body"];
            previewBuilder.Append("<p>");
            // Text to highlight: Email Body
            previewBuilder.Append(body);
            previewBuilder.Append("</p>");
            // These replacements run over the whole builder, not only the body, so line breaks in
            // any earlier field are converted too. Double newlines go first, so a, two newlines,
            // b, one newline, c becomes a</p><p>b<br>c rather than two breaks.
            previewBuilder.Replace("\n\n", "</p><p>");
            previewBuilder.Replace("\n", "<br>");
            previewBuilder.Append("</p>");
            
            return previewBuilder.ToString();
        }

        /// <summary>
        /// Highlights the contents of the specified field.
        /// </summary>
        private string HighlightFieldContents(QueryProcessor queryProcessor, string field, Metadata document )
        {
            // Delegates to the Highlighter built in the constructor, passing the field name last.
            return this.highlighter.Highlight(queryProcessor, document, field);
        }
    }
}
