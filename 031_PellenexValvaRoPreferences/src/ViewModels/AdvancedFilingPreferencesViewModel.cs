/*
 * Pairs a newly created AdvancedFilingPreferencesModel with a Help object built for the
 * AdvancedFilingPreferences help page, and exposes both as plain read-write properties for the
 * view to use.
 */
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class AdvancedFilingPreferencesViewModel
    {
        #region Private Members

        private AdvancedFilingPreferencesModel advancedFilingPreferencesModel;

        private Help help;

        #endregion

        #region Constructor

        public AdvancedFilingPreferencesViewModel()
        {
            advancedFilingPreferencesModel = new AdvancedFilingPreferencesModel();
            Help = new Help(Enums.HelpPage.AdvancedFilingPreferences);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The setter only stores the new reference and raises no change notification, so anything
        /// holding the old model keeps it.
        /// </summary>
        public AdvancedFilingPreferencesModel AdvancedFilingPreferencesModel
        {
            get { return advancedFilingPreferencesModel; }
            set { advancedFilingPreferencesModel = value; }
        }

        public Help Help
        {
            get { return help; }
            set { help = value; }
        }

        #endregion
    }
}
