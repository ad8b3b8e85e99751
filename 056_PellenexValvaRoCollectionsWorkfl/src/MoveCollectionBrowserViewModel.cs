/*
 * Backs a dialog that picks the target folder for moving a collection. A dropdown offers
 * local/network or SharePoint locations. Browse opens the matching folder picker and stores a
 * non-empty result in SelectedLocationPath. OK logs that path and sets the host window's
 * DialogResult to true; Cancel sets it to false. Each command takes the window as its parameter.
 * SelectedLocationPath is the only value the commands share, and OK stays disabled while it is
 * empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Workflow;

using ValvaRo.LocationsStatus.Utilities;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Represents the viewmodel for locations browser
    /// </summary>
    public class MoveCollectionBrowserViewModel : BindableObject
    {
        private string selectedLocationPath;
        private CollectionType selectedLocationProtocol;
        /// <summary>
        /// Maps each offered CollectionType to its dropdown text; it is built once, in the
        /// constructor.
        /// </summary>
        private Dictionary<CollectionType, string> locationProtocolDropDownItems;

        public MoveCollectionBrowserViewModel()
        {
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
                // The equality check skips the change notification when the same value is assigned
                // again.
                if (this.selectedLocationProtocol != value)
                {
                    this.selectedLocationProtocol = value;
                    this.RaisePropertyChanged("SelectedLocationProtocol");
                }
            }
        }

        /// <summary>
        /// Gets the command for Browse button
        /// </summary>
        public ICommand BrowseCommand
        {
            get
            {
                // No can-execute lambda is passed here, unlike OK. A protocol other than the two
                // handled leaves selectedPath empty, so the current path stays as it is.
                return new RelayCommand<object>(
                    para =>
                    {
                        CollectionLogger.Instance.Log("Clicked Browse button in Move Collection browser", string.Empty, Diagnostics.ReportLevelType.Info);
                        string selectedPath = string.Empty;
                        if (this.SelectedLocationProtocol == CollectionType.LocalAndNetwork)
                        {
                            // The local folder browser gets an empty start value and an explicit
                            // null owner; the cast on null picks the Window-typed parameter.
                            selectedPath = DirectoryLocator.BrowseToMove(string.Empty, (Window)null);
                        }
                        else if (this.SelectedLocationProtocol == CollectionType.SharePoint)
                        {
                            // The SharePoint folder picker gets the command parameter as its
                            // owner, which is null when the parameter is not a Window.
                            selectedPath = global::ValvaRo.SharePointLocationsBrowser.Manager.SharePointFolderPicker(para as Window);
                        }

                        // Only a non-empty result replaces the path, so an empty return keeps the
                        // earlier choice.
                        if (!string.IsNullOrEmpty(selectedPath))
                        {
                            this.SelectedLocationPath = selectedPath;
                        }
                    });
            }
        }

        /// <summary>
        /// Gets the command for OK button
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                // OK is enabled only once a path has been chosen; the path is logged before the
                // dialog result is set.
                return new RelayCommand<object>(
                    para =>
                    {
                        CollectionLogger.Instance.Log("Clicked OK button in Move collection browser", this.SelectedLocationPath, Diagnostics.ReportLevelType.Info);
                        this.SetDialogResult(para, true);
                    },
                    e => !string.IsNullOrEmpty(this.SelectedLocationPath));
            }
        }

        /// <summary>
        /// Gets the command for CANCEL button
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<object>(
                    para =>
                {
                    CollectionLogger.Instance.Log("Clicked Cancel button in Move collection browser", string.Empty, Diagnostics.ReportLevelType.Info);
                    this.SetDialogResult(para, false);
                });
            }
        }

        #region Properties

        /// <summary>
        /// Gets or sets the location path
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
        #endregion Properties

        /// <summary>
        /// The 'as' cast makes a null or non-Window parameter a no-op. Setting DialogResult on a
        /// modal window closes it with that result.
        /// </summary>
        private void SetDialogResult(object paramater, bool dialogresult)
        {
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
            // Only two entries are added, so ViewPoint is not offered here, whereas the locations
            // browser does list it.
            this.locationProtocolDropDownItems = new Dictionary<CollectionType, string>();
            this.locationProtocolDropDownItems.Add(CollectionType.LocalAndNetwork, "Local and network folder");
            this.locationProtocolDropDownItems.Add(CollectionType.SharePoint, "SharePoint");
        }
    }
}
