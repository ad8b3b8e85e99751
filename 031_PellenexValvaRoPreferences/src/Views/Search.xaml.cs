/*
 * Code-behind for the Search user control; construction only loads its XAML.
 */
using System.Windows.Controls;
using Pellenex.ValvaRo.Preferences.ViewModels;


namespace Pellenex.ValvaRo.Preferences.Views
{
    public partial class Search : UserControl
    {
        public Search()
        {
            InitializeComponent();
        }
    }
}
