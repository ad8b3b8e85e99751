/*
 * Code-behind for the ViewPointPreferences user control, whose constructor does no more than load
 * the XAML.
 */
using System.Windows.Controls;

namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for ViewPointPreferences.xaml
    /// </summary>
    public partial class ViewPointPreferences : UserControl
    {
        public ViewPointPreferences()
        {
            InitializeComponent();
        }
    }
}
