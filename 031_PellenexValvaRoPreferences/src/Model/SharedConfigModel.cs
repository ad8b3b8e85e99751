/*
 * View model for a dialog that picks where the shared configuration lives and creates its files
 * there. The user picks a LocationProtocols value and fills SharedConfigPath, either directly or
 * through BrowseCommand. CreateCommand then adds the protocol's marker to the path, creates the
 * admin config and the collections file through Utilities, and closes the dialog with true when
 * both succeed. CancelCommand closes it with false. Both read the dialog window from the command
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Pellenex.ValvaRo.Preferences.Logger;
using ValvaRo.SharePointLocationsBrowser;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Preferences.Model
{
    public class SharedConfigModel : NotifyChange
    {
        string sharedConfigPath;
        /// <summary>
        /// This starts as LP_FileSystem, the enum's zero value, until the view sets it.
        /// </summary>
        LocationProtocols selectedLocationProtocol;

        /// <summary>
        /// Location protocol types
        /// </summary>
        public enum LocationProtocols
        {
            LP_FileSystem = 0, /*ex: c:\Settings, //computername/MyFolder...*/
            LP_SharePoint,  /*ex: sharepoint:/sites/mailstore*/
            LP_ViewPoint /*ex: ViewPoint: sxw://server:port/folder-id*/
        }

        /// <summary>
        /// Pairs each protocol with its display text. It is filled once in the constructor and
        /// never replaced.
        /// </summary>
        Dictionary<LocationProtocols, string> locationProtocolDropDownItems;

        /// <summary>
        /// Initialize location protocols.
        /// </summary>
        public SharedConfigModel()
        {
            InitializeLocationsDropdown();
        }

        /// <summary>
        /// Gets the list of Location Protocols with alternate names.
        /// </summary>
        public Dictionary<LocationProtocols, string> LocationProtocolDropDownItems
        {
            get
            {
                return locationProtocolDropDownItems;
            }
        }

        /// <summary>
        /// Gets or sets the selected location protocol.
        /// </summary>
        public LocationProtocols SelectedLocationProtocol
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
                    OnPropertyChanged("SelectedLocationProtocol");
                }
            }
        }

        /// <summary>
        /// Gets the browse command.
        /// </summary>
        public ICommand BrowseCommand
        {
            get
            {
                // A new command object is built on every read of this property.
                return new RelayCommand<Object>(
                 para =>
                 {
                     PreferencesLogger.Instance.Log("Clicked Browse button in SharedConfig");
                     string folderName = string.Empty;
                     // File system paths are kept as the browser returns them. A SharePoint pick
                     // gets the "SharePoint:" marker unless it already starts with it in any case,
                     // so "/sites/mailstore" becomes "SharePoint:/sites/mailstore".
                     if (SelectedLocationProtocol == LocationProtocols.LP_FileSystem)
                     {
                         folderName = Utilities.OpenBrowser();
                     }
                     else if (SelectedLocationProtocol == LocationProtocols.LP_SharePoint)
                     {
                         // The picker receives the command parameter as a window, or null when the
                         // parameter is not a Window.
                         Window win = para as Window;
                         folderName = global::ValvaRo.SharePointLocationsBrowser.Manager.SharePointFolderPicker(win);
                         if (!string.IsNullOrEmpty(folderName))
                         {
                             if (!folderName.StartsWith("sharepoint:", StringComparison.OrdinalIgnoreCase))
                             {
                                 folderName = "SharePoint:" + folderName;
                             }
                         }
                     }

                     // An empty result keeps the path already entered.
                     if (!string.IsNullOrEmpty(folderName))
                     {
                         SharedConfigPath = folderName;
                     }
                 },
                 d => SelectedLocationProtocol != LocationProtocols.LP_ViewPoint);
            }
        }

        /// <summary>
        /// Gets the create command.
        /// </summary>
        public ICommand CreateCommand
        {
            get
            {
                return new RelayCommand<Object>(
                 para =>
                 {
                     PreferencesLogger.Instance.Log("Clicked Create button in SharedConfig");

                     // The command can execute only with a non-empty path, so StartsWith never
                     // meets null here. File system paths get no marker.
                     if (SelectedLocationProtocol == LocationProtocols.LP_SharePoint)
                     {
                         if (!SharedConfigPath.StartsWith("sharepoint:", StringComparison.OrdinalIgnoreCase))
                         {
                             SharedConfigPath = "SharePoint:" + SharedConfigPath;
                         }
                     }
                     else if (SelectedLocationProtocol == LocationProtocols.LP_ViewPoint)
                     {
                         if (!SharedConfigPath.StartsWith("viewpoint:", StringComparison.OrdinalIgnoreCase))
                         {
                             SharedConfigPath = "ViewPoint:" + SharedConfigPath;
                         }
                     }

                     // The && skips the collections file when the admin config was not created. If
                     // either call returns false, the dialog stays open.
                     if (Utilities.CreateAdminConfigFile(SharedConfigPath) && Utilities.CreateCollectionsTxtFile(SharedConfigPath))
                     {
                         SetDialogResult(para, true);
                     }
                 },
                 d => !string.IsNullOrEmpty(SharedConfigPath));
            }
        }

        /// <summary>
        /// Gets the cnacel command.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<Object>(
                 para =>
                 {
                     PreferencesLogger.Instance.Log("Clicked Cancel button in SharedConfig");
                     SetDialogResult(para, false);
                 });
            }
        }

        /// <summary>
        /// Gets or sets the path of the shared configuration.
        /// </summary>
        public string SharedConfigPath
        {
            get
            {
                return this.sharedConfigPath;
            }

            set
            {
                // Unlike the other setters here, this one raises a change even when the value is
                // unchanged.
                this.sharedConfigPath = value;
                OnPropertyChanged("SharedConfigPath");
            }
        }

        /// <summary>
        /// Set the dialog result
        /// </summary>
        /// <param name="paramater"></param>
        /// <param name="dialogresult"></param>
        private void SetDialogResult(Object paramater, bool dialogresult)
        {
            // Nothing happens unless the parameter is a Window. For a window shown with
            // ShowDialog, setting DialogResult closes it and becomes ShowDialog's return value.
            Window targetWindow = paramater as Window;
            if (targetWindow != null)
            {
                targetWindow.DialogResult = dialogresult;
            }
        }

        /// <summary>
        /// Initializes location protocols object.
        /// </summary>
        private void InitializeLocationsDropdown()
        {
            // There is one entry per protocol, in enum order.
            locationProtocolDropDownItems = new Dictionary<LocationProtocols, string>();
            locationProtocolDropDownItems.Add(LocationProtocols.LP_FileSystem, "Local and network folder");
            locationProtocolDropDownItems.Add(LocationProtocols.LP_SharePoint, "SharePoint");
            locationProtocolDropDownItems.Add(LocationProtocols.LP_ViewPoint, "ViewPoint");
        }
    }
}
