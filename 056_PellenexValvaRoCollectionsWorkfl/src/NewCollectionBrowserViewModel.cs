/*
 * Backs the dialog that chooses where a new collection file is created and under what name. Browse
 * branches on the location type and, for local folders, on the UseLegacyCollectionSaving setting.
 * The folder-picker path leaves the name to the user. The legacy path shows a save dialog, splits
 * its result into FileName and SelectedLocationPath, records FilterIndex and closes the dialog at
 * once. OK appends the .mmcollection extension, asks before overwriting an existing local file,
 * then sets DialogResult to true, leaving SelectedLocationPath, FileName and FilterIndex as public
 * results.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Common.Registry;


namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// NewCollection View model
    /// </summary>
    public class NewCollectionBrowserViewModel : BindableObject
    {
        private string selectedLocationPath;
        private string fileName;
        /// <summary>
        /// Title passed to the legacy save-file dialog.
        /// </summary>
        private string dialogTitle;
        private CollectionType selectedLocationProtocol;
        private Dictionary<CollectionType, string> locationProtocolDropDownItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewCollectionBrowserViewModel" /> class.
        /// </summary>
        /// <param name="dialogTitle">dialogTitle parameter</param>
        public NewCollectionBrowserViewModel(string dialogTitle)
        {
            // FilterIndex starts at 1 and changes only when the legacy save dialog returns a
            // non-empty path.
            this.FilterIndex = 1;
            this.dialogTitle = dialogTitle;
            this.InitializeLocationsDropdown();
        }

        /// <summary>
        /// Gets the locations protocol dropdown items
        /// </summary>
        public Dictionary<CollectionType, string> LocationProtocolDropDownItems
        {
            get
            {
                return this.locationProtocolDropDownItems;
            }
        }

        /// <summary>
        /// Gets or sets the selected <see cref="CollectionType"/> in the Dropdown
        /// </summary>
        public CollectionType SelectedLocationProtocol
        {
            get
            {
                return this.selectedLocationProtocol;
            }

            set
            {
                if (this.selectedLocationProtocol != value)
                {
                    this.selectedLocationProtocol = value;
                    this.RaisePropertyChanged("SelectedLocationProtocol");
                }
            }
        }

        /// <summary>
        /// Filter index written back by the legacy save dialog through its ref argument. It stays 1
        /// on the folder-picker and SharePoint paths.
        /// </summary>
        public int FilterIndex { get; private set; }

        /// <summary>
        /// Gets the Browse command
        /// Command invoked on selecting Browse button
        /// </summary>
        public ICommand BrowseCommand
        {
            get
            {
                return new RelayCommand<object>(
                    para =>
                    {
                        CollectionLogger.Instance.Log("Clicked Browse button in New collection browser", string.Empty, Diagnostics.ReportLevelType.Info);
                        if (this.SelectedLocationProtocol == CollectionType.LocalAndNetwork)
                        {
                            // When the setting is false, the user picks only a folder here;
                            // otherwise a save-file dialog supplies both the folder and the name.
                            if (Common.Registry.UserSettings.UseLegacyCollectionSaving == false)
                            {
                                // CommonOpenFileDialog is disposable, hence the using block.
                                // IsFolderPicker makes it choose a single folder instead of files.
                                using (CommonOpenFileDialog dialog = new CommonOpenFileDialog())
                                {
                                    dialog.IsFolderPicker = true;
                                    dialog.Multiselect = false;
                                    dialog.Title = "Select folder";
                                    CommonFileDialogResult result;
                                    // With a Window parameter the dialog is modal to that window;
                                    // otherwise it is shown without an owner.
                                    if (para is Window window)
                                    {
                                        result = dialog.ShowDialog(window);
                                    }
                                    else
                                    {
                                        result = dialog.ShowDialog();
                                    }
                                    
                                    // Only an Ok result updates the path, so a cancelled pick
                                    // keeps the earlier folder. FileName is untouched, so OK stays
                                    // disabled until it is non-empty.
                                    if (result == CommonFileDialogResult.Ok)
                                    {
                                        this.SelectedLocationPath = dialog.FileName;
                                    }
                                }
                            }
                            else
                            {
                                // filterIndex goes in as 0 and is passed by ref so that SaveFile
                                // can write a value back; on success it is copied to FilterIndex.
                                int filterIndex = 0;
                                string filePath = FileLocator.SaveFile(
                                    this.dialogTitle,
                                    string.Empty,
                                    ref filterIndex
                                    );

                                // An empty or null path means nothing changes and the dialog stays
                                // open. For example, C:\Data\Books.mmcollection gives FileName
                                // Books.mmcollection and SelectedLocationPath C:\Data.
                                if (!string.IsNullOrEmpty(filePath))
                                {
                                    this.FilterIndex = filterIndex;
                                    this.FileName = Path.GetFileName(filePath);
                                    this.SelectedLocationPath = Path.GetDirectoryName(filePath);
                                    // This path closes the dialog itself, so the extension and
                                    // overwrite handling in OKCommand do not run for it.
                                    this.SetDialogResult(para, true);
                                }
                            }
                        }
                        else if (this.SelectedLocationProtocol == CollectionType.SharePoint)
                        {
                           Window window = para as Window;
                           // The SharePoint result is assigned without an empty check, so a null
                           // or empty return clears any earlier path and disables OK.
                           this.SelectedLocationPath = global::ValvaRo.SharePointLocationsBrowser.Manager.SharePointFolderPicker(window);
                        }
                    },
                    e => this.SelectedLocationProtocol == CollectionType.LocalAndNetwork || this.SelectedLocationProtocol == CollectionType.SharePoint);
            }
        }

        /// <summary>
        /// Gets the OK Command
        /// Command invoked on selecting OK button
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                // The can-execute lambda ensures FileName and SelectedLocationPath are non-empty
                // before this runs, so EndsWith never sees null.
                return new RelayCommand<object>(
                    para =>
                    {
                        // Add ".mmcollection" suffix if it not already there
                        if (!FileName.EndsWith(".mmcollection", System.StringComparison.OrdinalIgnoreCase))
                        {
                            // The check ignores case, so Books.MMCOLLECTION is kept as it is while
                            // Books becomes Books.mmcollection.
                            FileName += ".mmcollection";
                        }

                        CollectionLogger.Instance.Log("Clicked OK button in New collection browser: " + this.FileName, this.SelectedLocationPath, Diagnostics.ReportLevelType.Info);

                        if (this.SelectedLocationProtocol == CollectionType.LocalAndNetwork)
                        {
                            // Path.Combine joins folder and name; for example, C:\Data and
                            // Books.mmcollection give C:\Data\Books.mmcollection. The existence
                            // check below applies only to local locations.
                            string filepath = Path.Combine(this.SelectedLocationPath, this.FileName);

                            // Show the overwrite message to user if the file is there already
                            bool resultMessage = true;
                            if (System.IO.File.Exists(filepath))
                            {
                                // resultMessage stays true unless the prompt returns false. In
                                // that case the dialog stays open so the name or folder can be
                                // changed.
                                resultMessage = CollectionsMessageBox.Show("Collections file already exists. Do you want to overwrite the existing collection?",
                                System.Windows.MessageBoxButton.YesNo,
                                "Collections");
                            }

                            if (resultMessage == true)
                            {
                                this.SetDialogResult(para, true);
                            }
                        }
                        else
                        {
                            // SharePoint and any other location type close with true without
                            // checking whether the file already exists.
                            this.SetDialogResult(para, true);
                        }
                    },
                    e => !(string.IsNullOrEmpty(this.SelectedLocationPath)) && !string.IsNullOrEmpty(this.FileName));
            }
        }

        /// <summary>
        /// Gets the Cancel Command
        /// Command invoked on selecting Cancel button
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<object>(
                    para =>
                    {
                        CollectionLogger.Instance.Log("Clicked Cancel button in New collection browser", string.Empty, Diagnostics.ReportLevelType.Info);
                        this.SetDialogResult(para, false);
                    });
            }
        }

        #region Properties

        /// <summary>
        /// Gets or sets selected location path of the file
        /// </summary>
        public string SelectedLocationPath
        {
            get
            {
                return this.selectedLocationPath;
            }

            set
            {
                if (this.selectedLocationPath != value)
                {
                    this.selectedLocationPath = value;
                    this.RaisePropertyChanged("SelectedLocationPath");
                }
            }
        }

        /// <summary>
        /// Gets or sets selected file name for new file
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }

            set
            {
                if (this.fileName != value)
                {
                    this.fileName = value;
                    this.RaisePropertyChanged("FileName");
                }
            }
        }

        #endregion Properties

        /// <summary>
        /// Sets dialog result of the window
        /// </summary>
        /// <param name="paramater">Window object</param>
        /// <param name="dialogresult">dialog result</param>
        private void SetDialogResult(object paramater, bool dialogresult)
        {
            // The 'as' cast turns a null or non-Window parameter into a no-op. Setting
            // DialogResult closes a modal window with that result.
            Window window = paramater as Window;

            if (window != null)
            {
                window.DialogResult = dialogresult;
            }
        }

        /// <summary>
        /// Initializes the location dropdown values
        /// </summary>
        private void InitializeLocationsDropdown()
        {
            // ViewPoint is listed, but the Browse can-execute lambda disables it for that type.
            this.locationProtocolDropDownItems = new Dictionary<CollectionType, string>();
            this.locationProtocolDropDownItems.Add(CollectionType.LocalAndNetwork, "Local and network folder");
            this.locationProtocolDropDownItems.Add(CollectionType.SharePoint, "SharePoint");
            this.locationProtocolDropDownItems.Add(CollectionType.ViewPoint, "ViewPoint");
        }
    }
}
