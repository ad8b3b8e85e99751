namespace Pellenex.ValvaRo.BatchFiling
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using Common.Registry;
    using Microsoft.Office.Interop.Outlook;

    public sealed partial class Expansions
    {
        // The pattern the preferences offer until the user sets one.
        private const string DefaultPattern = @"%Sent_Y%-%Sent_m%-%Sent_d%_%Sent_H%%Sent_M%%Sent_S%_%SenderName%_%Subject%";

        // What Windows forbids in a file name.
        private const string InvalidCharacters = "<>:\"/\\|?*";

        /// <summary>
        /// Expands the configured file-name pattern (UserSettings.ReceivedFilenamePattern) for the
        /// message: %Subject%, %SenderName% and the %Sent_x% / %Received_x% date parts (Y year,
        /// y two-digit year, m month, d day, H hour, M minute, S second). Unknown fields stay as
        /// written. Characters not allowed in a file name become '_'. Null for an item that is
        /// not a mail item.
        /// </summary>
        public static string BuildBaseName(object mailItem, string subject, string filingLocation)
        {
            if (!(mailItem is MailItem message))
            {
                return null;
            }

            string pattern = UserSettings.ReceivedFilenamePattern;

            if (string.IsNullOrWhiteSpace(pattern))
            {
                pattern = DefaultPattern;
            }

            string expanded = Regex.Replace(pattern, "%([A-Za-z]+)(?:_([YymdHMS]))?%", match =>
            {
                string field = match.Groups[1].Value;
                string part = match.Groups[2].Value;

                switch (part.Length == 0 ? field : field + "_")
                {
                    case "Subject":
                        return subject;
                    case "SenderName":
                        return message.SenderName;
                    case "Sent_":
                        return DatePart(message.SentOn, part);
                    case "Received_":
                        return DatePart(message.ReceivedTime, part);
                    default:
                        return match.Value;
                }
            });

            StringBuilder buffer = new StringBuilder(expanded);

            foreach (char ch in InvalidCharacters)
            {
                buffer.Replace(ch, '_');
            }

            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] < ' ')
                {
                    buffer[i] = '_';
                }
            }

            return buffer.ToString().Trim();
        }

        private static string DatePart(DateTime date, string part)
        {
            string format = part == "Y" ? "yyyy" : part == "y" ? "yy" : part == "m" ? "MM" : part == "d" ? "dd" : part == "H" ? "HH" : part == "M" ? "mm" : "ss";
            return date.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
