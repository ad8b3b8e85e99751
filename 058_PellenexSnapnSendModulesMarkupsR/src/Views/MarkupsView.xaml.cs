/*
 * Code-behind that loads the markups view's XAML and binds it to the MarkupsViewModel passed in.
 */
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Modules.MarkupsRepository.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.Views
{
    /// <summary>
    ///     Interaction logic for MarkupsView.xaml
    /// </summary>
    public partial class MarkupsView : UserControl
    {
        public MarkupsView(MarkupsViewModel markupsVM)
        {
            this.InitializeComponent();

            // Every binding in the XAML resolves against this view model.
            this.DataContext = markupsVM;
        }
    }
}
