/*
 * Wraps one mail item's filing information for a bound view. Setting either Visibility property
 * raises PropertyChanged, so the view can show or hide the details and the availability parts.
 * Both start collapsed.
 */
using System.ComponentModel;
using System.Windows;

namespace Pellenex.ValvaRo.CacheFiler
{
    public class FilingAssistantItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting Data raises no notification, so replacing it does not refresh bindings that read
        /// it.
        /// </summary>
        public MailItemFilingInformation Data { get; set; }

        public Visibility DetailsVisibility
        {
            get { return detailsVisibility;  }
            set
            {
                detailsVisibility = value;
                OnPropertyChanged("DetailsVisibility");
            }
        }


        public Visibility AvailableVisibility
        {
            get { return availableVisibility; }
            set
            {
                availableVisibility = value;
                OnPropertyChanged("AvailableVisibility");
            }
        }

        private Visibility detailsVisibility = Visibility.Collapsed;
        private Visibility availableVisibility = Visibility.Collapsed;
        
        /// <summary>
        /// Does nothing when no handler is attached. The name must match the property's name
        /// exactly for bindings to update.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
