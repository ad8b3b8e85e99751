/*
 * Bundles an UpdatesPreferencesModel with a Help object for the UpdatesPreferences help page. Both
 * are created in the constructor and exposed as plain getters and setters without change
 * notification.
 */
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;
using Pellenex.ValvaRo.Preferences.Enums;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class UpdatesPreferencesViewModel
    {
        #region Private Variables
        private UpdatesPreferencesModel updatesPreferencesModel;
        private Help help;
        #endregion

        #region Constructor
        public UpdatesPreferencesViewModel()
        {
            updatesPreferencesModel = new UpdatesPreferencesModel();
            // Replacing Help or the model after a view has bound is not reported to that view.
            Help = new Pellenex.ValvaRo.Preferences.Model.Help(HelpPage.UpdatesPreferences);
        }
        #endregion

        #region Public Properties

        public UpdatesPreferencesModel UpdatesPreferencesModel
        {
            get
            {
                return updatesPreferencesModel;
            }
            set
            {
                updatesPreferencesModel = value;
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
