/*
 * Adapts Outlook folders to the FolderProtocol contract. BrowseFolder shows the modal
 * OutlookBrowser dialog and, if a folder was chosen, stores its entry id and an
 * "Outlook:"-prefixed path. Descriptions splits Folder into backslash-separated parts on first
 * use.
 */
namespace ValvaRo.LocationsStatus.Utilities
{
    using global::Common.Registry;
    using System;
    using System.Windows;

    public class OutlookFolderProtocol : FolderProtocol
    {
        #region Constructors
        public OutlookFolderProtocol(string folder) : base(folder)
        {
        }

        #endregion

        #region Public Methods
        public override string[] Descriptions
        {
            get
            {
                // Example: a Folder of "Outlook:\\Box\Inbox" splits into "Outlook:", "", "Box" and
                // "Inbox". Descriptions are only computed while empty, so a later Folder change
                // does not refresh them.
                if (base.Descriptions == null || base.Descriptions.Length < 1)
                {
                    if (!string.IsNullOrEmpty(this.Folder))
                    {
                        base.Descriptions = this.Folder.Split('\\');
                    }
                }
                return base.Descriptions;
            }
            set
            {
                base.Descriptions = value;
            }
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter);
        }

        /// <summary>
        /// Browse the folder path
        /// </summary>
        /// <param name="parameter">window to open</param>
        /// <returns>DialogResult value will be Oktoreturn pr CancelToreturn </returns>
        public override bool BrowseFolder(object parameter)
        {
            Window owner = null;
            if (parameter != null)
            {
                owner = parameter as Window;
            }

            OutlookBrowser browser = new OutlookBrowser
            {
                Owner = owner,
            };

            var viewmodel = new OutlookBrowserViewModel();
            browser.DataContext = viewmodel;

            // Blocks until OK or Cancel closes the window.
            browser.ShowDialog();

            var result = viewmodel.SelectedItem;
            // A null result (Cancel, or OK with nothing selected) leaves EntryId and Folder
            // unchanged.
            if (result != null)
            {
                this.EntryId = result.EntryId;
                this.Folder = "Outlook:" + result.FolderPath;
            }

            // The return value comes from the base implementation, not from whether a folder was
            // picked here.
            return base.BrowseFolder(null);
        }
        #endregion
    }
}
