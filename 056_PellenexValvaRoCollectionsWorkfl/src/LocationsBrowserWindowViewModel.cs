/*
 * Backs a dialog that picks an existing collection file. The user chooses a location type from a
 * dictionary-backed dropdown, and Browse then opens a local file picker or a SharePoint file
 * picker to match that choice. OK or Cancel set the host window's DialogResult. Each command
 * receives the window as its parameter, and SetDialogResult does nothing when that parameter is
 * not a Window. SelectedLocationPath is the shared state: Browse fills it, and OK is enabled only
 * while it is non-empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.IO;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Represents the viewmodel for locations browser
    /// </summary>
    public class LocationsBrowserWindowViewModel : BindableObject
    {
        private string selectedLocationPath;
        private CollectionType selectedLocationProtocol;
        /// <summary>
        /// Maps each offered CollectionType to its display text; it is filled once, from the
        /// constructor.
        /// </summary>
        private Dictionary<CollectionType, string> locationProtocolDropDownItems;

        public LocationsBrowserWindowViewModel()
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
                // The equality check stops a rebind of the same value from raising a redundant
                // change notification.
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
                // A new RelayCommand is created on each read of the property. The can-execute
                // lambda enables Browse only for LocalAndNetwork and SharePoint, so ViewPoint,
                // though listed in the dropdown, leaves it disabled.
                return new RelayCommand<object>(
                       para =>
                       {
                           CollectionLogger.Instance.Log("Clicked Browse button in SharedConfig", string.Empty, Diagnostics.ReportLevelType.Info);
                           string selectedPath = string.Empty;
                           if (this.SelectedLocationProtocol == CollectionType.LocalAndNetwork)
                           {
                                selectedPath = FileLocator.OpenFile(string.Empty);
                           }
                           else if (this.SelectedLocationProtocol == CollectionType.SharePoint)
                           {
                                // The SharePoint picker gets the command parameter cast to Window,
                                // which is null if it is not one, together with the .mmcollection
                                // extension.
                                selectedPath = global::ValvaRo.SharePointLocationsBrowser.Manager.SharePointFilePicker(para as Window, ".mmcollection");
                           }

                           // An empty or null picker result is ignored, so an earlier selection
                           // survives a pick that returns nothing.
                           if (!string.IsNullOrEmpty(selectedPath))
                           {
                               this.SelectedLocationPath = selectedPath;
                           }
                       },
                       e => this.SelectedLocationProtocol == CollectionType.LocalAndNetwork || this.SelectedLocationProtocol == CollectionType.SharePoint);
            }
        }

        /// <summary>
        /// Gets the command for OK button
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                return new RelayCommand<object>(
                    para =>
                    {
                        // The chosen path is logged before the window is given a true result.
                        CollectionLogger.Instance.Log("Clicked OK button in Locations browser", this.SelectedLocationPath, Diagnostics.ReportLevelType.Info);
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
                    CollectionLogger.Instance.Log("Clicked Cancel button in Locations browser", string.Empty, Diagnostics.ReportLevelType.Info);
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
        /// Casts the parameter with 'as', so a null or non-Window parameter makes the call a no-op.
        /// Setting DialogResult on a window shown with ShowDialog closes it and hands the value
        /// back to the caller.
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
            // Dictionary.Add throws ArgumentException on a duplicate key, so each CollectionType
            // can appear only once. ViewPoint is offered even though Browse is disabled for it.
            this.locationProtocolDropDownItems = new Dictionary<CollectionType, string>();
            this.locationProtocolDropDownItems.Add(CollectionType.LocalAndNetwork, "Local and network folder");
            this.locationProtocolDropDownItems.Add(CollectionType.SharePoint, "SharePoint");
            this.locationProtocolDropDownItems.Add(CollectionType.ViewPoint, "ViewPoint");
        }
    }
}
