/*
 * Code-behind for the dialog window; it only loads its XAML layout.
 */
using System.Windows.Controls;
using Pellenex.Wpf.Themes.CustomWindow;

namespace ValvaRo.SynergyLocationsBrowser
{
    public partial class MainWindow : PellenexWindow
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
