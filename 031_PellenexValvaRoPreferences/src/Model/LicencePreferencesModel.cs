using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for the Licencing page. It only shows the licence state the installation
    /// has recorded; it changes none.
    /// </summary>
    public class LicencePreferencesModel : NotifyChange
    {
        private string licenceType;
        private bool isSubscriptionLicence;

        public LicencePreferencesModel()
        {
            this.LoadSettings();
        }

        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading LicencePreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Debug);
            this.LicenceType = RegistrySettings.LicenseType;
            this.IsSubscriptionLicence = global::Common.Registry.UserSettings.EnableValvaRoSubscription;
        }

        /// <summary>
        /// The licence type recorded under Info\LicType (for example "network"); empty when none is recorded.
        /// </summary>
        public string LicenceType
        {
            get { return this.licenceType; }
            private set
            {
                if (this.licenceType != value)
                {
                    this.licenceType = value;
                    this.OnPropertyChanged("LicenceType");
                }
            }
        }

        public bool IsSubscriptionLicence
        {
            get { return this.isSubscriptionLicence; }
            private set
            {
                if (this.isSubscriptionLicence != value)
                {
                    this.isSubscriptionLicence = value;
                    this.OnPropertyChanged("IsSubscriptionLicence");
                }
            }
        }
    }
}
