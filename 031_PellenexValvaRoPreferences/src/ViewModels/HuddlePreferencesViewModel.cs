/*
 * Holds the huddle preferences model and a Help object for the HuddlePreferences help page, both
 * created in the constructor and exposed through get-and-set properties with no extra logic.
 */
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class HuddlePreferencesViewModel
    {
        #region Private Members

        private HuddlePreferencesModel huddlePreferencesModel;

        private Help help;

        #endregion

        #region Constructor

        public HuddlePreferencesViewModel()
        {
            huddlePreferencesModel = new HuddlePreferencesModel();
            Help = new Help(Enums.HelpPage.HuddlePreferences);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Replacing the model here does nothing beyond swapping the stored reference; no event
        /// tells other code of the change.
        /// </summary>
        public HuddlePreferencesModel HuddlePreferencesModel
        {
            get
            {
                return huddlePreferencesModel;
            }
            set
            {
                huddlePreferencesModel = value;
            }
        }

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
