/*
 * Supplies the licence preferences view with a fresh LicencePreferencesModel and a Help object for
 * the LicencePreferences help page, each kept in a private field behind a plain property.
 */
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class LicencePreferencesViewModel
    {
        #region Private Members
        private LicencePreferencesModel licencePreferencesModel;
        private Help help;

        #endregion

        #region Constructor

        public LicencePreferencesViewModel()
        {
            licencePreferencesModel = new LicencePreferencesModel();
            Help = new Help(Enums.HelpPage.LicencePreferences);
        }

        #endregion


        #region Public Methods

        public LicencePreferencesModel LicencePreferencesModel
        {
            get
            {
                return licencePreferencesModel;
            }
            set
            {
                licencePreferencesModel = value;
            }
        }

        /// <summary>
        /// The setter accepts any value, null included, and stores it without checks or change
        /// notification.
        /// </summary>
        public Help Help
        {
            get
            {
                return help;
            }
            set
            {
                help = value;
            }
        }

        #endregion
    }
}
