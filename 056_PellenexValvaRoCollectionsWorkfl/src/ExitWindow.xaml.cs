/*
 * Code-behind for the themed exit window based on PellenexWindow; its constructor only loads the
 * XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using Pellenex.Wpf.Themes;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Interaction logic for ExitWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed partial class ExitWindow : Wpf.Themes.CustomWindow.PellenexWindow
    {
        public ExitWindow()
        {
            InitializeComponent();
        }
    }
}
