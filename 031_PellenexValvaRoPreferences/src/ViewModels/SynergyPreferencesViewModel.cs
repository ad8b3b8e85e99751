/*
 * Creates a SynergyPreferencesModel and a Help object for the SynergyPreferences help page when
 * built, and exposes both as settable properties. No change notification is raised, so views bind
 * to the objects present at construction.
 */
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;
using Pellenex.ValvaRo.Preferences.Enums;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class SynergyPreferencesViewModel
    {
        #region Private Variables
        private SynergyPreferencesModel synergyPreferencesModel;
        private Help help;
        #endregion

        #region Constructor
        public SynergyPreferencesViewModel()
        {
            synergyPreferencesModel = new SynergyPreferencesModel();
            // Assigned through the property setter, which only stores the value.
            Help = new Pellenex.ValvaRo.Preferences.Model.Help(HelpPage.SynergyPreferences);
        }
        #endregion

        #region Public Properties

        public SynergyPreferencesModel SynergyPreferencesModel
        {
            get
            {
                return synergyPreferencesModel;
            }
            set
            {
                synergyPreferencesModel = value;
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
