/*
 * Code-behind for the LicencingPreferences user control; the constructor loads the XAML and the
 * class adds no further behaviour.
 */
using System.Windows.Controls;
using Pellenex.ValvaRo.Preferences.ViewModels;


namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for LicencingPreferences.xaml
    /// </summary>
    public partial class LicencingPreferences : UserControl
    {
        public LicencingPreferences()
        {
            InitializeComponent();
        }
    }
}
