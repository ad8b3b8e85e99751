/*
 * Holds the model and the help entry for its preferences page, created together in the
 * constructor, with Help tied to HelpPage.Office365Preferences. Both are settable, so either
 * instance can be swapped later.
 */
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class Office365PreferencesViewModel
    {
        private Office365PreferencesModel office365PreferencesModel;
        private Help help;

        public Office365PreferencesViewModel()
        {
            office365PreferencesModel = new Office365PreferencesModel();
            Help = new Help(HelpPage.Office365Preferences);
        }

        public Office365PreferencesModel Office365PreferencesModel
        {
            get { return office365PreferencesModel; }
            set { office365PreferencesModel = value; }
        }

        public Help Help
        {
            get { return help; }
            set { help = value; }
        }
    }
}
