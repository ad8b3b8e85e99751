/*
 * Holds the model and the help entry for the local and network folders page, both created in the
 * constructor.
 */
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class LocalNetworkFoldersPageViewModel
    {
        /// <summary>
        /// This field holds the LocalNetworkFoldersPageModel, which the property of that name reads
        /// and writes.
        /// </summary>
        private LocalNetworkFoldersPageModel localNetworkFoldersPageViewModel;
        private Help help;

        public LocalNetworkFoldersPageViewModel()
        {
            localNetworkFoldersPageViewModel = new LocalNetworkFoldersPageModel();
            Help = new Help(HelpPage.LocalNetworkFoldersPreferences);
        }

        public LocalNetworkFoldersPageModel LocalNetworkFoldersPageModel
        {
            get { return localNetworkFoldersPageViewModel; }
            set { localNetworkFoldersPageViewModel = value; }
        }

        public Help Help
        {
            get { return help; }
            set { help = value; }
        }
    }
}
