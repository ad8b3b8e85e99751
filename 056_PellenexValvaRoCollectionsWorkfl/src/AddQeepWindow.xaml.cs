using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Interaction logic for QeepWindow.xaml
    /// </summary>
    public partial class QeepWindow : PellenexWindow
    {
        public QeepWindow()
        {
            // Loads the XAML for the add web collection window before its bindings are used.
            this.InitializeComponent();
        }
    }
}
