using ValvaRo.SharePointSiteCollections.Logger;
using Pellenex.Diagnostics;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ValvaRo.SharePointSiteCollections
{
    /// <summary>
    /// The subsite creation form.
    /// </summary>
    public partial class SubsiteCreationForm
    {
        /// <summary>
        /// Initializes a new instance of the SubsiteCreationForm.
        /// </summary>
        public SubsiteCreationForm()
        {
            InitializeComponent();
            // Fetching the collections fills both static arrays; the dropdown index is later used
            // to pick the matching URL.
            ManageSiteCollection.GetSiteCollections();
            for (int counter = 0; counter < ManageSiteCollection.AddDynamicArray.Length; counter++)
            {
                GetAllSiteCollectionDropDown.Items.Add(ManageSiteCollection.AddDynamicArray[counter]);
            }
        }

        #region Properties
        /// <summary>
        /// Gets the path of folder.
        /// </summary>
        public string FolderPath { get; private set; }

        /// <summary>
        /// Gets the site collection Url.
        /// </summary>
        public string SiteCollectionUrl { get; private set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the Sitecollection name.
        /// </summary>
        public string SiteCollectionName { get; private set; }
        #endregion

        #region Task methods
        /// <summary>
        /// The Task method.
        /// </summary>
        /// <param name="siteTitle">The site tittle.</param>
        /// <param name="subsiteName">The subsite name.</param>
        /// <param name="sitecollectionUrl">The sitecollection url.</param>
        /// <param name="description">The description.</param>
        /// <param name="sitePath">The site path.</param>
        public void SubsiteCreationTask(string siteTitle, string subsiteName, string sitecollectionUrl, string description, string sitePath)
        {
            // The deployment runs on a worker thread, and the empty continuation runs back on the
            // UI context.
            Task.Factory.StartNew(() =>
            {
                ManageSiteCollection.SolutionDeploy(siteTitle, subsiteName, sitecollectionUrl, description, sitePath);
            }).ContinueWith(Task =>
            {
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion

        #region ButtonClick Events
        /// <summary>
        /// Handles the Click event of the create subsite button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CreateSubsite_btnClick(object sender, RoutedEventArgs e)
        {
            int selectedindex = GetAllSiteCollectionDropDown.SelectedIndex;
            // The upper bound check allows an index equal to the array length, which is not a
            // valid URL index.
            if (!(selectedindex >= 0 && selectedindex <= ManageSiteCollection.CollectionUrls.Length))
            {
                SharePointSiteCollectionsLogger.Instance.Log("No Site collection is selected", string.Empty, ReportLevelType.Error);
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Please Choose SiteCollection ", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Information);
                return;
            }

            string collectionUrl = ManageSiteCollection.CollectionUrls[selectedindex];
            if (string.IsNullOrWhiteSpace(SubSiteTitle.Text))
            {
                SharePointSiteCollectionsLogger.Instance.Log("Subsite title is empty", string.Empty, ReportLevelType.Error);
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Please Enter SiteTitle ", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(SubSitePath.Text))
            {
                SharePointSiteCollectionsLogger.Instance.Log("Subsite path is empty", string.Empty, ReportLevelType.Error);
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Please Enter SitePath ", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Information);
                return;
            }

            if (SubSitePath.Text.Contains(" "))
            {
                SharePointSiteCollectionsLogger.Instance.Log("Subsite title has spaces in the path", string.Empty, ReportLevelType.Error);
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("No Space Allowed in SithPath ", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Information);
                return;
            }

            string tittle = SubSiteTitle.Text;
            string siteColName = GetAllSiteCollectionDropDown.Text;
            string desc = textdescription.Text;
            string path = SubSitePath.Text;
            bool status = false;

            try
            {
                // Deployment runs on the UI thread here, so the window is unresponsive until the
                // template install and subsite creation finish.
                ManageSiteCollection.SolutionDeploy(tittle, siteColName, collectionUrl, desc, path);
                // The folder path points at the library list view inside the new subsite, for
                // example "team/ValvaRoLibrary/Forms/AllItems.aspx".
                FolderPath = path + "/ValvaRoLibrary/Forms/AllItems.aspx";
                Description = desc;
                SiteCollectionUrl = collectionUrl;
                SiteCollectionName = siteColName;
                status = true;
            }
            catch (Exception ex)
            {
                SharePointSiteCollectionsLogger.Instance.Log("Unhandled exception in creating subsite", ex, ReportLevelType.Error);
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Unhandled exception in creating subsite: " + ex.Message, "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Information);
            }
            finally
            {
                // Setting the dialog result closes the window both on success and after an error
                // message.
                DialogResult = status;
            }
        }

        /// <summary>
        /// Handles the Click event of the cancel button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Cancel_btnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion
    }
}
