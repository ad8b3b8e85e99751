/*
 * Code-behind for the UpdatesPreferences user control, whose constructor does no more than load
 * the XAML.
 */
using System.Windows.Controls;


namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for UpdatesPreferences.xaml
    /// </summary>
    public partial class UpdatesPreferences : UserControl
    {
        public UpdatesPreferences()
        {
            InitializeComponent();
        }
    }
}
