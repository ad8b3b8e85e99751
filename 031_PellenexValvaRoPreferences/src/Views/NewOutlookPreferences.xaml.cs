/*
 * Code-behind for the NewOutlookPreferences user control; a hyperlink click handler passes the
 * help topic key "learn_more_about_now_mode" to Common.Menu.Invoke.OpenHelpTopicLink.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Menu;

namespace Pellenex.ValvaRo.Preferences.Views
{
    public partial class NewOutlookPreferences : UserControl
    {
        public NewOutlookPreferences()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Common.Menu.Invoke.OpenHelpTopicLink("learn_more_about_now_mode");
        }
    }
}
