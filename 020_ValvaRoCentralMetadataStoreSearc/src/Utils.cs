/*
 * Helpers that classify paths and convert between the search library's Metadata records and
 * IndexDocument objects. GetIndexDocument reads each field out of Metadata by key and derives
 * LocationFolderName from the document location, trimming trailing separators. GetMetadata goes
 * the other way and converts times to UTC. The path helpers decide from the protocol string
 * whether a location is a network path or a personal SharePoint site, and which folder separator
 * applies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyredor.Search;
using ValvaRo.CentralMetadataStore.Models;
using PathInformation = ValvaRo.Search.PathInformation;

namespace ValvaRo.CentralMetadataStore.SearchUtilities
{
    public static class Utils
    {
        /// <summary>
        /// Only a file path that starts with neither slash nor backslash, such as one beginning
        /// with a drive letter, is checked against the drive type. For file with C:\Docs\a.msg, the
        /// root C:\ is inspected and true comes back only for a network drive. Paths starting with
        /// a slash or backslash, including UNC paths, and every other protocol count as network.
        /// </summary>
        public static bool IsNetworkPath(string protocol, string path)
        {
            if (protocol.Equals("file", StringComparison.OrdinalIgnoreCase) && !path.StartsWith("/") && !path.StartsWith("\\"))
            {
                DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(path));
                return driveInfo.DriveType == DriveType.Network;
            }
            return true;
        }

        public static bool IsMyOneDrive(string protocol, string path)
        {
            // True only for the sharepoint protocol with the personal-site host appearing anywhere
            // in the path, matched case-insensitively.
            return protocol.Equals("sharepoint", StringComparison.OrdinalIgnoreCase) && path.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Any protocol other than sharepoint, in any letter case, gets a backslash.
        /// </summary>
        public static string GetFolderSeparator(string protocol)
        {
            if (protocol.ToLower() == "sharepoint")
                return "*";
            else
                return "\\";
        }

        /// <summary>
        /// Each cast unboxes the stored value and must match its type exactly. A boxed int cast to
        /// long throws InvalidCastException, and a null value cast to DateTime, long or int throws
        /// NullReferenceException. Id is left empty.
        /// </summary>
        public static IndexDocument GetIndexDocument(Metadata metadata)
        {
            return new IndexDocument()
            {
                Id = string.Empty,
                From = (string)metadata["From"],
                To = (string)metadata["To"],
                Cc = (string)metadata["Cc"],
                Bcc = (string)metadata["Bcc"],
                SentDate = (DateTime)metadata["SentDate"],
                Subject = (string)metadata["Subject"],
                Normalised_Subject = (string)metadata["Normalised_Subject"],
                SenderEmailAddress = (string)metadata["SenderEmailAddress"],
                ToEmailAddresses = (string)metadata["ToEmailAddresses"],
                CcEmailAddresses = (string)metadata["CcEmailAddresses"],
                BccEmailAddresses = (string)metadata["BccEmailAddresses"],
                Comment = (string)metadata["Comment"],
                EmbeddedAttachments = (long)metadata["EmbeddedAttachments"],
                NonEmbeddedAttachments = (long)metadata["NonEmbeddedAttachments"],
                Attachments = (string)metadata["Attachments"],
                Categories = (string)metadata["Categories"],
                MessageClass = (string)metadata["MessageClass"],
                AppointmentStartTime = (DateTime)metadata["AppointmentStartTime"],
                AppointmentEndTime = (DateTime)metadata["AppointmentEndTime"],
                AppointmentLocation = (string)metadata["AppointmentLocation"],
                RecurrencePattern = (string)metadata["RecurrencePattern"],
                Recurring = (int)metadata["Recurring"],
                AllDayEvent = (int)metadata["AllDayEvent"],
                Encrypted = (int)metadata["Encrypted"],
                ConversationID = (string)metadata["ConversationID"],
                FiledBy = (string)metadata["FiledBy"],
                LastWriteTime = (DateTime)metadata["LastWriteTime"],
                Body = (string)metadata["Body"],
                Protocol = (string)metadata["Protocol"],
                Location = (string)metadata["Location"],
                LocationFolderName = GetLocationFolderName(metadata),
                Size = (long)metadata["Size"] // long
            };
        }

        /// <summary>
        /// The document location must be a PathInformation, or the cast throws. For example,
        /// protocol file with folder name C:\Docs\ and a backslash separator gives file:C:\Docs.
        /// </summary>
        public static string GetLocationFolderName(Metadata metadata)
        {
            string protocol = (string)metadata["Protocol"];
            string folderName = ((PathInformation)metadata.DocumentLocation).FolderName;
            string folderSeparator = ((PathInformation)metadata.DocumentLocation).FolderSeparator;
            string prettyFolderName = RemoveTrailingFolderSeparator(folderName, folderSeparator);

            return $@"{protocol}:{prettyFolderName}";
        }

        /// <summary>
        /// Strips separators one at a time from the end until none remains: with separator * the
        /// name Site*Docs** becomes Site*Docs after two passes, and ** becomes empty. A null
        /// folderName throws NullReferenceException.
        /// </summary>
        public static string RemoveTrailingFolderSeparator(string folderName, string folderSeparator)
        {
            while(folderName.EndsWith(folderSeparator))
            {
                folderName = folderName.Remove(folderName.LastIndexOf(folderSeparator));
            }

            return folderName;
        }

        /// <summary>
        /// Id and LocationFolderName are not carried into the Metadata. ToUniversalTime treats a
        /// DateTime of Unspecified kind as local time and leaves a Utc one unchanged, so the stored
        /// times are UTC whatever kind the document held.
        /// </summary>
        public static Metadata GetMetadata(Index index, IndexDocument indexDocument)
        {
            // the ordering of this assignment needs to match the ordering in the ESDMS config file or weird things will happen to the meatadata
            // this may be because of the relationship between Metadata and the DocumentLocation field in Metadata.
            return new Metadata(index)
            {
                ["From"] = indexDocument.From,
                ["To"] = indexDocument.To,
                ["Cc"] = indexDocument.Cc,
                ["Bcc"] = indexDocument.Bcc,
                ["SentDate"] = indexDocument.SentDate.ToUniversalTime(),
                ["Subject"] = indexDocument.Subject,
                ["Normalised_Subject"] = indexDocument.Normalised_Subject,
                ["SenderEmailAddress"] = indexDocument.SenderEmailAddress,
                ["ToEmailAddresses"] = indexDocument.ToEmailAddresses,
                ["CcEmailAddresses"] = indexDocument.CcEmailAddresses,
                ["BccEmailAddresses"] = indexDocument.BccEmailAddresses,
                ["Comment"] = indexDocument.Comment,
                ["EmbeddedAttachments"] = indexDocument.EmbeddedAttachments,
                ["NonEmbeddedAttachments"] = indexDocument.NonEmbeddedAttachments,
                ["Attachments"] = indexDocument.Attachments,
                ["Categories"] = indexDocument.Categories,
                ["MessageClass"] = indexDocument.MessageClass,
                ["AppointmentStartTime"] = indexDocument.AppointmentStartTime.ToUniversalTime(),
                ["AppointmentEndTime"] = indexDocument.AppointmentEndTime.ToUniversalTime(),
                ["AppointmentLocation"] = indexDocument.AppointmentLocation,
                ["RecurrencePattern"] = indexDocument.RecurrencePattern,
                ["Recurring"] = indexDocument.Recurring,
                ["AllDayEvent"] = indexDocument.AllDayEvent,
                ["Encrypted"] = indexDocument.Encrypted,
                ["ConversationID"] = indexDocument.ConversationID,
                ["FiledBy"] = indexDocument.FiledBy,
                ["LastWriteTime"] = indexDocument.LastWriteTime.ToUniversalTime(),
                ["Size"] = indexDocument.Size,
                ["Body"] = indexDocument.Body,
                ["Protocol"] = indexDocument.Protocol,
                ["Location"] = indexDocument.Location
            };
        }
    }
}
