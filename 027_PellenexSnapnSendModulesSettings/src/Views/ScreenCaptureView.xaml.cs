/*
 * The code-behind receives its view model through the constructor and sets it as DataContext. It
 * then forwards the capture control's capture and cancel events to the view model's commands. Both
 * handlers cast DataContext back to ScreenCaptureViewModel, so it must stay that type.
 */
using Pellenex.SnapnSend.Modules.Settings.ViewModel;
using System.Windows;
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
            DataContext = viewModel;
        }

        /**
         * The control's capture and cancel go to the view model's commands
         */
        private void OnCaptureSelection(object sender, RoutedEventArgs e)
        {
            ((ScreenCaptureViewModel)DataContext).CaptureCommand.Execute(scc.CaptureBitmapSource);
        }

        /// <summary>
        /// Null is passed because Cancel_Executed ignores its parameter.
        /// </summary>
        private void OnCancelCapture(object sender, RoutedEventArgs e)
        {
            ((ScreenCaptureViewModel)DataContext).CancelCommand.Execute(null);
        }
    }
}
