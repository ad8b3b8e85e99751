/*
 * Themed PellenexWindow code-behind whose constructor only loads the XAML-defined layout and adds
 * no logic of its own.
 */
using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Interaction logic for DescriptionModifierWindow.xaml
    /// </summary>
    public sealed partial class DescriptionModifierWindow : PellenexWindow
    {
        public DescriptionModifierWindow()
        {
            InitializeComponent();
        }
    }
}
