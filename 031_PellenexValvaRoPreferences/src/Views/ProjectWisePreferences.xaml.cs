/*
 * Code-behind for the ProjectWisePreferences user control; the constructor loads the XAML layout
 * and adds nothing else.
 */
using System.Windows.Controls;



namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for ProjectWisePreferences.xaml
    /// </summary>
    public partial class ProjectWisePreferences : UserControl
    {
        public ProjectWisePreferences()
        {
            InitializeComponent();
        }
    }
}
