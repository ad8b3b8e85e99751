/*
 * Pairs a NewOutlookPreferencesModel with a Help object for the NewOutlookPreferences help page,
 * and creates both in the constructor. They are exposed as plain settable properties. The class
 * raises no change notification, so views must bind after construction.
 */
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;
using Pellenex.ValvaRo.Preferences.Enums;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class NewOutlookPreferencesViewModel
    {
        #region Private Variables
        private NewOutlookPreferencesModel newOutlookPreferencesModel;
        private Help help;
        #endregion

        #region Constructor
        public NewOutlookPreferencesViewModel()
        {
            newOutlookPreferencesModel = new NewOutlookPreferencesModel();
            // Assigned through the property setter. Replacing either property later is not
            // reported to any bound view.
            Help = new Model.Help(HelpPage.NewOutlookPreferences);
        }
        #endregion

        #region Public Properties

        public NewOutlookPreferencesModel NewOutlookPreferencesModel
        {
            get
            {
                return newOutlookPreferencesModel;
            }
            set
            {
                newOutlookPreferencesModel = value;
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
