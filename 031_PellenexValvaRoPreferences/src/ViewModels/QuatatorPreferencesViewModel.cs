/*
 * Gives the view one QuatatorPreferencesModel and one Help object for the QuatatorPreferences help
 * page, both made at construction and reachable through pass-through properties.
 */
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class QuatatorPreferencesViewModel
    {
        #region Private Members
        private QuatatorPreferencesModel quatatorPreferencesModel;

        private Help help;

        #endregion

        #region Constructor
        public QuatatorPreferencesViewModel()
        {
            quatatorPreferencesModel = new QuatatorPreferencesModel();
            Help = new Help(Enums.HelpPage.QuatatorPreferences);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Setting this property only replaces the stored model; no validation or change event
        /// runs.
        /// </summary>
        public QuatatorPreferencesModel QuatatorPreferencesModel
        {
            get
            {
                return quatatorPreferencesModel;
            }
            set
            {
                quatatorPreferencesModel = value;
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
