/*
 * Code-behind for the ProcorePreferences user control; its only work is loading the XAML in the
 * constructor.
 */
using System.Windows.Controls;



namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for ProcorePreferences.xaml
    /// </summary>
    public partial class ProcorePreferences : UserControl
    {
        public ProcorePreferences()
        {
            InitializeComponent();
        }
    }
}
