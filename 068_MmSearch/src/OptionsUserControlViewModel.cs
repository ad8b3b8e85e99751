/*
 * Holds the state behind the options panel: the current Options object, whether the panel and each
 * of its five sections are expanded, and fixed choice lists for attachments, sizes and message
 * classes. Every setter stores the value and raises PropertyChanged with the property's name,
 * without comparing it to the old value. Setting OptionsExpanded also asks the current Options to
 * refresh the search, and a double-click on a Border raises Collapsed for listeners to close the
 * panel.
 */
namespace MmSearch
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Pellenex.Wpf;

    public class OptionsUserControlViewModel : INotifyPropertyChanged
    {
        private bool generalExpanded;
        private bool optionsExpanded;
        private bool emailExpanded;
        private bool attachmentExpanded;
        private bool othersExpanded;
        private bool typeExpanded;
        /// <summary>
        /// Replaced only through the Options setter; handlers attached to an earlier instance stay
        /// on that instance.
        /// </summary>
        private Options options = new Options();

        /// <summary>
        /// Each choice list starts with an empty entry ahead of the named choices.
        /// </summary>
        private string[] attachmentOptions = new string[] { string.Empty , "Yes", "No"};
        private string[] sizeOptions = new string[] { string.Empty, "0 - 49 KB", "50 - 99 KB", "100 - 249 KB", "250 - 500 KB", "Greater than 500 KB" };
        /// <summary>
        /// Pairs each MessageType with a message-class string; three of the seven entries carry an
        /// empty string.
        /// </summary>
        private List<MessageClass> messageClassOptions = new List<MessageClass>()
        {
            new MessageClass(MessageType.AllTypes, string.Empty),
            new MessageClass(MessageType.Message, "IPM.Note"),
            new MessageClass(MessageType.CalendarItemsAll, string.Empty),
            new MessageClass(MessageType.Appointment, "IPM.Appointment"),
            new MessageClass(MessageType.MeetingRequest, "IPM.Schedule.Meeting.Request"),
            new MessageClass(MessageType.MeetingResponse, "IPM.Schedule.Meeting.Resp"),
            new MessageClass(MessageType.Report, string.Empty)
        };

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Collapsed;

        public Options Options
        {
            get
            {
                return this.options;
            }

            set
            {
                this.options = value;
                this.RaisePropertyChanged("Options");
            }
        }

        public bool OptionsExpanded
        {
            get
            {
                return this.optionsExpanded;
            }
            
            set
            {
                this.optionsExpanded = value;
                // The refresh is requested with false before PropertyChanged fires. This happens
                // on every assignment, including one that repeats the current value.
                this.options.RaiseRefreshSearchEvent(false);
                this.RaisePropertyChanged("OptionsExpanded");
            }
        }

        public ReadOnlyCollection<string> AttachmentOptions
        {
            // Each read copies the backing array into a new list, so callers cannot change the
            // stored choices through the returned collection.
            get { return new List<string>(this.attachmentOptions).AsReadOnly(); }
        }

        public ReadOnlyCollection<MessageClass> MessageClassOptions
        {
            get { return new List<MessageClass>(this.messageClassOptions).AsReadOnly(); }
        }

        public ReadOnlyCollection<string> SizeOptions
        {
            get { return new List<string>(this.sizeOptions).AsReadOnly(); }
        }

        public bool GeneralExpanded
        {
            get
            {
                return this.generalExpanded;
            }

            set
            {
                this.generalExpanded = value;
                this.RaisePropertyChanged("GeneralExpanded");
            }
        }

        public bool EmailExpanded
        {
            get
            {
                return this.emailExpanded;
            }

            set
            {
                this.emailExpanded = value;
                this.RaisePropertyChanged("EmailExpanded");
            }
        }

        public bool AttachmentExpanded
        {
            get
            {
                return this.attachmentExpanded;
            }

            set
            {
                this.attachmentExpanded = value;
                this.RaisePropertyChanged("AttachmentExpanded");
            }
        }

        public bool OthersExpanded
        {
            get
            {
                return this.othersExpanded;
            }

            set
            {
                this.othersExpanded = value;
                this.RaisePropertyChanged("OthersExpanded");
            }
        }

        public bool TypeExpanded
        {
            get
            {
                return this.typeExpanded;
            }

            set
            {
                this.typeExpanded = value;
                this.RaisePropertyChanged("TypeExpanded");
            }
        }

        public ICommand DoubleClickCommand
        {
            get
            {
                // A new command object is built on every read of this property.
                return new RelayCommand<MouseButtonEventArgs>((parameter) =>
                {
                    if (parameter != null)
                    {
                        // Only a double-click whose original source is a Border raises Collapsed.
                        // Every non-null event is marked handled, so clicks on other elements go
                        // no further either.
                        if (parameter.OriginalSource is Border)
                        {
                            this.RaiseCollapsedEvent();
                        }

                        parameter.Handled = true;
                    }
                });
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call does nothing when there are no subscribers.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void RaiseCollapsedEvent()
        {
            this.Collapsed?.Invoke(this, EventArgs.Empty);
        }
    }
}
