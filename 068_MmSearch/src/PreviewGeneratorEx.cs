/*
 * Builds an HTML preview of one indexed email as nested div, h1, h2, p and dl elements carrying
 * mm-preview__ CSS classes. Matched query terms are wrapped by the Highlighter in a highlight
 * span. The title comes first, then sender details with sent time, From and To. An extra-details
 * block follows with Cc, attachments, comment, categories and folder. Calendar details follow for
 * seven appointment and meeting message classes, and the body comes last. Labels are {{MM_...}}
 * placeholders that this class writes literally and never fills in.
 */
using Cyredor.Search;
using Common.Utilities;
using System;
using System.Globalization;
using System.Text;

namespace MmSearch
{
    public class PreviewGeneratorEx
    {
        /// <summary>
        /// For highlighting important terms.
        /// </summary>
        private Highlighter highlighter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewGeneratorEx"/> class.
        /// </summary>
        public PreviewGeneratorEx(Index indexData)
        {
            // Highlighting is styled only through the mm-preview__highlight class, so its look
            // depends on the stylesheet the HTML is shown with.
            this.highlighter = new Highlighter(indexData, "<span class=\"mm-preview__highlight\">", "</span>");
        }

        /// <summary>
        /// Generates a preview in html.
        /// </summary>
        public string Generate(QueryProcessor queryProcessor, Metadata emailMetadata)
        {
            // Passes true, so supported fields come from the highlighter rather than raw metadata.
            return this.GenerateHtmlPreview(queryProcessor, emailMetadata, true);
        }
        
        /// <summary>
        /// Generates a preview in html.
        /// </summary>
        private string GenerateHtmlPreview(QueryProcessor queryProcessor, Metadata email, bool highlightFields)
        {
            StringBuilder previewBuilder = new StringBuilder();

            // Start
            previewBuilder.Append("<div>");

            // Subject block
            string subject = highlightFields ? HighlightFieldContents(queryProcessor, "Subject", email) : (string)email["Subject"];
            // An empty subject leaves out the h1 element entirely.
            if (subject.Length > 0)
            {
                previewBuilder.Append("<h1 class=\"mm-preview__title\">" + subject + "</h1>");
            }
            
            // Sender details block
            previewBuilder.Append("<div class=\"mm-preview__sender-details\">");
            DateTime lSentDate = Metadata.UtcToLocalTime((DateTime)email["SentDate"]);
            string sentDate = string.Format(CultureInfo.CurrentCulture, "{0} {1}", lSentDate.ToShortDateString(), lSentDate.ToLongTimeString());
            // Sent time is converted with Metadata.UtcToLocalTime and formatted as short date,
            // space, long time in the current culture. That space keeps the length above zero, so
            // the date paragraph is always written.
            if (sentDate.Length > 0)
            {  
                previewBuilder.Append("<p class=\"mm-preview__date\">" + sentDate +  "</p>");
            }
            // Sender name and email address
            previewBuilder.Append("<dl class=\"mm-preview__sender-data\">");
            // The dl list is always opened and closed, even when From and To are both empty. Each
            // field that is present adds a term with its placeholder label and a detail holding
            // the text.
            string from = highlightFields ? HighlightFieldContents(queryProcessor, "From", email) : (string)email["From"];
            if (from.Length > 0)
            {
                previewBuilder.Append("<dt class=\"mm-preview__from-term\">{{MM_FROM_LABEL}}</dt>");
                previewBuilder.Append("<dd class=\"mm-preview__from-detail\">" + from + "</dd>");
            }
            string to = highlightFields ? HighlightFieldContents(queryProcessor, "To", email) : (string)email["To"];
            if (to.Length > 0)
            {
                previewBuilder.Append("<dt class=\"mm-preview__to-term\">{{MM_TO_LABEL}}</dt>");
                previewBuilder.Append("<dd class=\"mm-preview__to-detail\">" + to + "</dd>");
            }
            previewBuilder.Append("</dl>");
            previewBuilder.Append("</div>");
            // Extra details block
            previewBuilder.Append("<div class=\"mm-preview__extra-details\">");
            // The extra-details heading is written even when none of the fields below has content.
            previewBuilder.Append("<h2 class=\"mm-preview__extra-details-title\">{{MM_EMAIL_DETAILS_LABEL}}</h2>");
 
            // CC
            string cc = (string)email["Cc"];
            // Cc, attachments and comment are tested on their raw values and highlighted only when
            // non-empty; Bcc is not shown in this preview.
            if (cc.Length > 0)
            {
                if (highlightFields) cc = HighlightFieldContents(queryProcessor, "Cc", email);
                previewBuilder.Append("<div class=\"mm-preview__cc-details\">{{MM_CC_LABEL}} " + cc + "</div>");
            }
            
            // Attachments
            string attachments = (string)email["Attachments"];
            if (attachments.Length > 0)
            {
                if (highlightFields) attachments = HighlightFieldContents(queryProcessor, "Attachments", email);
                previewBuilder.Append("<div class=\"mm-preview__attachment-details\">" + attachments + "</div>");
            }
            
            // Comments
            string comment = (string)email["Comment"];
            if (comment.Length > 0)
            {                
                if (highlightFields) comment = HighlightFieldContents(queryProcessor, "Comment", email);                
                previewBuilder.Append("<div class=\"mm-preview__comment-details\">" + comment + "</div>");
            }

            // Tags
            string categories = highlightFields ? HighlightFieldContents(queryProcessor, "Categories", email) : (string)email["Categories"];
            // Categories are highlighted before the emptiness check, so the highlighter is called
            // even for an empty field.
            if (categories.Length > 0)
            {
                previewBuilder.Append("<div class=\"mm-preview__category-details\">" + categories + "</div>");
            }
            
            // Folder name
            string folderName = email.FolderName;
            try
            {
                // The folder path is resolved by joining protocol and folder name with a colon; a
                // null result or any exception keeps the plain folder name.
                JsonLocation location = JsonLocation.GetLocationFromPath(email.Protocol + ":" + email.FolderName);
                if (location!= null)
                {
                    folderName = location.GetFullPath();
                }
            }
            catch (Exception)
            {
            }
            
            if (folderName.Length > 0)
            {
                char[] charsToTrim = { '\\' };
                // Trailing backslashes are removed before output, so Mail\Inbox\ is shown as
                // Mail\Inbox.
                folderName = folderName.TrimEnd(charsToTrim);
                previewBuilder.Append("<div class=\"mm-preview__folder-details\">" + folderName + "</div>");
            }
            
            previewBuilder.Append("</div>"); // extra detail class
            
            // Calenderitem Details
            object messageClass = email["MessageClass"];
            
            // Matching is exact and case-sensitive against seven message-class strings; any other
            // value skips the whole calendar block and its heading.
            if (messageClass.Equals("IPM.Appointment") 
                || messageClass.Equals("IPM.Appointment.MP") 
                || messageClass.Equals("IPM.Schedule.Meeting.Resp.Pos") 
                || messageClass.Equals("IPM.Schedule.Meeting.Canceled") 
                || messageClass.Equals("IPM.Schedule.Meeting.Resp.Neg") 
                || messageClass.Equals("IPM.Schedule.Meeting.Request") 
                || messageClass.Equals("IPM.Schedule.Meeting.Resp.Tent"))
            {
                previewBuilder.Append("<div class=\"mm-preview__calendaritem-details\">");
                previewBuilder.Append("<h2 class=\"mm-preview__calendaritem-details-title\">{{MM_CALENDARITEM_DETAILS_LABEL}}</h2>");

                // Start time
                DateTime lStartTime = Metadata.UtcToLocalTime((DateTime)email["AppointmentStartTime"]);
                // Start and end times use the same local conversion and format as the sent time,
                // so both divs are always written inside the block.
                string startTime = string.Format(CultureInfo.CurrentCulture, "{0} {1}", lStartTime.ToShortDateString(), lStartTime.ToLongTimeString());
                if (startTime.Length > 0)
                {                    
                    previewBuilder.Append("<div class=\"mm-preview__calendaritem-starttime\">" + startTime + "</div>");
                }

                DateTime lEndTime = Metadata.UtcToLocalTime((DateTime)email["AppointmentEndTime"]);
                string endTime = string.Format(CultureInfo.CurrentCulture, "{0} {1}", lEndTime.ToShortDateString(), lEndTime.ToLongTimeString());
                
                if (endTime.Length > 0)
                {                  
                    previewBuilder.Append("<div class=\"mm-preview__calendaritem-endtime\">" + endTime + "</div>");
                }

                // Location
                string appLocation = highlightFields ? HighlightFieldContents(queryProcessor, "AppointmentLocation", email) : (string)email["AppointmentLocation"];
                // Only the location is highlighted; the recurrence pattern and all-day flag are
                // written as stored.
                if (appLocation.Length > 0)
                {
                    previewBuilder.Append("<div class=\"mm-preview__calendaritem-location\">" + appLocation + "</div>");
                }

                // Recurring
                if (Convert.ToBoolean(email["Recurring"]))
                {
                    string pattern = (string)email["RecurrencePattern"];
                    // The pattern div needs both a true Recurring value and non-empty pattern
                    // text.
                    if (pattern.Length > 0)
                    {
                        previewBuilder.Append("<div class=\"mm-preview__calendaritem-recurrencepattern\">" + pattern + "</div>");
                    }
                }

                // AllDayEvent
                string allDayEvent = Convert.ToBoolean(email["AllDayEvent"]) ? "Yes" : "No";
                // All-day status is always written, as Yes or No.
                previewBuilder.Append("<div class=\"mm-preview__calendaritem-alldayevent\">" + allDayEvent + "</div>");
                previewBuilder.Append("</div>"); // calendaritem details class
            }

            // Plain Text Body
            previewBuilder.Append("<div class=\"mm-preview__content\">");
            string body = highlightFields ? HighlightFieldContents(queryProcessor, "Body", email) : (string)email["Body"];
            // The body gets its own builder so the newline replacements touch only the body text.
            // Double newlines go first, so a, two newlines, b, one newline, c becomes
            // a</p><p>b<br>c.
            StringBuilder plainContent = new StringBuilder();
            plainContent.Append("<p>");
            // Text to highlight: Part of Email Body
            plainContent.Append(body);
            plainContent.Append("</p>");
            plainContent.Replace("\n\n", "</p><p>");
            plainContent.Replace("\n", "<br>");
            previewBuilder.Append(plainContent);
            previewBuilder.Append("</div>"); // content
            // Closes the div opened first, so every section above sits in one wrapper.
            previewBuilder.Append("</div>"); // overall preview     

            return previewBuilder.ToString();
        }

        /// <summary>
        /// Highlights the contents of the specified field.
        /// </summary>
        private string HighlightFieldContents(QueryProcessor queryProcessor, string field, Metadata document )
        {
            // Delegates to the Highlighter created in the constructor, field name last.
            return this.highlighter.Highlight(queryProcessor, document, field);
        }        
    }
}
