/*
 * Holds the model and the help entry for the drop-folders preferences page. The constructor
 * creates a fresh DropFoldersModel and a Help tied to HelpPage.GeneralDropFolders, and both stay
 * replaceable through their setters.
 */
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Model;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    public class DropFoldersViewModel
    {
        private DropFoldersModel dropFoldersModel;
        private Help help;

        public DropFoldersViewModel()
        {
            dropFoldersModel = new DropFoldersModel();
            Help = new Help(HelpPage.GeneralDropFolders);
        }

        public DropFoldersModel DropFoldersModel
        {
            get { return dropFoldersModel; }
            set { dropFoldersModel = value; }
        }

        public Help Help
        {
            get { return help; }
            set { help = value; }
        }
    }
}
