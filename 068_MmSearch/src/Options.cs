/*
 * Holds the advanced search criteria and announces each change as a fresh query. Criterion setters
 * other than AllItems update their field, raise PropertyChanged and then call
 * RaiseRefreshSearchEvent, which snapshots every criterion into a new QueryEventArgs and raises
 * Changed. Text criteria pass ResetTimer true, while the attachment flag and size choice pass
 * false. Some setters cascade into others, so one assignment can raise several Changed events. The
 * constructor builds a table of size ranges and reads the current user's name, which
 * PopulateBetweenField uses to narrow results to that user's items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;

namespace MmSearch
{
    public class Options : INotifyPropertyChanged
    {
        /// <summary>
        /// Multiplier for the size ranges; for example, 50 * KB is 51200 bytes.
        /// </summary>
        private const long KB = 1024;
        private string subject;
        private string body;
        private string from;
        private string to;
        private string cc;
        private string betweenFirst;
        private string betweenSecond;
        /// <summary>
        /// Three states: null means no attachment filter, true means only items with attachments,
        /// false means only items without.
        /// </summary>
        private bool? containsAttachments;
        private string name;
        private string filename;
        /// <summary>
        /// Index into minMaxSize; 0 selects the unrestricted range.
        /// </summary>
        private int sizeSelectedIndex;
        private string comments;
        private bool allItems;
        private MessageType messageType;
        private string appointmentLocation;
        /// <summary>
        /// Read once at construction; it is empty when the registry value is missing.
        /// </summary>
        private string currentUserName;
        /// <summary>
        /// Pairs of inclusive minimum and maximum sizes in bytes, indexed by SizeSelectedIndex.
        /// </summary>
        private List<KeyValuePair<long, long>> minMaxSize = new List<KeyValuePair<long, long>>();

        /// <summary>
        /// Strings start empty, so a fresh instance yields a query with every text criterion blank.
        /// </summary>
        public Options()
        {
            this.subject = string.Empty;
            this.body = string.Empty;
            this.from = string.Empty;
            this.to = string.Empty;
            this.cc = string.Empty;
            this.betweenFirst = string.Empty;
            this.betweenSecond = string.Empty;
            this.name = string.Empty;
            this.filename = string.Empty;
            this.comments = string.Empty;
            this.appointmentLocation = string.Empty;
            this.Initialise();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<QueryEventArgs> Changed;

        /// <summary>
        /// The text setters share one pattern: an equal value is ignored, otherwise PropertyChanged
        /// and then Changed with ResetTimer true are raised.
        /// </summary>
        public string Subject
        {
            get
            {
                return this.subject;
            }

            set
            {
                if (this.subject != value)
                {
                    this.subject = value;
                    this.OnPropertyChanged("Subject");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        public string Body
        {
            get
            {
                return this.body;
            }

            set
            {
                if (this.body != value)
                {
                    this.body = value;
                    this.OnPropertyChanged("Body");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        public string From
        {
            get
            {
                return this.from;
            }

            set
            {
                if (this.from != value)
                {
                    this.from = value;
                    this.OnPropertyChanged("From");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        public string To
        {
            get
            {
                return this.to;
            }

            set
            {
                if (this.to != value)
                {
                    this.to = value;
                    this.OnPropertyChanged("To");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        public string Cc
        {
            get
            {
                return this.cc;
            }

            set
            {
                if (this.cc != value)
                {
                    this.cc = value;
                    this.OnPropertyChanged("Cc");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        public string BetweenFirst
        {
            get
            {
                return this.betweenFirst;
            }

            set
            {
                if (this.betweenFirst != value)
                {
                    this.betweenFirst = value;
                    this.OnPropertyChanged("BetweenFirst");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        public string BetweenSecond
        {
            get
            {
                return this.betweenSecond;
            }

            set
            {
                if (this.betweenSecond != value)
                {
                    this.betweenSecond = value;
                    this.OnPropertyChanged("BetweenSecond");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        public bool? ContainsAttachments
        {
            get
            {
                return this.containsAttachments;
            }

            set
            {
                if (this.containsAttachments != value)
                {
                    this.containsAttachments = value;

                    // Clearing the filter to null also clears the attachment name, which raises
                    // its own Changed before this setter's.
                    if (!this.containsAttachments.HasValue)
                    {
                        this.Name = string.Empty;
                    }

                    this.OnPropertyChanged("ContainsAttachments");
                    this.RaiseRefreshSearchEvent(false);
                }
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        public string FileName
        {
            get
            {
                return this.filename;
            }

            set
            {
                if (this.filename != value)
                {
                    this.filename = value;
                    this.OnPropertyChanged("FileName");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        /// <summary>
        /// RaiseRefreshSearchEvent reads minMaxSize with this index: -1 leaves the size bounds
        /// unset, 0 to 5 select a range, and any other value makes the list indexer throw.
        /// </summary>
        public int SizeSelectedIndex
        {
            get
            {
                return this.sizeSelectedIndex;
            }

            set
            {
                if (this.sizeSelectedIndex != value)
                {
                    this.sizeSelectedIndex = value;
                    this.OnPropertyChanged("SizeSelectedIndex");
                    this.RaiseRefreshSearchEvent(false);
                }
            }
        }

        public string Comments
        {
            get
            {
                return this.comments;
            }

            set
            {
                if (this.comments != value)
                {
                    this.comments = value;
                    this.OnPropertyChanged("Comments");
                    this.RaiseRefreshSearchEvent(true);
                }
            }
        }

        /// <summary>
        /// Raises only PropertyChanged, not Changed, so switching between all and own items does
        /// not start a search by itself; the Between fields set by PopulateBetweenField do.
        /// </summary>
        public bool AllItems
        {
            get
            {
                return this.allItems;
            }

            set
            {
                if (this.allItems != value)
                {
                    this.allItems = value;
                    this.OnPropertyChanged("AllItems");
                }
            }
        }

        /// <summary>
        /// Derived from AllItems with no setter; OnPropertyChanged raises its change notice
        /// whenever AllItems changes.
        /// </summary>
        public bool MyItems
        {
            get
            {
                return !this.AllItems;
            }
        }
        
        public MessageType MessageType
        {
            get
            {
                return this.messageType;
            }

            // There is no equality check, so every assignment raises both events, even when the
            // value is the same.
            set
            {
                this.messageType = value;

                // Message and Report clear the appointment location, which raises a Changed of its
                // own before this setter's.
                if (this.messageType == MessageType.Message || this.messageType == MessageType.Report)
                {
                    this.AppointmentLocation = string.Empty;
                }

                this.OnPropertyChanged("MessageType");   
                this.RaiseRefreshSearchEvent(true);
            }
        }

        public string AppointmentLocation
        {
            get
            {
                return this.appointmentLocation;
            }

            // There is no equality check here either, so even assigning the same text triggers a
            // new query.
            set
            {
                this.appointmentLocation = value;
                this.OnPropertyChanged("AppointmentLocation");
                this.RaiseRefreshSearchEvent(true);
            }
        }

        /// <summary>
        /// Each assignment that changes a value raises its own Changed, and MessageType and
        /// AppointmentLocation always do. Clearing therefore produces several events in a row, and
        /// the last one, from AppointmentLocation, carries the fully cleared state.
        /// </summary>
        public void ClearCriteria()
        {
            this.Subject = string.Empty;
            this.Body = string.Empty;
            this.From = string.Empty;
            this.To = string.Empty;
            this.Cc = string.Empty;
            this.Comments = string.Empty;
            this.Name = string.Empty;
            this.BetweenFirst = string.Empty;
            this.BetweenSecond = string.Empty;
            this.FileName = string.Empty;
            this.ContainsAttachments = null;
            this.SizeSelectedIndex = 0;
            this.MessageType = MessageType.AllTypes;
            this.AppointmentLocation = string.Empty;
        }

        /// <summary>
        /// AllItems is set first, so MyItems is already correct when the Between fields raise
        /// Changed. For example, true puts the stored user name in BetweenFirst; false leaves both
        /// fields empty.
        /// </summary>
        public void PopulateBetweenField(bool myItems)
        {
            this.AllItems = !myItems;
            if (myItems)
            {
                this.BetweenFirst = this.currentUserName;
                this.BetweenSecond = string.Empty;
            }
            else
            {
                this.BetweenFirst = string.Empty;
                this.BetweenSecond = string.Empty;
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers; otherwise it builds a new QueryEventArgs
        /// from the current values on every call.
        /// </summary>
        public void RaiseRefreshSearchEvent(bool resetTimer)
        {
            EventHandler<QueryEventArgs> changed = this.Changed;
            if (changed != null)
            {
                QueryEventArgs args = new QueryEventArgs();
                args.ResetTimer = resetTimer;
                args.Subject = this.Subject;
                args.Body = this.Body;
                args.BetweenFirst = this.BetweenFirst;
                args.BetweenSecond = this.BetweenSecond;
                args.From = this.From;
                args.To = this.To;
                args.Cc = this.Cc;
                args.Comments = this.Comments;
                args.MessageType = this.MessageType;
                args.AppointmentLocation = this.AppointmentLocation;

                // A non-empty attachment name with the filter null forces it to true. That
                // assignment re-enters the setter, which raises a Changed with ResetTimer false
                // and Yes before this call raises its own.
                if (this.ContainsAttachments != false)
                {
                    string data = this.Name;
                    if (data.Length > 0)
                    {
                        this.ContainsAttachments = true;
                        args.Attachments = data;
                    }
                }

                // For example, null gives Blank, and after the forcing above, null with Name
                // "report" gives Yes.
                if (this.ContainsAttachments == null)
                {
                    args.AttachmentsContains = AttachmentsType.Blank;
                }
                else if (this.ContainsAttachments == true)
                {
                    args.AttachmentsContains = AttachmentsType.Yes;
                }
                else if (this.ContainsAttachments == false)
                {
                    args.AttachmentsContains = AttachmentsType.No;
                }

                // For example, index 2 gives MinSize 51200 and MaxSize 102399.
                if (this.SizeSelectedIndex > -1)
                {
                    KeyValuePair<long, long> pair = this.minMaxSize[this.SizeSelectedIndex];
                    args.MinSize = pair.Key;
                    args.MaxSize = pair.Value;
                }

                args.Comments = this.Comments;
                args.FileName = this.FileName;

                changed(this, args);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

            // MyItems is derived from AllItems and has no setter, so its notice is raised here.
            if (propertyName == "AllItems")
            {
                this.OnPropertyChanged("MyItems");
            }
        }

        private void Initialise()
        {
            this.BuildCurrentUserAddress();
            this.BuildSizeList();
        }

        /// <summary>
        /// CreateSubKey opens the key, creating it if absent, so a missing value falls back to an
        /// empty string instead of failing.
        /// </summary>
        private void BuildCurrentUserAddress()
        {
            RegistryKey subKey =
                Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\Common\UserInfo");
            this.currentUserName = subKey.GetValue("UserName", string.Empty).ToString();
        }

        /// <summary>
        /// Order matters: list positions are the SizeSelectedIndex values. Index 1 covers 1 to
        /// 51199 bytes, and each later range starts where the previous one ended plus one.
        /// </summary>
        private void BuildSizeList()
        {
            this.minMaxSize.Add(new KeyValuePair<long, long>(0, long.MaxValue));
            this.minMaxSize.Add(new KeyValuePair<long, long>(1, (50 * KB) - 1));
            this.minMaxSize.Add(new KeyValuePair<long, long>(50 * KB, (100 * KB) - 1));
            this.minMaxSize.Add(new KeyValuePair<long, long>(100 * KB, (250 * KB) - 1));
            this.minMaxSize.Add(new KeyValuePair<long, long>(250 * KB, (500 * KB) - 1));
            // The last range is open-ended above 500 KB but capped at int.MaxValue, whereas index
            // 0 uses long.MaxValue.
            this.minMaxSize.Add(new KeyValuePair<long, long>(500 * KB, int.MaxValue));
        }
    }
}
