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
        }
    }
}
