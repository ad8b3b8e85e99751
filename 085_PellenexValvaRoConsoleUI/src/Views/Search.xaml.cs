using System.Windows.Controls;

namespace Pellenex.ValvaRo.ConsoleUI.Views
{
    /// <summary>
    /// The search page.
    /// </summary>
    public sealed partial class Search : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Search()
        {
            // Loads the XAML layout. The page has no code-behind logic.
            InitializeComponent();
        }
    }

}
