/*
 * Themed PellenexWindow code-behind whose constructor only loads the XAML-defined layout and adds
 * nothing else.
 */
using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Interaction logic for NewCollectionBrowser.xaml
    /// </summary>
    public partial class NewCollectionBrowser : PellenexWindow
    {
        public NewCollectionBrowser()
        {
            this.InitializeComponent();
        }
    }
}
