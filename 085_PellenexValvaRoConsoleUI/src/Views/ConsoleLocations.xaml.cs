using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.ConsoleUI.Views
{
    /// <summary>
    /// Window listing the filing locations.
    /// </summary>
    public partial class ConsoleLocations : PellenexWindow
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ConsoleLocations()
        {
            // Loads the XAML layout; the window has no further logic.
            InitializeComponent();
        }
    }
}
