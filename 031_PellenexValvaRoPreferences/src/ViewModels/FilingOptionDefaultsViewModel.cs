/*
 * Wraps a FilingOptionDefaultsModel created in the constructor. GeneralFilingPreferencesViewModel
 * owns one of these, and PreferencesViewModel.ResetSettings reloads its model through it.
 */
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class FilingOptionDefaultsViewModel
    {
        private FilingOptionDefaultsModel filingOptionDefaultsModel;

        public FilingOptionDefaultsViewModel()
        {
            filingOptionDefaultsModel = new FilingOptionDefaultsModel();
        }

        public FilingOptionDefaultsModel FilingOptionDefaultsModel
        {
            get { return filingOptionDefaultsModel; }
            set { filingOptionDefaultsModel = value; }
        }
    }
}
