namespace MmSearch
{
    #region Using Directives

    using System;
    using System.Drawing;
    using System.Globalization;
    using Common.Utilities;
    using Newtonsoft.Json;

    using Cyredor.Search;

    using ValvaRo.Search;

    using Pellenex.ValvaRo.Locations;

    #endregion Using Directives

    /// <summary>
    /// A helper class to encapsulate the metadata to give a friendlier label to some of the content.
    /// </summary>
    public sealed class DisplayDocument
    {
        #region Fields

        /// <summary>
        /// An instance of the filer cache
        /// </summary>
        private readonly FilerCacheLookup<Location> filerCache;

        /// <summary>
        /// Width and height in pixels of the rank image, with the star resources scaled to fit.
        /// </summary>
        private static int imageSize = 24;

        /// <summary>
        /// An instance of the location manager.
        /// </summary>
        private readonly SearchLocationManager locationManager;

        /// <summary>
        /// An instance of the metadata source.
        /// </summary>
        private readonly Metadata source;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="DisplayDocument"/> class with the provided source.
        /// </summary>
        /// <param name="filerCache">The filer cache that contains translation data.</param>
        /// <param name="locationManager">The search location manager that contains protocol collection translation data.</param>
        /// <param name="source">The source metadata.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="filerCache"/> parameter is a <b>null</b> reference.</exception>l
        public DisplayDocument(FilerCacheLookup<Location> filerCache, SearchLocationManager locationManager, Cyredor.Search.Metadata source)
        {
            if (filerCache == null)
            {
                throw new ArgumentNullException("filerCache");
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException("locationManager");
            }

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            this.filerCache = filerCache;
            this.locationManager = locationManager;
            this.source = source;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the source metadata.
        /// </summary>
        [JsonIgnore]
        public Cyredor.Search.Metadata Source
        {
            get { return source; }
        }

        #endregion Properties

        #region Export Properties

        /// <summary>
        /// Gets the default image size.
        /// </summary>
        [JsonIgnore]
        public static int ImageSize
        {
            get { return imageSize; }
        }

        /// <summary>
        /// Gets the description for the calculated size of the item.
        /// </summary>
        [JsonIgnore]
        public string SizeDescription
        {
            get
            {
                // Integer division truncates at each step. For example, 1,500,000 bytes becomes
                // 1464 KB and then 1 MB. Anything under 1024 bytes shows as "0 KB". GB is the
                // largest unit.
                long size = Size;
                string units = " KB";

                size /= 1024;
                if (size >= 1024)
                {
                    size /= 1024;
                    units = " MB";
                }

                if (size >= 1024)
                {
                    size /= 1024;
                    units = " GB";
                }

                return size + units;
            }
        }

        /// <summary>
        /// Gets the score associated with this document or 0.0 if a score is not available.
        /// </summary>
        public float Score
        {
            get { return Source.Score; }
        }

        /// <summary>
        /// Gets a description for the rank.
        /// </summary>
        [JsonIgnore]
        public string RankDescription
        {
            get
            {
                switch (Rank)
                {
                    // Rank 0 means a score below 0.2. A score of exactly 1.0 gives rank 5.
                    case 0: return "Lowest score";
                    case 1: return "Very low score";
                    case 2: return "Low score";
                    case 3: return "Medium score";
                    case 4: return "High score";
                    case 5: return "Highest score";
                    default:
                        {
                            // Thrown for a score above about 1.2 or below -0.2, since the rank
                            // truncates toward zero.
                            throw new InvalidOperationException("Invalid rank");
                        }
                }
            }
        }

        /// <summary>
        /// Gets an image to represent the rank.
        /// </summary>
        [JsonIgnore]
        public Image RankImage
        {
            get
            {
                // Rank 0 returns this blank, untagged bitmap instead of null, so image columns
                // always get an image.
                var result = new Bitmap(ImageSize, ImageSize);
                Image scoreImage;

                switch (Rank)
                {
                    case 0: scoreImage = null;
                        break;
                    case 1:
                        scoreImage = Properties.Resources.starhot1;
                        break;
                    case 2:
                        scoreImage = Properties.Resources.starhot2;
                        break;
                    case 3:
                        scoreImage = Properties.Resources.starhot3;
                        break;
                    case 4:
                        scoreImage = Properties.Resources.starhot4;
                        break;
                    case 5:
                        scoreImage = Properties.Resources.starhot5;
                        break;
                    default:
                        {
                            throw new InvalidOperationException("Invalid rank");
                        }
                }

                if (scoreImage != null)
                {
                    // Replaces the blank bitmap. The tag carries the description text for tooltips
                    // or accessibility.
                    result = new Bitmap(scoreImage, ImageSize, ImageSize);
                    result.Tag = RankDescription;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the sent date of the item in Coordinated Universal Time (UTC). This date might be invalid. See <see cref="SentDateLocal"/> for the sent date
        /// adjusted for the current date.
        /// </summary>
        public DateTime SentDateUtc
        {
            // The cast throws if the metadata lacks a DateTime under "SentDate".
            get { return (DateTime)Source["SentDate"]; }
        }

        /// <summary>
        /// Gets the sent date of the item adjusted for the current timezone. This date will have an invalid value
        /// if the date is not valid in UTC format.
        /// </summary>
        [JsonIgnore]
        public DateTime SentDateLocal
        {
            get { return Metadata.UtcToLocalTime(SentDateUtc); }
        }

        /// <summary>
        /// Gets the number of non embedded attachments attached to the item.
        /// </summary>
        public long NonEmbeddedAttachments
        {
            get { return (long)Source["NonEmbeddedAttachments"]; }
        }

        /// <summary>
        /// Gets the name of the item sender.
        /// </summary>
        [JsonConverter(typeof(TextObfuscationConverter))]
        public string From
        {
            get { return (string)Source["From"]; }
        }

        /// <summary>
        /// Gets the email address of the item sender.
        /// </summary>
        [JsonConverter(typeof(EmailObfuscationConverter))]
        public string SenderEmailAddress
        {
            get { return (string)Source["SenderEmailAddress"]; }
        }

        /// <summary>
        /// Gets the recipient list.
        /// </summary>
        [JsonConverter(typeof(TextObfuscationConverter))]
        public string To
        {
            get { return (string)Source["To"]; }
        }

        /// <summary>
        /// Gets the recipient email addresses.
        /// </summary>
        [JsonConverter(typeof(EmailObfuscationConverter))]
        public string ToEmailAddresses
        {
            get { return (string)Source["ToEmailAddresses"]; }
        }

        /// <summary>
        /// Gets the recipients who get a carbon copy.
        /// </summary>
        [JsonConverter(typeof(TextObfuscationConverter))]
        public string Cc
        {
            get { return (string)Source["Cc"]; }
        }

        /// <summary>
        /// Gets the email addresses who get a carbon copy.
        /// </summary>
        [JsonConverter(typeof(EmailObfuscationConverter))]
        public string CcEmailAddresses
        {
            get { return (string)Source["CcEmailAddresses"]; }
        }

        /// <summary>
        /// Gets the item Subject, e-mail subject or property title.
        /// </summary>
        [JsonConverter(typeof(TextObfuscationConverter))]
        public string Subject
        {
            get { return (string)Source["Subject"]; }
        }

        /// <summary>
        /// The normalised subject, used for e-mail conversation detection.
        /// </summary>
        [JsonConverter(typeof(TextObfuscationConverter))]
        public string Normalised_Subject
        {
            get { return (string)Source["Normalised_Subject"]; }
        }

        /// <summary>
        /// The e-mail Comment or a note attached to an item by the user, not actually filed.
        /// </summary>
        public string Comment
        {
            get { return (string)Source["Comment"]; }
        }

        /// <summary>
        /// The item categories.
        /// </summary>
        public string Categories
        {
            get { return (string)Source["Categories"]; }
        }

        /// <summary>
        /// The item filing location - where in the remote source the item is filed.
        /// </summary>
        public string FolderName
        {
            get
            {
                try
                {
                    // The folder path is prefixed with "protocol:" to form a JSON location path.
                    // When no location resolves or parsing throws, the raw folder name is returned
                    // instead.
                    JsonLocation location = JsonLocation.GetLocationFromPath(source.Protocol + ":" + Source.FolderName);
                    if (location != null)
                    {
                        return location.GetFullPath();
                    }
                }
                catch (Exception)
                {
                }
                return Source.FolderName;
            }
        }

        /// <summary>
        /// The name of the filed item - without the path.
        /// </summary>
        public string ItemName
        {
            get { return Source.ItemName; }
        }

        /// <summary>
        /// The original location of the item.
        /// </summary>
        public ValvaRo.Search.Location DocumentLocation
        {
            get { return Source.DocumentLocation; }
        }

        /// <summary>
        /// Gets the item filing location description. This is typically the user-friendly name of the protocol that holds the indexed file.
        /// </summary>
        public string FilingLocationDescription
        {
            get { return FilingLocation.Description; }
        }

        /// <summary>
        /// Gets the item filing location collection label.
        /// </summary>
        public string FilingLocationCollection
        {
            get { return FilingLocation.Collection; }
        }

        /// <summary>
        /// The source protocol that provides the original location and may be used to refresh the index.
        /// </summary>
        public string Protocol
        {
            get { return DocumentLocation.Protocol; }
        }

        /// <summary>
        /// Gets the collection protocol.
        /// </summary>
        public string CollectionProtocol
        {
            get { return FilingLocation.CollectionProtocol; }
        }

        /// <summary>
        /// A flag to determine if the item is cached.
        /// </summary>
        public bool Cached
        {
            get { return filerCache.HasCachedPath(DocumentLocation); }
        }

        /// <summary>
        /// Gets the description of the cached flag.
        /// </summary>
        [JsonIgnore]
        public string CachedDescription
        {
            get { return Cached ? "available" : "unavailable"; }
        }

        /// <summary>
        /// Gets the size of the source item in Bytes.
        /// </summary>
        public long Size
        {
            get { return Source.Size; }
        }

        /// <summary>
        /// Gets the schedulue appointement start time (might be invalid)
        /// </summary>
        public DateTime AppointmentStartTimeUtc
        {
            get { return (DateTime)Source["AppointmentStartTime"]; }
        }

        /// <summary>
        /// Gets the schedulue appointement end time (might be invalid)
        /// </summary>
        public DateTime AppointmentEndTimeUtc
        {
            get { return (DateTime)Source["AppointmentEndTime"]; }
        }

        /// <summary>
        /// Gets the schedule appointment start time from UTC to local timezone (might be null)
        /// </summary>
        [JsonIgnore]
        public DateTime? AppointmentStartTimeLocal
        {
            get
            {
                // DateTime.MinValue means the item has no appointment. It is reported as null
                // rather than converted, because converting it could fall outside the DateTime
                // range.
                if (AppointmentStartTimeUtc.Equals(DateTime.MinValue))
                {
                    return null;
                }

                return Metadata.UtcToLocalTime(AppointmentStartTimeUtc);
            }
        }

        /// <summary>
        /// Gets the schedule appointment end time from UCT to local timezone (might be null).
        /// </summary>
        [JsonIgnore]
        public DateTime? AppointmentEndTimeLocal
        {
            get
            {
                if (AppointmentEndTimeUtc.Equals(DateTime.MinValue))
                {
                    return null;
                }

                return Metadata.UtcToLocalTime(AppointmentEndTimeUtc);
            }
        }

        /// <summary>
        /// Gets the schedule appointment location
        /// </summary>
        public string AppointmentLocation
        {
            get { return (string)Source["AppointmentLocation"]; }
        }

        /// <summary>
        /// Gets the appointment, message, report type of a MAPI item
        /// </summary>
        public string MessageType
        {
            get
            {
                string result = string.Empty;

                // Unknown classes, including null, are shown as "Message". Only exact,
                // case-sensitive class strings match.
                switch (MessageClass)
                {
                    case "IPM.Appointment":
                        result = "Appointment";
                        break;
                    case "IPM.Appointment.MP":
                        result = "Appointment";
                        break;
                    case "IPM.Schedule.Meeting.Resp.Pos":
                        result = "Meeting Accepted";
                        break;
                    case "IPM.Schedule.Meeting.Canceled":
                        result = "Meeting Canceled";
                        break;
                    case "IPM.Schedule.Meeting.Resp.Neg":
                        result = "Meeting Declined";
                        break;
                    case "IPM.Schedule.Meeting.Request":
                        result = "Meeting Request";
                        break;
                    case "IPM.Schedule.Meeting.Resp.Tent":
                        result = "Meeting Tentative";
                        break;
                    case "REPORT.IPM.Note.DR":
                    case "REPORT.IPM.Note.IPNRN":
                    case "REPORT.IPM.Note.IPNNRN":
                    case "REPORT.IPM.Note.NDR":
                    case "REPORT.IPM.Note.Relayed.DR":
                        result = "Report";
                        break;
                    case "IPM.Note":
                        result = "Message";
                        break;
                    default:
                        result = "Message";
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a flag declaring if the item has been encrypted or not.
        /// </summary>
        public int Encrypted
        {
            get { return (int)Source["Encrypted"]; }
        }

        /// <summary>
        /// Gets the filed by type - can be: Send+File, File, Archive
        /// </summary>
        public string FiledBy
        {
            get { return (string)Source["FiledBy"]; }
        }

        /// <summary>
        ///  Gets the image representation on appointment, message, report type of a MAPI item.
        /// </summary>
        [JsonIgnore]
        public Image MessageClassImage
        {
            get
            {
                Image result;

                switch (MessageClass)
                {
                    case "IPM.Appointment":
                        result = Properties.Resources.Calendar;
                        break;
                    case "IPM.Appointment.MP":
                        result = Properties.Resources.Calendar;
                        break;
                    case "IPM.Schedule.Meeting.Resp.Pos":
                        result = Properties.Resources.MeetingAccepted16;
                        break;
                    case "IPM.Schedule.Meeting.Canceled":
                        result = Properties.Resources.MeetingCancelled16;
                        break;
                    case "IPM.Schedule.Meeting.Resp.Neg":
                        result = Properties.Resources.MeetingDeclined16;
                        break;
                    case "IPM.Schedule.Meeting.Request":
                        result = Properties.Resources.MeetingRequest16;
                        break;
                    case "IPM.Schedule.Meeting.Resp.Tent":
                        result = Properties.Resources.MeetingTentative16;
                        break;
                    case "IPM.Note":
                        result = Properties.Resources.File_Email_16_n_p;
                        break;
                    case "REPORT.IPM.Note.DR":
                    case "REPORT.IPM.Note.IPNRN":
                    case "REPORT.IPM.Note.IPNNRN":
                    case "REPORT.IPM.Note.NDR":
                    case "REPORT.IPM.Note.Relayed.DR":
                        result = Properties.Resources.Read_Receipt_16_n_p;
                        break;
                    default:
                        result = Properties.Resources.File_Email_16_n_p;
                        break;
                }

                // This sets Tag on the image object returned by the resource property. If that
                // property hands back a shared instance, every caller sees the last tag written.
                result.Tag = MessageType;

                return result;
            }
        }

        /// <summary>
        /// Gets the conversation ID for Outlook,
        /// </summary>
        public string ConversationID
        {
            get { return (string)Source["ConversationID"]; }
        }

        #endregion Export Properties

        #region Helpers

        private int Rank
        {
            // Truncates the score scaled to 0 to 5. For example, 0.59 gives 2.95, which gives rank
            // 2. RankDescription and RankImage only accept results from 0 to 5.
            get { return (int)(Score * 5); }
        }

        [JsonIgnore]
        private Location FilingLocation
        {
            // This is evaluated on every access, so each description, collection or protocol read
            // repeats the lookup.
            get { return locationManager.GetFilingLocation(Source); }
        }

        private string MessageClass
        {
            get { return (string)Source["MessageClass"]; }
        }

        #endregion Helpers
    }
}
