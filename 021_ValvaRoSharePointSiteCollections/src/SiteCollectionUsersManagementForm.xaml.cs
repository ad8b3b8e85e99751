/*
 * Lets the user pick a site collection, see its SharePoint groups, list a group's members, and add
 * or remove members. The constructor fills the drop-down from ManageSiteCollection. Choosing a
 * site loads its groups into one grid, and the fetch button loads the current group's users into a
 * second grid and stores the group name in getGroupName. Add and delete then act on that stored
 * name and on the site URL looked up by drop-down index, and reload the user grid afterwards;
 * failures are logged through the shared logger and shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using ValvaRo.SharePointSiteCollections.Logger;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using ValvaRo.SharePointSiteCollections.BusinessLogic;

namespace ValvaRo.SharePointSiteCollections
{
    public partial class SiteCollectionUsersManagementForm : Pellenex.Wpf.Themes.CustomWindow.PellenexWindow
    {

        #region constant

        /// <summary>
        /// Group chosen by the last fetch; add and delete use it rather than the grid's current
        /// row, and a site change resets it to empty.
        /// </summary>
        public string getGroupName = "";

        #endregion

        #region constructor

        /// <summary>
        /// GUI 
        /// </summary>
        public SiteCollectionUsersManagementForm()
        {
            InitializeComponent();

            // GetSiteCollections must run first so AddDynamicArray is filled; items are added in
            // array order, and later handlers look up CollectionUrls by the same index, so both
            // must share one order.
            ManageSiteCollection.GetSiteCollections();
            for (int i = 0; i < ManageSiteCollection.AddDynamicArray.Length; i++)
            {
                GetAllSiteCollectionDropDown.Items.Add(ManageSiteCollection.AddDynamicArray[i]);
            }
        }
        #endregion

        #region method

      
        /// <summary>
        /// Gets the names of all the groups in a site and shows them in the gui.
        /// </summary>
        /// <param name="siteUrl"> url of the site from which to get the groups</param>
        public void GetGroups(string siteUrl)
        {
            try
            {
                CredentialsManager credentialManager = new CredentialsManager(siteUrl);

                using (ClientContext context = credentialManager.GetClientContext())
                {
                    Web web = context.Web;
                    // Title and the site groups are requested together so a single ExecuteQuery
                    // round trip fetches them before enumeration.
                    context.Load(web, w => w.Title, w => w.SiteGroups);
                    context.ExecuteQuery();

                    // Rows are appended, not replaced; the caller clears DataGridForGroups first,
                    // otherwise groups from the previous site would remain.
                    foreach (Group group in web.SiteGroups)
                    {
                        DataGridForGroups.Items.Add(new BusinessLogic.Employee() { EmpName = group.Title });
                    }
                }
            }
            catch (Exception ex)
            {
                SharePointSiteCollectionsLogger.Instance.Log("Unhandled exception in getting groups", ex);
                CustomMessageBox.Show("Unhandled exception in getting groups: " + ex.Message, "ValvaRo");
            }
        }


        /// <summary>
        /// Gets the names of all the users in a group in a site and shows them in gui.
        /// </summary>
        /// <param name="siteUrl"> url of the site from which to get the users</param>
        /// <param name="groupName"> name of the group from which to get the user</param>
        public void GetAllUsers(string siteUrl, string groupName)
        {
            try
            {
                CredentialsManager credentialManager = new CredentialsManager(siteUrl);

                using (ClientContext context = credentialManager.GetClientContext())
                {
                    GroupCollection groupCollection = context.Web.SiteGroups;
                    // GetByName only builds a request; the group is resolved at ExecuteQuery, so
                    // an unknown name fails there and reaches the catch below.
                    Microsoft.SharePoint.Client.Group group = context.Web.SiteGroups.GetByName(groupName);
                    context.Load(group.Users);
                    context.ExecuteQuery();

                    // Appends one row per member; every caller clears DataGridForUsers before
                    // calling, so the list is not duplicated.
                    foreach (User userInfo in group.Users)
                    {
                        DataGridForUsers.Items.Add(new Users() { username = userInfo.Title });
                    }
                }
            }
            catch (Exception ex)
            {
                SharePointSiteCollectionsLogger.Instance.Log("Unhandled exception in getting all users", ex);
                CustomMessageBox.Show("Unhandled exception in getting all users: " + ex.Message, "ValvaRo");
            }
        }


        /// <summary>
        /// function called when fetching all user is clicked
        /// </summary>
        public void GetUsers_btnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SharePointSiteCollectionsLogger.Instance.Profile();
                DataGridForUsers.Items.Clear();

                // CurrentItem is null when no group row is current; reading EmpName then throws,
                // and the catch turns that into a logged error and a message.
                Employee a = (Employee)DataGridForGroups.CurrentItem;

                var selected_site_index = GetAllSiteCollectionDropDown.SelectedIndex;
                var get_site_collection = ManageSiteCollection.CollectionUrls[selected_site_index];

                // Stored so that later add and delete calls act on this group even if the grid's
                // current row moves.
                getGroupName = a.EmpName;

                labelUserName.Content = "List of users in the group:" + a.EmpName;
                labelUserNameAdd.Content = "Add user to " + a.EmpName;

                GetAllUsers(get_site_collection, a.EmpName);


            }
            catch (Exception ex)
            {
                SharePointSiteCollectionsLogger.Instance.Log("Unhandled exception in getting users", ex);
                CustomMessageBox.Show("Unhandled exception in getting users: " + ex.Message, "ValvaRo");
            }
        }


        /// <summary>
        /// fuction for deleting the selected user
        /// </summary>
        void DelUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SharePointSiteCollectionsLogger.Instance.Profile();
                Employee a = (Employee)DataGridForGroups.CurrentItem;
                BusinessLogic.Users c = (BusinessLogic.Users)DataGridForUsers.CurrentItem;

                var selected_site_index = GetAllSiteCollectionDropDown.SelectedIndex;
                var get_site_collection = ManageSiteCollection.CollectionUrls[selected_site_index];

                // The group comes from getGroupName, not the current grid row; c is null when no
                // user row is current, and the resulting exception is logged and shown.
                ManageSiteCollectionUsers.DeleteUser(getGroupName, c.username, get_site_collection);

                // Clearing and then calling GetAllUsers reloads the members from the server so the
                // removed one disappears.
                DataGridForUsers.Items.Clear();

                labelUserName.Content = getGroupName + " Users";
                labelUserNameAdd.Content = "Add Users to " + getGroupName;
                GetAllUsers(get_site_collection, getGroupName);
            }
            catch (Exception ex)
            {
                SharePointSiteCollectionsLogger.Instance.Log("Unhandled exception in deleting user", ex);
                CustomMessageBox.Show("Unhandled exception in deleting user: " + ex.Message, "ValvaRo");
            }

        }
        /// <summary>
        /// function to add the given user in the selected item and update the gui
        /// </summary>
        private void AddUser_btnClick(object sender, RoutedEventArgs e)
        {
            SharePointSiteCollectionsLogger.Instance.Profile();
            // Trim makes whitespace-only input count as empty, so nothing is sent to the server in
            // that case.
            if (UserAdd.Text.Trim() == "")
            {
                MessageBox.Show("Please Add User ", "Error", MessageBoxButton.OKCancel, MessageBoxImage.Error);
            }
            else
            {
                try
                {
                    var selected_site_index = GetAllSiteCollectionDropDown.SelectedIndex;
                    var get_site_collection = ManageSiteCollection.CollectionUrls[selected_site_index];
                    // Adds to the group stored by the last fetch; the grid is then cleared and
                    // reloaded to show the new member.
                    ManageSiteCollectionUsers.AddUser(get_site_collection, getGroupName, UserAdd.Text);

                    DataGridForUsers.Items.Clear();
                    GetAllUsers(get_site_collection, getGroupName);
                }
                catch (Exception ex)
                {
                    SharePointSiteCollectionsLogger.Instance.Log("Unhandled exception in adding user", ex);
                    CustomMessageBox.Show("Unhandled exception in adding user: " + ex.Message, "ValvaRo");
                }
            }
        }
        /// <summary>
        /// loads the groups of the selected site collection and clears the user list
        /// </summary>
        private void GetAllSiteCollectionDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first because GetGroups appends the new site's groups.
            DataGridForGroups.Items.Clear();

            var selected_site_index = GetAllSiteCollectionDropDown.SelectedIndex;
            var get_site_collection = ManageSiteCollection.CollectionUrls[selected_site_index];

            GetGroups(get_site_collection);
            // User grid, labels and stored group name are reset because they belonged to the
            // previous site's group.
            DataGridForUsers.Items.Clear();
            labelUserName.Content = "";
            labelUserNameAdd.Content = "";
            getGroupName = "";
        }
        #endregion
    }
}
