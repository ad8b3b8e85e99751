/*
 * Code-behind for the running-processes page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Pellenex.ValvaRo.BackupAndRestore.Views
{
    /// <summary>
    /// Interaction logic for CheckRunningProcessesView.xaml
    /// </summary>
    public partial class CheckRunningProcessesView : UserControl
    {
        public CheckRunningProcessesView()
        {
            InitializeComponent();
        }
    }
}
