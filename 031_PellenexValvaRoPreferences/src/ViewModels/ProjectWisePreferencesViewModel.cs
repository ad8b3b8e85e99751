/*
 * Bundles a ProjectWisePreferencesModel with a Help object tied to the ProjectWisePreferences help
 * page. Both are created in the constructor and exposed through plain getters and setters with no
 * change notification.
 */
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;
using Pellenex.ValvaRo.Preferences.Enums;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class ProjectWisePreferencesViewModel
    {
        #region Private Variables
        private ProjectWisePreferencesModel projectWisePreferencesModel;
        private Help help;
        #endregion

        #region Constructor
        public ProjectWisePreferencesViewModel()
        {
            // The model is assigned to the field directly, and Help goes through its setter.
            // Neither path notifies bound views, so replacing either one after binding goes
            // unseen.
            projectWisePreferencesModel = new ProjectWisePreferencesModel();
            Help = new Pellenex.ValvaRo.Preferences.Model.Help(HelpPage.ProjectWisePreferences);
        }
        #endregion

        #region Public Properties

        public ProjectWisePreferencesModel ProjectWisePreferencesModel
        {
            get
            {
                return projectWisePreferencesModel;
            }
            set
            {
                projectWisePreferencesModel = value;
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
