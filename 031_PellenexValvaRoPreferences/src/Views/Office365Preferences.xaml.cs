/*
 * Code-behind for the Office365Preferences user control, whose constructor only loads the
 * XAML-defined content.
 */
using System.Windows.Controls;

namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for Office365Preferences.xaml
    /// </summary>
    public partial class Office365Preferences : UserControl
    {
        public Office365Preferences()
        {
            InitializeComponent();
        }

    }
}
