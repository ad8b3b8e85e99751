/*
 * Creates a ViewPointPreferencesModel and a Help object for the ViewPointPreferences help page
 * when built, and exposes both as settable properties. The class raises no change notification.
 */
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;
using Pellenex.ValvaRo.Preferences.Enums;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class ViewPointPreferencesViewModel
    {
        #region Private Variables
        private ViewPointPreferencesModel viewPointPreferencesModel;
        private Help help;
        #endregion

        #region Constructor
        public ViewPointPreferencesViewModel()
        {
            viewPointPreferencesModel = new ViewPointPreferencesModel();
            // The page value passed here chooses the help content. The setter only stores the
            // object and notifies no bound view.
            Help = new Model.Help(HelpPage.ViewPointPreferences);
        }
        #endregion

        #region Public Properties

        public ViewPointPreferencesModel ViewPointPreferencesModel
        {
            get
            {
                return viewPointPreferencesModel;
            }
            set
            {
                viewPointPreferencesModel = value;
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
