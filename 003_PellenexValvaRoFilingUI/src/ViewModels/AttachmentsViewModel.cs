namespace Pellenex.ValvaRo.FilingUI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Pellenex.ValvaRo.FilingUI.Commands;
    using Pellenex.ValvaRo.FilingUI.IO;
    using Pellenex.ValvaRo.FilingUI.Model;
    using Pellenex.ValvaRo.StoresDb;
    using Pellenex.Wpf.Themes.CustomControls.MessageBox;

    /// <summary>
    /// This class is the main view model for attachment window.
    /// </summary>
    public class AttachmentsViewModel : NotifyChange, IDisposable
    {
        #region Fields

        /// <summary>
        /// Indicates if resources have already been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Height for attachment window
        /// </summary>
        private double attachmentWindowHeight;

        /// <summary>
        /// Width for the attachment window
        /// </summary>
        private double attachmentWindowWidth;

        /// <summary>
        /// Filing location path
        /// </summary>
        private string filingLocationPath;

        /// <summary>
        /// Attachment Information
        /// </summary>
        private ListCollectionView attachmentItems;

        /// <summary>
        /// Holds information about message
        /// </summary>
        private MessagesProcessor messageProcessor;

        /// <summary>
        /// Backing field for overridden <see cref="MenuItems"/> property.
        /// </summary>
        private ObservableCollection<RecentAttachmentFilingLocation> menuItems;

        /// <summary>
        /// Include all attachment view model
        /// </summary>
        private bool? includeAll = true;

        /// <summary>
        /// Highlight all view model
        /// </summary>
        private bool? highlightAll = true;

        /// <summary>
        /// Instance of databaseManager
        /// </summary>
        private DatabaseManager databaseManager;

        /// <summary>
        /// Provides instance of communicator
        /// </summary>
        private WPFNativeMethods.Communicator communicator;

        /// <summary>
        /// Provides instance of filing dialog location
        /// </summary>
        private FilingDialogLocation filingLocation;

        /// <summary>
        /// Indicates whether the include all is getting updated
        /// </summary>
        private bool includeAllModifiedNotification = true;

        /// <summary>
        /// Indiates whether thehighlight all is getting updated
        /// </summary>
        private bool highlightAllModifiedNotification = true;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentsViewModel"/> class.
        /// </summary>
        /// <param name="messageProcessor">Contains information about message</param>
        /// <param name="filingLocation">Parent filing location</param>
        /// <param name="communicator">Communicator between CPP and C# App domains.
        /// </param>
        public AttachmentsViewModel(MessagesProcessor messageProcessor, FilingDialogLocation filingLocation, WPFNativeMethods.Communicator communicator)
        {
            this.messageProcessor = messageProcessor;
            this.communicator = communicator;
            this.filingLocation = filingLocation;
            this.filingLocationPath = this.filingLocation.Path;

            // Each attachment gets its own copy of the parent location, so a later per-attachment
            // path change leaves the parent and the other attachments untouched.
            this.SetAttachmentFilingLocation();

            // Both flags start true, so the include-all and highlight-all boxes open checked; at
            // this point the setters also notify colleagues and select every attachment.
            this.IncludeAll = true;
            this.HighlightAll = true;
            // The view wraps the processor's attachment collection itself, so edits made through
            // the grid act on the same objects that get filed.
            this.attachmentItems = new ListCollectionView(messageProcessor.FilingAttachments);
            // Rows are grouped by the GroupBySubject property, which must exist on each attachment
            // for the grouping to work.
            this.attachmentItems.GroupDescriptions.Add(new PropertyGroupDescription("GroupBySubject"));

            // The recent locations must be loaded before the handlers below are registered,
            // because a browse or window-closing command reads MenuItems and databaseManager.
            this.GetRecentLocations();
            this.communicator.Messenger.Register("UpdateIncludeAllStatus", this.UpdateIncludeAllStatus);
            this.communicator.Messenger.Register("AttachmentSelectionUpdate", this.OnAttachmentSelectionUpdate);
            // The size handler is registered before the size request on the next line, so a reply
            // delivered during that call is not lost.
            this.communicator.Messenger.Register(MediatorMessages.SetAttachmentWindowSizeFromRegistry, this.AttachmentWindowSizeFromRegistry);
            // A null parameter only asks for the saved size; the reply comes back through
            // AttachmentWindowSizeFromRegistry.
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.GetAttachmentWindowSizeFromRegistry, null);
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets holds the list of selected and deselected attachments
        /// </summary>
        public ListCollectionView AttachmentItems
        {
            get
            {
                return attachmentItems;
            }
        }

        /// <summary>
        /// Gets or sets Recent items
        /// </summary>
        public ObservableCollection<RecentAttachmentFilingLocation> MenuItems
        {
            get
            {
                return this.menuItems;
            }

            private set
            {
                this.menuItems = value;
                this.OnPropertyChanged(nameof(this.MenuItems));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all attachment should be filed
        /// </summary>
        public bool? IncludeAll
        {
            get
            {
                return this.includeAll;
            }

            set
            {
                // The value is stored before colleagues are notified, so a handler that reads
                // IncludeAll sees the new state.
                this.includeAll = value;
                this.UpdateSelectionToFile(value);
                this.OnPropertyChanged("IncludeAll");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all attachments should be highlighted
        /// </summary>
        public bool? HighlightAll
        {
            get
            {
                return this.highlightAll;
            }

            set
            {
                // Null is the mixed state. UpdateSelection converts it to false, so setting null
                // from outside would clear every highlight.
                this.highlightAll = value;
                this.UpdateSelection(value);
                this.OnPropertyChanged(nameof(this.HighlightAll));
            }
        }

        /// <summary>
        /// Gets or sets the height of the Attachment window.
        /// </summary>
        public double AttachmentWindowHeight
        {
            get
            {
                return this.attachmentWindowHeight;
            }

            set
            {
                this.attachmentWindowHeight = value;
                this.OnPropertyChanged(nameof(this.AttachmentWindowHeight));
            }
        }

        /// <summary>
        /// Gets or sets the width of the Filing Dialog Window.
        /// </summary>
        public double AttachmentWindowWidth
        {
            get
            {
                return this.attachmentWindowWidth;
            }

            set
            {
                this.attachmentWindowWidth = value;
                this.OnPropertyChanged(nameof(this.AttachmentWindowWidth));
            }
        }
        #endregion Properties

        #region Commands

        /// <summary>
        /// Command to perform when the OK button in the attachment dialog is clicked
        /// </summary>
        public System.Windows.Input.ICommand OkCommand
        {
            get
            {
                // A new command is built on each read of the property; it expects the dialog
                // window as its parameter.
                return new RelayCommand<Window>(
                    (window) =>
                    {
                        List<string> protocols = new List<string>
                        {
                            "File",
                            "SharePoint",
                            "ViewPoint",
                            "Json"
                        };

                        // Only attachments marked for filing are checked against the protocol
                        // list, so unmarked ones may keep any protocol.
                        if (ItemsMatchGivenProtocol(protocols))
                        {
                            // Paths still equal to the parent location are cleared first, before
                            // the result is set, so those attachments are filed only when a
                            // location was chosen for them.
                            this.EmptyAttachmentFilingPath();
                            Size size = new Size(this.AttachmentWindowWidth, this.AttachmentWindowHeight);
                            // The size is saved only on OK; Cancel keeps the stored size as it
                            // was.
                            this.communicator.Messenger.NotifyColleagues(MediatorMessages.SetAttachmentWindowSizeInRegistry, size);
                            window.DialogResult = true;
                            window.Close();
                        }
                        else
                        {
                            CustomMessageBox.Show("Only file system and Sharepoint folders are currently supported for filing attachments", "ValvaRo", MessageBoxIcon.Information);
                        }
                    });
            }
        }

        /// <summary>
        /// Command to perform when the cancel button is clicked
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<Window>(
               (window) =>
               {
                   window.DialogResult = false;
                   window.Close();
               });
            }
        }

        /// <summary>
        /// Gets a command to be invoked when the filing window is closing.
        /// </summary>
        public System.Windows.Input.ICommand WindowClosingCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (d) =>
                    {
                        // The recent list is written back when the window closes, whether it was
                        // closed with OK or Cancel.
                        this.databaseManager.SetCollections(MenuItems);
                    });
            }
        }

        /// <summary>
        /// Gets the command to be invoked for browse button
        /// </summary>
        public System.Windows.Input.ICommand BrowseCommand
        {
            get
            {
                return new RelayCommand<object>(this.Browse, this.CanBrowse);
            }
        }

        /// <summary>
        /// Gets the command to be invoked for storing the changes on ending the row edit
        /// </summary>
        public System.Windows.Input.ICommand RowEditEndingCommand
        {
            get
            {
                return new RelayCommand<DataGridRowEditEndingEventArgs>(this.OnRowEndEdit);
            }
        }
        #endregion Commands

        #region Public methods

        /// <summary>
        /// Method for disposing resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation of IDisposable pattern for disposing resources
        /// </summary>
        /// <param name="disposing">Indicates if dispose has been called</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.databaseManager != null)
                    {
                        // The database manager is created in the constructor, so it is disposed
                        // here together with the view model.
                        this.databaseManager.Dispose();
                    }

                    this.disposed = true;
                }
            }
        }

        /// <summary>
        /// To get recent locations from database.
        /// </summary>
        private void GetRecentLocations()
        {
            this.databaseManager = new DatabaseManager(Stores.DatabasePath);
            var collection = this.databaseManager.GetCollections("AttachmentFolders");
            // Most recently used folders come first. Keeping the same order here as in
            // UpdateMenuItems keeps the menu consistent.
            collection = new ObservableCollection<RecentAttachmentFilingLocation>(collection.OrderByDescending(item => item.LastUsedTime));
            this.MenuItems = collection;
        }

        /// <summary>
        /// Set attachment filing location
        /// </summary>
        private void SetAttachmentFilingLocation()
        {
            foreach (var att in this.messageProcessor.FilingAttachments)
            {
                att.AttachmentFilingLocation = new FilingDialogLocation(this.filingLocation);
            }
        }

        /// <summary>
        /// Gets invoked when the browse is clicked
        /// </summary>
        /// <param name="paramater">File Path Selected</param>
        private void Browse(object paramater)
        {
            string folderPath = string.Empty;
            // A null parameter does nothing. "Browse" opens the folder picker; any other value is
            // taken as a recent folder path.
            if (paramater != null)
            {
                folderPath = Convert.ToString(paramater, CultureInfo.InvariantCulture);
                if (folderPath.Equals("Browse"))
                {
                    // The picker opens at the parent filing location.
                    CommonOpenFileDialog dialog = new CommonOpenFileDialog
                    {
                        IsFolderPicker = true,
                        Multiselect = false,
                        Title = "Select folder for filing attachments",
                        InitialDirectory = this.filingLocationPath
                    };

                    // If the picker is cancelled, folderPath is still "Browse", so both checks
                    // below skip it.
                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok && !string.IsNullOrEmpty(dialog.FileName))
                    {
                        folderPath = dialog.FileName;
                    }
                }

                if (!folderPath.Equals("Browse"))
                {
                    // An empty path still reaches UpdateMenuItems; only the assignment below
                    // rejects empty paths.
                    this.UpdateMenuItems(folderPath);
                }

                if (!folderPath.Equals("Browse") && !string.IsNullOrEmpty(folderPath))
                {
                    this.SetSelectedItemsAttachmentFilingLocation(folderPath);
                }
            }
        }

        /// <summary>
        /// Method to set attachemnt path so that it can be filed to that particular destination
        /// </summary>
        /// <param name="path">Path of the destination folder</param>
        private void SetSelectedItemsAttachmentFilingLocation(string path)
        {
            foreach (var item in this.messageProcessor.FilingAttachments)
            {
                if (item.IsSelected)
                {
                    item.AttachmentFilingLocation.Path = path;
                    // Every path chosen in this dialog is tagged with the File protocol, so it
                    // passes the protocol check made on OK.
                    item.AttachmentFilingLocation.Protocol = "File";
                }
            }
        }

        /// <summary>
        /// Method to update recently used items.
        /// </summary>
        /// <param name="selectedPath">Holds the folder path selected</param>
        private void UpdateMenuItems(string selectedPath)
        {
            // The match ignores case, so "C:\A" and "c:\a" update one entry instead of adding a
            // duplicate.
            RecentAttachmentFilingLocation item = this.MenuItems.Where(location => location.Location.ToUpperInvariant().Equals(selectedPath.ToUpperInvariant())).FirstOrDefault();
            if (item != null)
            {
                item.LastUsedTime = DateTime.UtcNow;
            }
            else
            {
                this.MenuItems.Add(new RecentAttachmentFilingLocation(selectedPath, DateTime.UtcNow, false));
            }

            // A new collection is assigned, not re-sorted in place, so the property setter raises
            // the change and the bound menu re-reads the order.
            this.MenuItems = new ObservableCollection<RecentAttachmentFilingLocation>(this.MenuItems.OrderByDescending(menuItem => menuItem.LastUsedTime));
        }

        /// <summary>
        /// Method to select all the selected attachments
        /// </summary>
        /// <param name="select">value indicating whether to select all</param>
        private void UpdateSelectionToFile(bool? select)
        {
            // The flag is false while UpdateIncludeAllStatus mirrors the grid state, so a check
            // box update caused by the rows is not sent back to the rows.
            if (this.includeAllModifiedNotification)
            {
                this.communicator.Messenger.NotifyColleagues("IncludeAllModified", select);
            }
        }

        /// <summary>
        /// Method to decide the include all selection update based on current state of include all check box
        /// </summary>
        /// <param name="parameter">Null parameter</param>
        private void UpdateIncludeAllStatus(object parameter)
        {
            // The value is recomputed from the rows: all selected gives true, none gives false,
            // and a mix gives null. With no attachments, All returns true, so the result is true.
            this.includeAllModifiedNotification = false;
            if (!this.messageProcessor.FilingAttachments.All(item => item.IsSelectedToFile))
            {
                if (this.messageProcessor.FilingAttachments.All(item => item.IsSelectedToFile == false))
                {
                    this.IncludeAll = false;
                }
                else
                {
                    this.IncludeAll = null;
                }
            }
            else
            {
                this.IncludeAll = true;
            }

            // The flag is turned back on so that later user clicks are passed on again.
            this.includeAllModifiedNotification = true;
        }

        /// <summary>
        /// Method to update all or deselect all selection based on the state of highlight all check box 
        /// </summary>
        /// <param name="value">Value to update</param>
        private void UpdateSelection(bool? value)
        {
            if (this.highlightAllModifiedNotification)
            {
                // The conversion is needed because null, the mixed state, converts to false and
                // clears every highlight.
                bool selected = Convert.ToBoolean(value, CultureInfo.CurrentCulture);
                foreach (FilingAttachment item in this.messageProcessor.FilingAttachments)
                {
                    item.SetSelection(selected);
                }
            }
        }

        /// <summary>
        /// Update heighlight all based on the current item selection state in datagrid
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void OnAttachmentSelectionUpdate(object parameter)
        {
            // Same pattern as UpdateIncludeAllStatus: the flag stops the HighlightAll setter from
            // pushing the computed state back onto every row.
            this.highlightAllModifiedNotification = false;
            if (!this.messageProcessor.FilingAttachments.All(item => item.IsSelected))
            {
                if (this.messageProcessor.FilingAttachments.All(item => item.IsSelected == false))
                {
                    this.HighlightAll = false;
                }
                else
                {
                    this.HighlightAll = null;
                }
            }
            else
            {
                this.HighlightAll = true;
            }

            this.highlightAllModifiedNotification = true;
        }

        /// <summary>
        /// Determines whether the preceding browse-command can be performed
        /// </summary>
        /// <param name="paramter">Null parameter</param>
        /// <returns>Boolean value indicating whether the preceding browse-command can be performed</returns>
        private bool CanBrowse(object paramter)
        {
            // Browse is enabled only while at least one row is highlighted, since only highlighted
            // rows receive the chosen path.
            return this.messageProcessor.FilingAttachments.Any(item => item.IsSelected);
        }

        /// <summary>
        /// Gets invoked when we finish canceling edit
        /// </summary>
        /// <param name="parameter">Row ending event argument</param>
        private void OnRowEndEdit(DataGridRowEditEndingEventArgs parameter)
        {
            if (parameter != null)
            {
                // The row is deselected after an edit ends, which changes what CanBrowse and the
                // next browse act on.
                parameter.Row.IsSelected = false;
            }
        }

        /// <summary>
        /// Clears attachment filing path so that attachement would be filed only on click on atatchment menu item.
        /// </summary>
        private void EmptyAttachmentFilingPath()
        {
            foreach (FilingAttachment item in this.AttachmentItems)
            {
                // The exact, case-sensitive comparison with the parent path shows which
                // attachments were never given their own location.
                if (item.AttachmentFilingLocation.Path == this.filingLocationPath)
                {
                    item.AttachmentFilingLocation.Path = string.Empty;
                    item.AttachmentFilingLocation.Protocol = string.Empty;
                }
            }
        }

        /// <summary>
        /// Method to be called when message from CPP to set size of attachment window is received.
        /// </summary>
        /// <param name="parameter">size of attachment window</param>
        private void AttachmentWindowSizeFromRegistry(object parameter)
        {
            if (parameter != null)
            {
                // The parameter must be a boxed Size; any other type throws here.
                Size size = (Size)parameter;
                this.AttachmentWindowHeight = size.Height;
                this.AttachmentWindowWidth = size.Width;
            }
        }

        /// <summary>
        /// Returns true if every attachment marked for filing has a protocol in the list, or if
        /// none is marked. It stops at the first one that does not match.
        /// </summary>
        private bool ItemsMatchGivenProtocol(List<string> protocols)
        {
            bool exists = true;
            foreach (var item in this.messageProcessor.FilingAttachments)
            {
                if (item.IsSelectedToFile)
                {
                    // Comparison ignores case. A protocol that is null would throw here, while one
                    // cleared to empty simply fails the check.
                    exists = protocols.Any(protocol => item.AttachmentFilingLocation.Protocol.Equals(protocol, StringComparison.OrdinalIgnoreCase));
                    if (!exists)
                    {
                        break;
                    }
                }
            }

            return exists;
        }

        #endregion Public methods
    }
}
