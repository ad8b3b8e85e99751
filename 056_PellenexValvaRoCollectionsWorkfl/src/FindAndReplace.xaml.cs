using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Interaction logic for FindAndReplace.xaml
    /// </summary>
    public partial class FindAndReplace : PellenexWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FindAndReplace"/> class.
        /// </summary>
        public FindAndReplace()
        {
            // Loads the XAML for the find and replace window.
            this.InitializeComponent();
        }
    }
}
