using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.Collections.Workflow.Views
{
    public partial class CrashMessageBox : PellenexWindow
    {
        public CrashMessageBox()
        {
            this.InitializeComponent();
        }
    }
}
