using System.Windows.Controls;

namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for QeepPreferences.xaml
    /// </summary>
    public partial class QeepPreferences : UserControl
    {
        /// <summary>
        /// Loads the page's markup; this file adds no logic beyond it.
        /// </summary>
        public QeepPreferences()
        {
            InitializeComponent();
        }
    }
}
