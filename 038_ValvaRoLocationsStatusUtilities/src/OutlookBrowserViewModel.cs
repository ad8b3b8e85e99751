/*
 * Backs the folder browser dialog with a lazily loaded tree of Outlook folders. The constructor
 * starts Outlook through COM, takes its MAPI namespace and builds one root node per top-level
 * folder. Each node gets a placeholder child so the tree shows an expander. Expanding a node
 * replaces the placeholder with real children built on a background task. OK and Cancel stop that
 * loading and close the window passed in, and Cancel also clears SelectedItem, which the caller
 * reads afterwards.
 */
using Pellenex.Wpf.Themes.Common;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValvaRo.LocationsStatus.Utilities
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;

    public class OutlookBrowserViewModel : NotifyChange
    {
        #region Private Fields
        private List<OutlookTreeNode> itemsList;
        private Outlook.Application application;
        private Outlook.NameSpace mapi;
        private OutlookTreeNode selectedItem;
        /// <summary>
        /// Shared by every expansion task. Once OK or Cancel cancels it, it stays cancelled, so any
        /// later expansion also stops at its first folder.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;
        #endregion
        #region Constructors

        public OutlookBrowserViewModel()
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            this.cancellationToken = this.cancellationTokenSource.Token;
            this.itemsList = new List<OutlookTreeNode>();
            // Activates the COM class with this fixed CLSID and casts it to the Outlook
            // application object.
            this.application = ((Outlook.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"))));
            this.mapi = this.application.GetNamespace("MAPI");

            foreach (Outlook.MAPIFolder folder in this.mapi.Folders)
            {
                try
                {
                    // Builds root nodes through CreateNode, the same way as child nodes. A
                    // COMException from reading a folder skips only that folder.
                    var node = this.CreateNode(folder.EntryID);
                    if (node != null)
                    {
                        this.itemsList.Add(node);
                    }
                }
                catch (COMException)
                {
                    // mapi.Folders provides invalid folders "Co-locate Entity Storage" and "CalendarMonitoringStorageFolder".
                }
            }
        }
        #endregion

        #region Public Properties

        public List<OutlookTreeNode> Items
        {
            get
            {
                return this.itemsList;
            }
        }

        /// <summary>
        /// It holds the command property for ItemExpandedCommand
        /// </summary>
        public ICommand ItemExpandedCommand
        {
            get
            {
                // A new command is created on every get. Its handler expects the routed event's
                // OriginalSource to be the TreeViewItem being expanded.
                return new RelayCommand<RoutedEventArgs>(eve =>
                {
                    var source = eve.OriginalSource as TreeViewItem;
                    this.ExpandNode(source);
                });
            }
        }

        /// <summary>
        /// It holds the command property for ItemSelectedCommand
        /// </summary>
        public ICommand ItemSelectedCommand
        {
            get
            {
                return new RelayCommand<MouseButtonEventArgs>(eve =>
                {
                    var item = eve.Source as TreeView;
                    this.SelectedItem = item.SelectedItem as OutlookTreeNode;
                });
            }
        }

        /// <summary>
        /// OKCommand command property.
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                // IsOkEnabled always returns true, so OK is never disabled.
                return new RelayCommand<object>(OnOk, IsOkEnabled);
            }
        }

        /// <summary>
        /// Gets the CancelCommand command property.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<object>(OnCancel);
            }
        }

        public OutlookTreeNode SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                this.selectedItem = value;
                this.RaisePropertyChanged(nameof(this.SelectedItem));
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the tree view node for a folder in Outlook.
        /// </summary>
        /// <param name="entryId">Outlook folder entry id.</param>
        /// <returns>Tree view node.</returns>
        public OutlookTreeNode CreateNode(string entryId)
        {
            try
            {
                Outlook.MAPIFolder item = this.mapi.GetFolderFromID(entryId);
                // FolderPath is unescaped before display; for example, %20 becomes a space.
                string outlookPath = Uri.UnescapeDataString(item.FolderPath);

                OutlookTreeNode node = new OutlookTreeNode { FolderPath = outlookPath, EntryId = item.EntryID };
                OutlookTreeNode dummyNode = new OutlookTreeNode { FolderPath = string.Empty, EntryId = string.Empty };

                // This empty child lets the tree show an expander before the real children are
                // known. ExpandNode clears it on the first expansion.
                node.OutlookTreeNodes.Add(dummyNode);
                return node;
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// It execute the process based on user selected folder
        /// </summary>
        /// <param name="parameter">points to parent window</param>
        public void OnOk(object parameter)
        {
            if (parameter != null)
            {
                // Stops any running expansion. SelectedItem is left as it is, so the caller gets
                // the chosen node.
                this.cancellationTokenSource.Cancel();
                (parameter as Window).Close();
            }
        }

        /// <summary>
        /// OnOk status true or false over state management
        /// </summary>
        /// <param name="parameter"> Instatnce locations.</param>
        /// <returns>To enable the OK based on configuration.</returns>
        public bool IsOkEnabled(object parameter)
        {
            return true;
        }

        /// <summary>
        /// It cancel the current window Instance and close it
        /// </summary>
        /// <param name="parameter">points to parent window</param>
        public void OnCancel(object parameter)
        {
            if (parameter != null)
            {
                this.cancellationTokenSource.Cancel();
                // A null SelectedItem is how BrowseFolder learns that nothing was chosen.
                this.SelectedItem = null;
                (parameter as Window).Close();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Expands a node.
        /// </summary>
        /// <param name="treeViewItem">Node to be expanded.</param>
        private void ExpandNode(TreeViewItem treeViewItem)
        {
            var node = treeViewItem.Header as OutlookTreeNode;
            // Runs on the UI thread before the task starts. It removes the placeholder and any
            // earlier children, so each expansion rebuilds the list from scratch.
            node.OutlookTreeNodes.Clear();
            try
            {
                // Folder enumeration runs on a thread-pool task. Each child is added through the
                // item's dispatcher because the bound collection belongs to the UI thread.
                Task.Factory.StartNew(() =>
                {
                    foreach (Outlook.MAPIFolder folder in this.mapi.GetFolderFromID(node.EntryId).Folders)
                    {
                        // Cancellation is checked before each child folder, so at most the folder
                        // already being built is still posted after OK or Cancel.
                        if (this.cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        OutlookTreeNode subNode = this.CreateNode(folder.EntryID);
                        // On the background task CheckAccess is false, so every child is posted to
                        // the UI thread with BeginInvoke, in enumeration order.
                        if (!treeViewItem.CheckAccess())
                        {
                            treeViewItem.Items.Dispatcher.BeginInvoke(new Action(() => node.OutlookTreeNodes.Add(subNode)));
                        }
                    }
                });
            }
            catch (ArgumentNullException)
            {

            }
        }
        #endregion
    }
}
