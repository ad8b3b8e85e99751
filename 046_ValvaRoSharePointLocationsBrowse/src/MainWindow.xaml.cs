using Pellenex.Wpf.Themes.CustomWindow;

namespace ValvaRo.SharePointLocationsBrowser
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : PellenexWindow
    {
        /// <summary>
        /// MainWindow constructor
        /// </summary>
        public MainWindow()
        {
            // The dialog's behaviour lives in the bound view model, which the caller sets as
            // DataContext.
            InitializeComponent();
            // A chosen location closes the dialog with a positive result.
            DataContextChanged += (sender, e) =>
            {
                MainWindowViewModel viewModel = e.NewValue as MainWindowViewModel;
                if (viewModel != null)
                {
                    viewModel.RequestClose += (source, args) => DialogResult = true;
                }
            };
        }
    }
}
