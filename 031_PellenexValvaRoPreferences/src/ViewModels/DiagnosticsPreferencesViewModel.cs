/*
 * Bundles the diagnostics preferences model with the Help object for the DiagnosticsPreferences
 * help page; the constructor creates both, and the properties below simply hand them out or
 * replace them.
 */
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class DiagnosticsPreferencesViewModel
    {
        #region Private Members

        private DiagnosticsPreferencesModel diagnosticsPreferencesModel;
        private Help help;

        #endregion

        #region Constructor

        public DiagnosticsPreferencesViewModel()
        {
            diagnosticsPreferencesModel = new DiagnosticsPreferencesModel();
            // Assigned through the Help property, whose setter only stores the value, so this has
            // the same effect as writing the field directly.
            Help = new Help(Enums.HelpPage.DiagnosticsPreferences);
        }
        #endregion

        #region Public Methods

        public DiagnosticsPreferencesModel DiagnosticsPreferencesModel
        {
            get
            {
                return diagnosticsPreferencesModel;
            }
            set
            {
                diagnosticsPreferencesModel = value;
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
