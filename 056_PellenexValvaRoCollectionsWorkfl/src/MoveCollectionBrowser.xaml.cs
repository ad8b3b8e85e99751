/*
 * Themed PellenexWindow code-behind whose constructor only loads the XAML-defined layout and adds
 * nothing else.
 */
using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Interaction logic for MoveCollectionBrowser.xaml
    /// </summary>
    public partial class MoveCollectionBrowser : PellenexWindow
    {
        public MoveCollectionBrowser()
        {
            this.InitializeComponent();
        }
    }
}
