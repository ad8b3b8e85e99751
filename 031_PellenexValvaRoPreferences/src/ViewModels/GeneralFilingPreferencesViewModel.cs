/*
 * Groups the general filing page's model, its help entry and a nested
 * FilingOptionDefaultsViewModel, all created in the constructor. The model and the nested view
 * model have getters only, so they stay the same instances for this object's lifetime.
 */
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class GeneralFilingPreferencesViewModel
    {
        private FilingOptionDefaultsViewModel filingOptionDefaultsViewModel;
        private GeneralFilingPreferencesModel generalFilingPreferencesModel;
        private Help help;

        public GeneralFilingPreferencesViewModel()
        {
            generalFilingPreferencesModel = new GeneralFilingPreferencesModel();
            Help = new Help(HelpPage.GeneralFilingPreferences);
            filingOptionDefaultsViewModel = new FilingOptionDefaultsViewModel();
        }

        public GeneralFilingPreferencesModel GeneralFilingPreferencesModel
        {
            get { return generalFilingPreferencesModel; }
        }

        public FilingOptionDefaultsViewModel FilingOptionDefaultsViewModel
        {
            get { return filingOptionDefaultsViewModel; }
        }

        public Help Help
        {
            get { return help; }
            // Help alone can be replaced after construction.
            set { help = value; }
        }
    }
}
