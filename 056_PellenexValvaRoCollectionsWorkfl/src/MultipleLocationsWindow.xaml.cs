/*
 * Builds a folder tree that opens level by level, rooted at a folder picked in the base window,
 * and turns the checked folders into filing locations. A path is an Outlook folder when it starts
 * with "Outlook:" and a file-system directory otherwise. SelectedFolder rebuilds the tree through
 * UpdateTree and BuildTree, and BuildChild loads each node's children when it is expanded.
 * Commands bound to the tree view expand nodes, toggle the selected node and check or uncheck its
 * subtree. BuildFilingLocation then walks the nodes from Items and wraps each checked path. The
 * root and selectedItem fields are the state these members share.
 */
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;
using Pellenex.Wpf.Themes.CustomWindow;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    public sealed partial class MultipleLocationsWindow : PellenexWindow
    {
        public MultipleLocationsWindow()
        {
            this.InitializeComponent();
        }
    }

    internal class MultipleLocationsWindowViewModel : LocationWindowViewModel
    {
        /// <summary>
        /// An invisible container node: only its Children are exposed through Items, so the chosen
        /// folder appears as the one top-level node.
        /// </summary>
        private ValvaRo.Collections.Utilities.ViewModel.TreeViewNode root;
        /// <summary>
        /// The node that ExpandFolder, SelectAllCommand and UnSelectAllCommand act on; it is set by
        /// ItemSelectedCommand and by BuildTree.
        /// </summary>
        private ValvaRo.Collections.Utilities.ViewModel.TreeViewNode selectedItem;

        public MultipleLocationsWindowViewModel(Window window, string folder, bool isCollectionReadOnly, ValvaRo.Collections.Utilities.Model.CollectionsManager collections) : base(window, folder, isCollectionReadOnly, collections, true)
        {
        }

        /// <summary>
        /// Each read returns a new copy of the root's children, so changing the returned collection
        /// does not change the tree; it is null until a folder has been chosen.
        /// </summary>
        public ObservableCollection<ValvaRo.Collections.Utilities.ViewModel.TreeViewNode> Items => this.GetRootChildren();

        public ICommand ItemExpandedCommand
        {
            get
            {
                // Each get of the property creates a new command instance.
                return new ValvaRo.Collections.Utilities.RelayCommand<RoutedEventArgs>((eve) =>
                {
                    // The Expanded event bubbles up the tree, so OriginalSource, not Source, is
                    // the item that actually expanded.
                    TreeViewItem viewItem = eve.OriginalSource as TreeViewItem;
                    this.Expand(viewItem);
                });
            }
        }

        public ICommand ItemSelectedCommand
        {
            get
            {
                return new ValvaRo.Collections.Utilities.RelayCommand<MouseButtonEventArgs>((eve) =>
                {
                    TreeView treeView = eve.Source as TreeView;
                    // The tree's SelectedItem is the bound node; the cast yields null when nothing
                    // is selected, and the commands that use SelectedItem then do nothing.
                    this.SelectedItem = treeView.SelectedItem as ValvaRo.Collections.Utilities.ViewModel.TreeViewNode;
                });
            }
        }

        public ICommand ExpandFolder
        {
            get
            {
                return new ValvaRo.Collections.Utilities.RelayCommand<object>((eve) =>
                {
                    CollectionLogger.Instance.Log("Expand folder while adding multiple locations", this.SelectedItem?.Header);
                    TreeView treeView = eve as TreeView;
                    ValvaRo.Collections.Utilities.ViewModel.TreeViewNode selectedNode = this.SelectedItem;
                    if (selectedNode != null)
                    {
                        // An expanded node is collapsed at its own level only, so its descendants
                        // keep their flags; a collapsed node is expanded through its whole
                        // subtree, which reloads every subfolder.
                        if (selectedNode.IsExpanded)
                        {
                            selectedNode.IsExpanded = false;
                        }
                        else
                        {
                            ExpandToEnd(selectedNode);
                        }
                        // Refresh regenerates the tree view's items so that the changed IsExpanded
                        // flags are shown.
                        treeView.Items.Refresh();
                    }
                });
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                return new ValvaRo.Collections.Utilities.RelayCommand<object>((eve) =>
                {
                    TreeView treeView = eve as TreeView;

                    // Checks the selected node and recurses only into expanded nodes, so the
                    // children of a collapsed branch keep their state.
                    this.Select();

                    // The refresh runs only when the command parameter is a TreeView; otherwise
                    // only the nodes change.
                    if (treeView != null)
                    {
                        treeView.Items.Refresh();
                    }

                    CollectionLogger.Instance.Log("Selected all nodes while adding multiple locations", string.Empty);
                });
            }
        }

        public ICommand UnSelectAllCommand
        {
            get
            {
                return new ValvaRo.Collections.Utilities.RelayCommand<object>((eve) =>
                {
                    TreeView treeView = eve as TreeView;

                    // Unlike Select, this unchecks every loaded descendant, whether or not it is
                    // expanded.
                    this.UnSelect();

                    if (treeView != null)
                    {
                        treeView.Items.Refresh();
                    }

                    CollectionLogger.Instance.Log("UnSelected all nodes while adding multiple locations", string.Empty);
                });
            }
        }

        private ValvaRo.Collections.Utilities.ViewModel.TreeViewNode SelectedItem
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

        /// <summary>
        /// Depth-first: Expand reloads a node's children before the loop recurses into them. For
        /// example, with A containing B and B containing C, Expand(A) loads B, then Expand(B) loads
        /// C, then Expand(C) finds nothing.
        /// </summary>
        public void ExpandToEnd(ValvaRo.Collections.Utilities.ViewModel.TreeViewNode node)
        {
            if (node != null)
            {
                Expand(node);
                foreach (ValvaRo.Collections.Utilities.ViewModel.TreeViewNode child in node.Children)
                {
                    this.ExpandToEnd(child);
                }
            }
        }

        public ObservableCollection<ValvaRo.Collections.Utilities.ViewModel.TreeViewNode> GetRootChildren()
        {
            return this.root == null ? null : new ObservableCollection<ValvaRo.Collections.Utilities.ViewModel.TreeViewNode>(this.root.Children);
        }

        /// <summary>
        /// On-demand expansion from the view: the item's Header must be the bound node; otherwise
        /// nothing happens. BuildChild replaces any children loaded before with new nodes.
        /// </summary>
        internal void Expand(TreeViewItem item)
        {
            if (item.Header is ValvaRo.Collections.Utilities.ViewModel.TreeViewNode temp)
            {
                this.BuildChild(temp, temp.Folder);
                temp.IsExpanded = true;
                temp.Initialize();

                CollectionLogger.Instance.Log("Expanding items while adding multiple locations", temp.Folder);
            }
        }

        /// <summary>
        /// The same work as the item overload but without logging; ExpandToEnd uses it, and a null
        /// node is ignored.
        /// </summary>
        internal void Expand(ValvaRo.Collections.Utilities.ViewModel.TreeViewNode node)
        {
            if (node != null)
            {
                this.BuildChild(node, node.Folder);
                node.IsExpanded = true;
                node.Initialize();
            }
        }

        /// <summary>
        /// A browsed folder becomes the top of the tree.
        /// </summary>
        public override void SelectedFolder(global::ValvaRo.LocationsStatus.Utilities.FolderProtocol folder)
        {
            // The base class handles the folder first; the "Folder" notification then lets
            // bindings read the updated value.
            base.SelectedFolder(folder);
            // An empty or null Folder leaves the current tree as it is.
            this.UpdateTree(folder.Folder, folder.EntryId);
            this.RaisePropertyChanged("Folder");
        }

        /// <summary>
        /// Gathers checked paths from each top node, parent before children, and wraps each one
        /// with usage Both and -1. For example, a checked top node with an unchecked child and a
        /// checked grandchild gives [top, grandchild].
        /// </summary>
        protected override ReadOnlyCollection<ValvaRo.Collections.Utilities.Locations.EditableFilingLocation> BuildFilingLocation()
        {
            List<string> buildPath = new List<string>();
            foreach (ValvaRo.Collections.Utilities.ViewModel.TreeViewNode item in this.Items)
            {
                buildPath.AddRange(this.BuildFilingLocation(item));
            }

            var result = new List<ValvaRo.Collections.Utilities.Locations.EditableFilingLocation>();
            foreach (string location in buildPath)
            {
                result.Add(ValvaRo.Collections.Utilities.Locations.EditableFilingLocation.Build(location, ValvaRo.Collections.Utilities.Locations.FilingLocationUsageType.Both, -1));
            }

            return result.AsReadOnly();
        }

        private void BuildChild(ValvaRo.Collections.Utilities.ViewModel.TreeViewNode treeViewNode, string folderPath)
        {
            // The "Outlook:" prefix is matched without regard to case.
            bool isFileSystemFolder = !folderPath.StartsWith("Outlook:", System.StringComparison.OrdinalIgnoreCase);
            // Old children are cleared first, so expanding a node again does not add them twice.
            treeViewNode.ClearChild();

            if (isFileSystemFolder)
            {
                // Add the sub directories
                string[] subDirectories;
                try
                {
                    // Only the immediate subdirectories are read; denied access is logged and
                    // leaves the node with no children.
                    subDirectories = Directory.GetDirectories(folderPath);
                }
                catch (System.UnauthorizedAccessException e)
                {
                    CollectionLogger.Instance.Log("Reading sub folders by Multiple Locations Window", e);
                    subDirectories = new string[0];
                }
                // A default string sort, so child folders appear in order of their full paths.
                System.Array.Sort(subDirectories);
                foreach (string directoryPath in subDirectories)
                {
                    treeViewNode.AddChild(new ValvaRo.Collections.Utilities.ViewModel.TreeViewNode(directoryPath));
                }
            }
            else
            {
                // The node's EntryID is resolved to the live Outlook folder.
                Microsoft.Office.Interop.Outlook.MAPIFolder parent = this.GetParent(treeViewNode.EntryID);
                // Children are added only when the resolved folder's FolderPath matches the node's
                // path with "Outlook:" removed, ignoring case; otherwise the node stays empty.
                if (parent != null && parent.FolderPath.Equals(folderPath.Replace("Outlook:", string.Empty), System.StringComparison.OrdinalIgnoreCase))
                {
                    foreach (Microsoft.Office.Interop.Outlook.MAPIFolder folder in parent.Folders)
                    {
                        try
                        {
                            // Each child gets the prefix plus its FullFolderPath and its own
                            // EntryID, so it can be expanded the same way.
                            string outlookFolder = "Outlook:" + folder.FullFolderPath;
                            treeViewNode.AddChild(new ValvaRo.Collections.Utilities.ViewModel.TreeViewNode(outlookFolder, folder.EntryID));
                        }
                        catch (COMException e)
                        {
                            CollectionLogger.Instance.Log("Adding Outlook location by Multiple Locations Window", e);
                            // A folder that throws a COMException is logged and skipped; the other
                            // folders are still added.
                            continue;
                        }
                    }
                }
            }

            // The node is marked expanded even when no children were found.
            treeViewNode.IsExpanded = true;
        }

        /// <summary>
        /// Opens the Outlook MAPI namespace through a new Application object on every call, and
        /// looks up the folder by entry ID without a store ID.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MAPIFolder GetParent(string entryID)
        {
            var outlookApp = new Microsoft.Office.Interop.Outlook.Application();
            var NS = outlookApp.GetNamespace("MAPI");
            return NS.GetFolderFromID(entryID, System.Type.Missing);
        }

        private List<string> BuildFilingLocation(ValvaRo.Collections.Utilities.ViewModel.TreeViewNode item)
        {
            List<string> buildPath = new List<string>();
            // IsChecked is nullable: only true adds the path, but the children of null or false
            // nodes are still visited.
            if (item.IsChecked.HasValue && item.IsChecked.Value)
            {
                buildPath.Add(item.Folder);
            }

            foreach (ValvaRo.Collections.Utilities.ViewModel.TreeViewNode child in item.Children)
            {
                buildPath.AddRange(this.BuildFilingLocation(child));
            }

            return buildPath;
        }

        private void UpdateTree(string folderPath, string entryID)
        {
            // An empty path leaves the tree, and so Items, unchanged.
            if (!string.IsNullOrEmpty(folderPath))
            {
                this.BuildTree(folderPath, entryID);
                this.root.Initialize();
                // Raising "Items" makes the view read a fresh copy of the new top nodes.
                this.RaisePropertyChanged("Items");
            }
        }

        private void BuildTree(string folderPath, string entryID)
        {
            // A new root replaces the whole previous tree, so earlier checks are discarded.
            this.root = new ValvaRo.Collections.Utilities.ViewModel.TreeViewNode("Root");
            this.root.ClearChild();
            // An entry ID is attached only when one is given; BuildChild uses it to find the
            // Outlook folder.
            if (string.IsNullOrEmpty(entryID))
            {
                this.root.AddChild(new ValvaRo.Collections.Utilities.ViewModel.TreeViewNode(folderPath));
            }
            else
            {
                this.root.AddChild(new ValvaRo.Collections.Utilities.ViewModel.TreeViewNode(folderPath, entryID));
            }

            // The top node is marked selected both in the tree and as SelectedItem, so the
            // commands act on the whole tree until the user picks another node.
            ValvaRo.Collections.Utilities.ViewModel.TreeViewNode currentNode = this.root.Children[0];
            currentNode.IsSelected = true;
            this.SelectedItem = currentNode;

            // Add the sub directories
            this.BuildChild(currentNode, folderPath);
        }

        private void Select()
        {
            if (this.SelectedItem != null)
            {
                this.SelectAll(this.SelectedItem);
            }
        }

        private void SelectAll(ValvaRo.Collections.Utilities.ViewModel.TreeViewNode item)
        {
            // Children of a collapsed node are skipped, even if they were loaded earlier.
            item.IsChecked = true;
            if (item.IsExpanded)
            {
                foreach (ValvaRo.Collections.Utilities.ViewModel.TreeViewNode child in item.Children)
                {
                    this.SelectAll(child);
                }
            }
        }

        private void UnSelect()
        {
            if (this.SelectedItem != null)
            {
                this.UnSelectAll(this.SelectedItem);
            }
        }

        private void UnSelectAll(ValvaRo.Collections.Utilities.ViewModel.TreeViewNode item)
        {
            item.IsChecked = false;
            foreach (ValvaRo.Collections.Utilities.ViewModel.TreeViewNode child in item.Children)
            {
                this.UnSelectAll(child);
            }
        }
    }
}
