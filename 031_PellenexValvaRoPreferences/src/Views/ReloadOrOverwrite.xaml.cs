/*
 * Code-behind for ReloadOrOverwrite, whose constructor does nothing except load the XAML-defined
 * content.
 */
using Pellenex.ValvaRo.Preferences.ViewModels;
using System.Windows;

namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for ReloadOrOverwrite.xaml
    /// </summary>
    public partial class ReloadOrOverwrite
    {
        public ReloadOrOverwrite()
        {
            InitializeComponent();
        }
    }
}
