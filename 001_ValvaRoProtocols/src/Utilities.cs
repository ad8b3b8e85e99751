/*
 * Builds a dictionary of mail metadata for a SharePoint upload from a saved message file. Nothing
 * is read unless the legacy-columns user setting is on. A .eml file is parsed with MimeKit. Any
 * other file is opened through an already running Outlook instance, and its values are read as
 * MAPI properties. Every COM object obtained on the Outlook path is released in finally blocks,
 * innermost first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Common.Registry;
using MimeKit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValvaRo.Protocols
{
    public static class Utilities
    {
        /// <summary>
        /// MAPI property URIs passed to PropertyAccessor.GetProperty; GetProperty casts each result
        /// to string.
        /// </summary>
        private const string pr_COMMENT = "http://schemas.microsoft.com/mapi/proptag/0x3004001F";
        private const string pr_NORMALIZED_SUBJECT = "http://schemas.microsoft.com/mapi/proptag/0x0E1D001F";
        private const string pr_SENDER_NAME = "http://schemas.microsoft.com/mapi/proptag/0x0C1A001F";
        private const string pr_DISPLAY_TO = "http://schemas.microsoft.com/mapi/proptag/0x0E04001F";
        private const string pr_DISPLAY_CC = "http://schemas.microsoft.com/mapi/proptag/0x0E03001F";

        /// <summary>
        /// Gets the additional list of metadata fields which will be sent to SharePoint.
        /// </summary>
        /// <param name="filePath">Path of the item file whose related fields will be extracted.</param>
        /// <returns>Dictionary including the metadata fields and their respected values.</returns>
        public static Dictionary<string, string> GetFieldsforSharePointUpload(string filePath)
        {
            var fields = new Dictionary<string, string>();
            // With the setting off, callers get an empty dictionary rather than null.
            if (!UserSettings.UseLegacySharepointMetadataColumns)
            {
                return fields;
            }

            // Handle .eml files with MimeKit
            if (string.Equals(Path.GetExtension(filePath), ".eml", StringComparison.OrdinalIgnoreCase))
            {
                var mimeMessage = MimeMessage.Load(filePath);
                fields.Add("Subject", mimeMessage.Subject);
                // Attachments is enumerated to count it, and the count is stored as text.
                fields.Add("Attachments Count", mimeMessage.Attachments.Count().ToString());
                fields.Add("Comment", string.Empty); // MimeMessage doesn't have comments
                // MimeKit gives no separate normalized subject, so the plain Subject is stored
                // again under this key.
                fields.Add("NormalisedSubject", mimeMessage.Subject);
                fields.Add("From", BuildDisplayValueFromAddress(mimeMessage.From));
                fields.Add("To", BuildDisplayValueFromAddress(mimeMessage.To));
                fields.Add("Cc", BuildDisplayValueFromAddress(mimeMessage.Cc));
                // The date is converted to UTC before formatting, so the literal Z in the pattern
                // matches the value; for example, a Date of 10:00 +02:00 becomes "...T08:00:00Z".
                fields.Add("Sent Date", mimeMessage.Date.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
                return fields;
            }

            // Handle .msg files with Outlook Interop
            var outlook = System.Runtime.InteropServices.Marshal.GetActiveObject("Outlook.Application") as Outlook.Application;
            
            if (outlook != null)
            {
                Outlook.NameSpace nameSpace = outlook.Session;
                try
                {
                    if (nameSpace != null)
                    {
                        // OpenSharedItem loads the file as an item. It is typed dynamic so that
                        // Subject, Attachments and PropertyAccessor resolve at run time for mail,
                        // meeting and appointment items alike.
                        dynamic item = nameSpace.OpenSharedItem(filePath);                        
                        try
                        {
                            // Other item kinds add no fields, but they are still released below.
                            if (item is Outlook.MailItem || item is Outlook.MeetingItem || item is Outlook.AppointmentItem)
                            {
                                string subject = (string)item.Subject;
                                // Subject is the only key this branch always adds for a matching
                                // item. The remaining keys appear only when their accessor is
                                // non-null, so the keys can differ from the .eml result.
                                fields.Add("Subject", subject);

                                Outlook.Attachments attachments = item.Attachments as Outlook.Attachments;
                                if (attachments != null)
                                {
                                    try
                                    {
                                        int attachmentsCount = attachments.Count;
                                        fields.Add("Attachments Count", attachmentsCount.ToString());
                                    }
                                    finally
                                    {
                                        // Released as soon as the count is read, inside its own
                                        // finally, so a failure cannot leak the COM reference.
                                        Marshal.ReleaseComObject(attachments);
                                    }
                                }

                                Outlook.PropertyAccessor propertyAccessor = item.PropertyAccessor as Outlook.PropertyAccessor;
                                if (propertyAccessor != null)
                                {
                                    try
                                    {
                                        // Each lookup goes through GetProperty, so one missing
                                        // property gives an empty value and does not stop the
                                        // later ones.
                                        string comment = GetProperty(propertyAccessor, pr_COMMENT);
                                        fields.Add("Comment", comment);

                                        string normalisedSubject = GetProperty(propertyAccessor, pr_NORMALIZED_SUBJECT);
                                        fields.Add("NormalisedSubject", normalisedSubject);

                                        string from = GetProperty(propertyAccessor, pr_SENDER_NAME);
                                        fields.Add("From", from);

                                        string to = GetProperty(propertyAccessor, pr_DISPLAY_TO);
                                        fields.Add("To", to);

                                        string cc = GetProperty(propertyAccessor, pr_DISPLAY_CC);
                                        fields.Add("Cc", cc);

                                        string sentDate = GetSentTime(propertyAccessor);
                                        fields.Add("Sent Date", sentDate);
                                    }
                                    finally
                                    {
                                        Marshal.ReleaseComObject(propertyAccessor);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (item != null)
                            {
                                Marshal.ReleaseComObject(item);
                            }
                        }
                    }
                }
                finally
                {
                    if (nameSpace != null)
                    {
                        // Released in the reverse order of acquisition: item, then namespace, then
                        // the application itself.
                        Marshal.ReleaseComObject(nameSpace);
                    }
                    
                    Marshal.ReleaseComObject(outlook);
                }
            }
            return fields;
        }

        /// <summary>
        /// Gets a property value from the Outlook item, returning string.Empty on failure.
        /// </summary>
        /// <param name="propertyAccessor">The property accessor to retrieve the property from.</param>
        /// <param name="pr_PROPERTY">The MAPI property URI (e.g., http://schemas.microsoft.com/mapi/proptag/0x...).</param>
        /// <returns>The property value as a string, or string.Empty if the property does not exist or an error occurs.</returns>
        private static string GetProperty(Outlook.PropertyAccessor propertyAccessor, string pr_PROPERTY)
        {
            string fieldValue = string.Empty;
            try
            {
                // The cast runs inside the try, so a missing property and a non-string value both
                // fall through to the empty default.
                fieldValue = (string)propertyAccessor.GetProperty(pr_PROPERTY);
            }
            catch (Exception)
            {
                // Property doesn't exist — return empty string
            }
            return fieldValue;
        }
        /// <summary>
        /// Gets the sent time property from the Outlook item, returning string.Empty on failure.
        /// </summary>
        /// <param name="propertyAccessor">The property accessor to retrieve the property from.</param>
        /// <returns>The sent time as a string if available, otherwise string.Empty.</returns>
        private static string GetSentTime(Outlook.PropertyAccessor propertyAccessor)
        {
            string SentTimePropertyURI = "http://schemas.microsoft.com/mapi/proptag/0x00390040";
            try
            {
                // The value is unboxed as DateTime; any other type or a missing property lands in
                // the catch.
                DateTime SentTime = (DateTime)propertyAccessor.GetProperty(SentTimePropertyURI);
                // Uses the same pattern as the .eml branch, so both paths give the same text
                // shape.
                return SentTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Property doesn't exist — return empty string
            }
            return string.Empty;
        }
        private static string BuildDisplayValueFromAddress(InternetAddressList internetAddressList)
        {
            string displayValue = string.Empty;
            foreach (var address in internetAddressList)
            {
                displayValue += string.IsNullOrEmpty(address.Name) ? address.ToString() + ", " : address.Name + ", ";
            }
            return displayValue.TrimEnd().TrimEnd(',');
        }
    }
}
