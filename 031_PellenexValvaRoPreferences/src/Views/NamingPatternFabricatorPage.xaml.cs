/*
 * Code-behind for the NamingPatternFabricatorPage user control; construction loads the XAML
 * content and nothing else happens here.
 */
using System.Windows.Controls;

namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for NamingPatternFabricatorPage.xaml
    /// </summary>
    public partial class NamingPatternFabricatorPage : UserControl
    {
        public NamingPatternFabricatorPage()
        {
            this.InitializeComponent();
        }
    }
}
