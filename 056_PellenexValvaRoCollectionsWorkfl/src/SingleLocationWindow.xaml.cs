/*
 * Declares the single-location window; its internal constructor only loads its XAML content.
 */
using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    public sealed partial class SingleLocationWindow : PellenexWindow
    {
        internal SingleLocationWindow() => this.InitializeComponent();
    }
}
