/*
 * Code-behind for the themed message window that CollectionsMessageBox shows; the constructor only
 * loads its XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Pellenex.Wpf.Themes;
namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Interaction logic for MessageBoxWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed partial class MessageBoxWindow : Wpf.Themes.CustomWindow.PellenexWindow
    {
        public MessageBoxWindow()
        {
            this.InitializeComponent();
        }
    }
}
