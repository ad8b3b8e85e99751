/*
 * Main window that acts as a menu for the application's forms. Each button handler creates a new
 * form, shows it, then hides this window instead of closing it, so this window object stays alive
 * while the chosen form is open.
 */
using System.Windows;
using Pellenex.Wpf.Themes.CustomWindow;

namespace ValvaRo.SharePointSiteCollections
{
    /// <summary>
    /// The main view of this application.
    /// </summary>
    public partial class MainWindow : PellenexWindow
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        #endregion
        private void createSiteCollection_btnClick(object sender, RoutedEventArgs e)
        {
            SiteCollectionCreationForm siteCollectionCreationForm = new SiteCollectionCreationForm();
            siteCollectionCreationForm.Show();
            // Hide rather than Close keeps this window and its state in memory so it can be shown
            // again.
            Hide();
        }

        private void createSubSite_btnClick(object sender, RoutedEventArgs e)
        {
            SubsiteCreationForm subsiteCreationForm = new SubsiteCreationForm();
            subsiteCreationForm.Show();
            Hide();
        }

        private void siteCollectionUsersManagement_btnClick(object sender, RoutedEventArgs e)
        {
            SiteCollectionUsersManagementForm siteCollectionUsersManagementForm= new SiteCollectionUsersManagementForm();
            siteCollectionUsersManagementForm.Show();
            Hide();
        }
    }
}
