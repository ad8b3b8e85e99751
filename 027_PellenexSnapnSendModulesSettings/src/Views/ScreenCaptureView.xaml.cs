using Pellenex.SnapnSend.Modules.Settings.ViewModel;
using System.Windows.Controls;

namespace Pellenex.SnapnSend.Modules.Settings.Views
{
    /**
     * Interaction logic for ScreenCaptureView.xaml
     */
    public partial class ScreenCaptureView : UserControl
    {
        /**
         * Constructor
         */
        public ScreenCaptureView(ScreenCaptureViewModel viewModel)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the injected view model.
            DataContext = viewModel;
        }
    }
}
