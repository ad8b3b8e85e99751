/*
 * View model for a modal picker that lets the user browse organisations, projects and folders from
 * the Synergy web API and return the chosen folder's path. Construction authenticates, then loads
 * the organisations into a list shown through ItemsTreeView, each with an empty placeholder child
 * so the tree shows an expand arrow. Expanding a node fetches its projects or folders in the
 * background and swaps them in on the UI thread. The access token got at startup is shared by
 * every later request. Choosing a folder stores its FullPath in SynergyLocationPath and closes the
 * window with a true dialog result.
 */
using ValvaRo.Authentication;
using Newtonsoft.Json.Linq;
using Pellenex.Wpf;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;

namespace ValvaRo.SynergyLocationsBrowser
{
    public class MainWindowViewModel : BindableObject
    {
        /// <summary>
        /// Set by ItemSelectedCommand from the tree's current selection, and read by
        /// SelectLocationCommand and SelectLocation.
        /// </summary>
        SynergyLocation selectedItem;
        ListCollectionView itemsTreeView;
        /// <summary>
        /// Holds only the root organisation nodes; deeper levels live in each node's Children.
        /// </summary>
        readonly List<SynergyLocation> itemsList = new List<SynergyLocation>();
        /// <summary>
        /// Filled by Authenticate in ConstructView; stays empty if authentication fails.
        /// </summary>
        private string AccessToken = string.Empty;
        /// <summary>
        /// Read once when the type initialises; every request URL starts with this base.
        /// </summary>
        private static readonly string apiURL = global::Common.Registry.UserSettings.SynergyAPIBaseUrl;

        #region Constructor

        public MainWindowViewModel()
        {
            // ConstructView is async void and is not awaited, so the constructor returns before
            // the organisations arrive; the tree fills when ItemsTreeView is later set.
            ConstructView();
        }

        #endregion Constructor

        #region Command

        public ICommand SelectLocationCommand
        {
            get
            {
                // A new command is built on each get. CanExecute accepts only a selected Folder
                // with a non-empty name, so organisations, projects and placeholder items (empty
                // name) cannot be chosen.
                return new RelayCommand<object>(SelectLocation,
                    parameter => (this.selectedItem != null
                        && this.selectedItem.LocationType == LocationType.Folder
                        && !string.IsNullOrEmpty(this.selectedItem.Name))
                    );
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                // The parameter is expected to be the dialog Window; clearing the path makes
                // Manager.Show return an empty string on cancel.
                return new RelayCommand<object>((paramter) =>
                {
                    SynergyLocationPath = string.Empty;
                    (paramter as Window).DialogResult = false;
                    (paramter as Window).Close();
                });
            }
        }
        #endregion Command

        #region Public Properties
        /// <summary>
        /// Read by Manager.Show after the dialog closes; it stays null if the window is closed
        /// without either command running.
        /// </summary>
        public string SynergyLocationPath { get; private set; }
        #endregion Public Properties

        #region Private Methods

        private void SelectLocation(object obj)
        {
            // Relies on the CanExecute check having ensured that selectedItem is a named folder.
            this.SynergyLocationPath = this.selectedItem.FullPath;
            (obj as Window).DialogResult = true;
            (obj as Window).Close();
        }

        private async void ConstructView()
        {
            // On failure the user is told and ItemsTreeView stays null, so the tree is empty.
            if (!Authenticate(out this.AccessToken))
            {
                _ = MessageBox.Show("Authenication not successful. Please try again", "ValvaRo", MessageBoxButton.OK);
                return;
            }

            this.itemsList.Clear();

            //Get Organisations
            JArray orgs;
            try
            {
                // Only JSON reading errors are caught; a body that is valid JSON but not an array
                // also fails here with that exception.
                orgs = JArray.Parse(await GetOrganisations(this.AccessToken));
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                _ = MessageBox.Show("Organisations could not be loaded. Please try again", "ValvaRo", MessageBoxButton.OK);
                return;
            }

            foreach (var orgToken in orgs)
            {
                // The organisation name serves as both Name and FullPath, so every path below
                // starts with it; slug is kept for building later URLs.
                var org = (JObject)orgToken;
                //Populate with organisations only. Projects will be loaded on expansion.
                string slug = org["slug"].ToString();
                string id = org["id"].ToString();
                string name = org["name"].ToString();
                var locationOrg = new SynergyLocation(slug, name, name, id, LocationType.Organisation);
                //Add projects dummy item for expand button
                locationOrg.Children.Add(new SynergyLocation(string.Empty, string.Empty, string.Empty, string.Empty, LocationType.Project));
                this.itemsList.Add(locationOrg);
            }

            // Built only after the list is complete; the setter raises the change that makes the
            // bound tree show the organisations.
            this.ItemsTreeView = new ListCollectionView(this.itemsList);
        }

        /// <summary>
        /// Returns the raw response body without checking the status code; ExpandTreeNode parses it
        /// and reads its "data" array. contactId and staffId are sent as the literal text "null".
        /// </summary>
        public async Task<string> GetFolders(string slug, string projectId)
        {
            var accessToken = this.AccessToken;

            // A new client is created and disposed for each call.
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("access-token", accessToken);
                var resourceAddress = $"{apiURL}/api/v2/organisation/{slug}/Documents/GetFolders?projectId={projectId}&contactId=null&staffId=null";
                var orgResponse = await client.GetAsync(resourceAddress);
                return await orgResponse.Content.ReadAsStringAsync();
            }
        }

        public async Task<string> GetOrganisations(string accessToken)
        {
            // Sets the allowed TLS versions process-wide before the request; GetFolders does not
            // set it and runs after GetOrganisations has.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("access-token", accessToken);

                var resourceAddress = $"{apiURL}/api/v2/profile/GetActiveOrganisations";
                var orgResponse = await client.GetAsync(resourceAddress);
                return await orgResponse.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Collects every project of an organisation by following the server's paging. The first
        /// request sends page=0 and pageSize=-1; after each reply the next request uses
        /// currentPage+1 and the pageSize the server returned. For example, a reply with
        /// currentPage 0, hasNext true and pageSize 50 leads to page=1&amp;pageSize=50, and the
        /// loop stops at the first reply whose hasNext is false.
        /// </summary>
        public async Task<JArray> GetProjects(string slug)
        {
            var accessToken = this.AccessToken;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("access-token", accessToken);

                var loopThroughPages = true;
                var pageNumber = 0;
                var pageSize = -1;
                var projects = new JArray();

                while (loopThroughPages)
                {
                    var parameters = $"page={pageNumber}&pageSize={pageSize}";

                    var url = $"{apiURL}/api/v2/organisation/{slug}/projects/Index?{parameters}";
                    var orgResponse = await client.GetAsync(url);
                    var rsponse = JObject.Parse(await orgResponse.Content.ReadAsStringAsync());
                    // The reply must contain an "items" array; each entry is appended unchanged.
                    var items = rsponse["items"] as JArray;
                    foreach (var item in items)
                    {
                        projects.Add(item);
                    }

                    var pageNum = Convert.ToInt32(rsponse["currentPage"]);
                    loopThroughPages = Convert.ToBoolean(rsponse["hasNext"]);
                    pageSize = Convert.ToInt32(rsponse["pageSize"]);
                    if (loopThroughPages)
                    {
                        pageNumber = pageNum + 1;
                    }
                }

                return projects;
            }
        }

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// Raises the change notification only when a different view instance is assigned.
        /// </summary>
        public ListCollectionView ItemsTreeView
        {
            get { return this.itemsTreeView; }
            private set
            {
                if (this.ItemsTreeView != value)
                {
                    this.itemsTreeView = value;
                    this.RaisePropertyChanged("ItemsTreeView");
                }
            }
        }

        #endregion Public Properties

        #region Commands

        /// <summary>
        /// Expects a mouse event whose Source is the TreeView; selectedItem becomes null if the
        /// selection is not a SynergyLocation.
        /// </summary>
        public ICommand ItemSelectedCommand
        {
            get
            {
                return new RelayCommand<MouseButtonEventArgs>((eve) =>
                {
                    var source = eve.Source as TreeView;
                    this.selectedItem = source.SelectedItem as SynergyLocation;
                });
            }
        }

        /// <summary>
        /// OriginalSource is the TreeViewItem actually expanded, which may be nested deep below the
        /// item the handler is attached to.
        /// </summary>
        public ICommand ItemExpandedCommand
        {
            get
            {
                return new RelayCommand<RoutedEventArgs>((eve) =>
                {
                    var source = eve.OriginalSource as TreeViewItem;
                    ExpandNode(source);
                });
            }
        }
        #endregion Commands

        #region Expanding Tree Nodes

        /// <summary>
        /// A node with an empty Id is a placeholder and is only emptied; no request is made for it.
        /// </summary>
        private void ExpandNode(TreeViewItem treeViewItem)
        {
            var node = treeViewItem.Header as SynergyLocation;

            if (string.IsNullOrEmpty(node.Id))
            {
                node.Children.Clear();
                return;
            }

            // The fetch runs on a pool thread, so .Result blocks that thread rather than the UI.
            // The children are then changed through the dispatcher, because the
            // ObservableCollection bound to the tree must be changed on the UI thread.
            Task.Factory.StartNew(() =>
            {
                var nodes = ExpandTreeNode(node).Result;
                treeViewItem.Items.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Clearing removes the placeholder and any earlier children, so each expansion
                    // rebuilds the level.
                    node.Children.Clear();
                    foreach (var child in nodes)
                    {
                        //If it has no children, add a dummy item for the expand button
                        if (child.Children.Count <= 0)
                        {
                            // Gives every childless node a placeholder so it shows an expand
                            // arrow. Expanding a leaf folder later returns no real children, and
                            // the arrow then disappears.
                            child.Children.Add(new SynergyLocation(string.Empty, string.Empty, string.Empty, string.Empty, LocationType.Folder));
                        }
                        node.Children.Add(child);
                    }
                }));
            });
        }

        /// <summary>
        /// Organisations fetch all their projects, and projects fetch their whole folder tree at
        /// once. Folders make no request: they return their already loaded children, without
        /// placeholders.
        /// </summary>
        private async Task<List<SynergyLocation>> ExpandTreeNode(object obj)
        {
            var loc = obj as SynergyLocation;

            var locations = new List<SynergyLocation>();

            if (loc.LocationType == LocationType.Organisation)
            {
                var projects = await GetProjects(loc.Slug);
                foreach (var proj in projects)
                {
                    string id = proj["id"].ToString();
                    string name = proj["name"].ToString();
                    // The verbatim literal is quote, backslash, quote, so a parent path Org and a
                    // project name Plans give Org"\"Plans.
                    string nodeFullPath = loc.FullPath + @"""\""" + name;
                    var projNode = new SynergyLocation(loc.Slug, name, nodeFullPath, id, LocationType.Project);
                    locations.Add(projNode);
                }
            }
            else if (loc.LocationType == LocationType.Project)
            {
                var folders = await GetFolders(loc.Slug, loc.Id);

                // The reply must be an object whose "data" holds the top-level folders.
                foreach (var folder in JObject.Parse(folders)["data"])
                {
                    string id = folder["id"].ToString();
                    string name = folder["name"].ToString();
                    string nodeFullPath = loc.FullPath + @"""\""" + name;
                    var folderNode = new SynergyLocation(loc.Slug, name, nodeFullPath, id, LocationType.Folder);
                    var childFolders = folder["children"];

                    // Builds the whole subtree below this folder now, which is why folder
                    // expansion needs no further request.
                    AddChildFolders(folderNode, childFolders);

                    locations.Add(folderNode);
                }
            }
            else if (loc.LocationType == LocationType.Folder)
            {
                foreach (var child in loc.Children)
                {
                    if (!string.IsNullOrEmpty(child.Id))
                        locations.Add(child);
                }
            }
            return locations;
        }

        /// <summary>
        /// Recurses as deep as the JSON nesting, extending the path by one name at each level. Each
        /// folder entry is expected to carry a "children" collection, which may be empty.
        /// </summary>
        private static void AddChildFolders(SynergyLocation location, JToken folders)
        {
            foreach (var folder in folders)
            {
                string id = folder["id"].ToString();
                string name = folder["name"].ToString();
                string nodeFullPath = location.FullPath + @"""\""" + name;
                var folderNode = new SynergyLocation(location.Slug, name, nodeFullPath, id, LocationType.Folder);
                var childFolders = folder["children"];

                AddChildFolders(folderNode, childFolders);

                location.Children.Add(folderNode);
            }
        }
        #endregion Expabding Tree Nodes

        /// <summary>
        /// Asks the shared authentication provider for the Synergy credentials. On success the
        /// token JSON is parsed and its "accessToken" value returned; otherwise token is empty and
        /// the result is false.
        /// </summary>
        private static bool Authenticate(out string token)
        {
            string appName = @"Synergy";
            string providerName = @"synergy";

            IAuthenticationInfo info = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(appName, providerName);
            var authenticaionStatus = info.Status == AuthenticationInfoStatus.Successful;
            if (authenticaionStatus)
            {
                var json = JObject.Parse(info.AuthenticationTokenAsString);
                token = json["accessToken"].ToString();
                return authenticaionStatus;
            }
            token = string.Empty;
            return authenticaionStatus;
        }
    }
}
