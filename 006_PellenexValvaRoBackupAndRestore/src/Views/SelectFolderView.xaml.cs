using System.Windows.Controls;

namespace Pellenex.ValvaRo.BackupAndRestore.Views
{
    /// <summary>
    /// Interaction logic for SelectFolderView.xaml
    /// </summary>
    public partial class SelectFolderView : UserControl
    {
        public SelectFolderView()
        {
            // There is no logic here. The layout and named controls live in the XAML.
            InitializeComponent();
        }
    }
}
