using Pellenex.Wpf.Themes.CustomWindow;


namespace Pellenex.ValvaRo.ConsoleUI.Views
{
    /// <summary>
    /// The diagnostic report window.
    /// </summary>
    public partial class DiagnosticReport : PellenexWindow
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DiagnosticReport()
        {
            // Loads the XAML layout; the window has no further logic.
            InitializeComponent();
        }
    }
}
