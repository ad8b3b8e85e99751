/*
 * Defines the data carried when mail items are filed. QuickFilingItemData ties an item's ids and
 * location to a FilingItemData, which holds the mail fields as strings. FilingItem is a bindable
 * record of one filing job: its status, location, times and result. FilingItem works out
 * availability from a protocol through LocationStatusManager. It decides from its Status text
 * whether the job can be cancelled or opened.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ValvaRo.LocationsStatus.Utilities;

namespace Pellenex.ValvaRo.CacheFiler
{
    public class QuickFilingItemData
    {
        public int ItemId { get; set; }
        public string ItemGuid { get; set; }
        public string ItemKey { get; set; }
        public string LocationGuid { get; set; }
        public FilingItemData Data { get; set; }
    }

    public class FilingItemData
    {
        public string Subject { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string Body { get; set; }
        public string TransportHeaders { get; set; }
        public string SentTime { get; set; }
        public string MessageClass { get; set; }
    }

    public class FilingItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Progress { get; set; }
        public string ProgressColumn { get; set; }

        /// <summary>
        /// When CollectionProtocol is set, only that protocol is checked; otherwise
        /// LocationProtocol is checked. If LocationStatusManager cannot identify status from that
        /// protocol, the getter returns its unidentifiable status instead of the stored value. So
        /// the value read back can differ from the value set. Setting always raises
        /// PropertyChanged.
        /// </summary>
        public LocationStatus IsAvailable 
        { 
            get 
            {
                if (this.CollectionProtocol != null)
                {
                    if (!LocationStatusManager.CanIdentifyStatusFromProtocol(CollectionProtocol))
                        return LocationStatusManager.GetUnidentifiableStatusFromProtocol(CollectionProtocol);
                }
                else
                {
                    if (!LocationStatusManager.CanIdentifyStatusFromProtocol(LocationProtocol))
                        return LocationStatusManager.GetUnidentifiableStatusFromProtocol(LocationProtocol);
                }
                                
                return isAvailable;
            } 
            set 
            { 
                isAvailable = value;
                OnPropertyChanged("IsAvailable");
            } 
        }

        public DateTime InsertionTime { get; set; }

        public DateTime UpdateTime { get; set; }

        public string ItemGuid { get; set; }

        public string Key { get; set; }

        public string Filename { get; set; }

        public string ItemId { get; set; }

        public string LocationDescription { get; set; }

        public string LocationGuid { get; set; }

        public string LocationPath { get; set; }

        public string LocationProtocol { get; set; }

        public string LastError { get; set; }
        
        public string Information { get; set; }
        
        public string FilingMethod { get; set; }

        public string CollectionProtocol { get; set; }

        public Visibility DetailsVisibility
        {
            // Turns the stored number back into a Visibility. The setter stores the number and
            // raises PropertyChanged.
            get { return (Visibility)detailsVisibility; }
            set
            {
                detailsVisibility = (int)value;
                OnPropertyChanged("DetailsVisibility");
            }
        }

        public FilingItemData Data { get; set; }

        /// <summary>
        /// True unless Status is exactly "Completed", "Cancel" or "Cancelled", compared
        /// case-sensitively. A null Status counts as cancellable.
        /// </summary>
        public bool CanBeCancelled
        {
            get
            {
                return Status != "Completed" && Status != "Cancel" && Status != "Cancelled";
            }
        }
        /// <summary>
        /// Needs both conditions: for example, Status "Completed" with an empty Filename gives
        /// false.
        /// </summary>
        public bool CanBeOpened
        {
            get
            {
                return Status == "Completed" && !String.IsNullOrEmpty(Filename);
            }
        }

        public string Status { get; set; }

        // Kept as the number of the Visibility value, so that a FilingItem can be made where WPF is
        // absent (the filer and Oom); only the status windows read it as a Visibility.
        private int detailsVisibility = (int)Visibility.Collapsed;
        /// <summary>
        /// Read back only when the protocol's status can be identified; starts as Unidentifiable.
        /// </summary>
        private LocationStatus isAvailable = LocationStatus.Unidentifiable; 

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
