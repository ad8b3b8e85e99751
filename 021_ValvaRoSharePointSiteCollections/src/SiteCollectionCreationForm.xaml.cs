using ValvaRo.SharePointSiteCollections.Logger;
using Pellenex.Diagnostics;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ValvaRo.SharePointSiteCollections
{
    /// <summary>
    /// The Site collection creation form.
    /// </summary>
    public partial class SiteCollectionCreationForm
    {
        /// <summary>
        /// Initializes a new instance of the SiteCollectionCreationForm.
        /// </summary>
        public SiteCollectionCreationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adding tasks for site creation.
        /// </summary>
        /// <param name="siteTitle">The site title.</param>
        /// <param name="sitePath">The site path.</param>
        /// <param name="userName">The user name.</param>
        /// <returns>The task.</returns>
        public Task SiteCollectionCreationTask(string siteTitle, string sitePath, string userName)
        {
            // The returned task completes after the empty continuation has run on the UI context.
            return Task.Factory.StartNew(() =>
            {
                ManageSiteCollection.CreateSiteCollection(siteTitle, sitePath, userName);
            }).ContinueWith(Task =>
            {
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #region Properties
        /// <summary>
        /// Gets the site collection URL.
        /// </summary>
        public string SiteCollectionUrl { get; private set; }

        /// <summary>
        /// Gets the Sitecollection name.
        /// </summary>
        public string SiteCollectionName { get; private set; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string UserName { get; private set; }
        #endregion

        #region Event Click
        /// <summary>
        /// Clicks on site collection creation.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CreateSiteCollection_btnClick(object sender, RoutedEventArgs e)
        {
            SharePointSiteCollectionsLogger.Instance.Profile();
            if (string.IsNullOrWhiteSpace(SiteCollectionTitle.Text))
            {
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Please Enter Site collection title ", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(SiteCollectionPath.Text))
            {
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Please Enter Site collection path ", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(SiteCollectionUserName.Text))
            {
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Please enter UserName ", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Warning);
                return;
            }

            string title = SiteCollectionTitle.Text;
            string owner = SiteCollectionUserName.Text;
            string path = SiteCollectionPath.Text;
            bool status = false;

            try
            {
                // Creation blocks here until the polling loop reports the site collection as
                // complete.
                ManageSiteCollection.CreateSiteCollection(title, path, owner);
                // This URL is rebuilt the same way CreateSiteCollection builds it, so both must
                // change together.
                SiteCollectionUrl = ReadCofig.hostSiteCollectionURL + "/sites/" + path;
                SiteCollectionName = title;
                UserName = owner;
                status = true;
            }
            catch (Exception ex)
            {
                SharePointSiteCollectionsLogger.Instance.Log("Unhandled exception in creating site collection", ex, ReportLevelType.Error);
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Error creating in site collection: " + ex.Message, "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Information);
            }
            finally
            {
                // The window closes even after a failed creation, returning false to the caller.
                DialogResult = status;
            }
        }

        /// <summary>
        /// Handles the Click event of the close button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Close_btnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion
    }
}
