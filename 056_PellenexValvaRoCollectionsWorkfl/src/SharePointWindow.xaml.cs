/*
 * Code-behind for a themed window based on PellenexWindow; its constructor only loads the XAML
 * markup.
 */
using Pellenex.Wpf.Themes;
using System.Diagnostics.CodeAnalysis;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Interaction logic for SharePointWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class SharePointWindow : Wpf.Themes.CustomWindow.PellenexWindow
    {
        public SharePointWindow()
        {
            InitializeComponent();
        }
    }
}
