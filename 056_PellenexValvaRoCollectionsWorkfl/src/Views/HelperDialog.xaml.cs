using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.Collections.Workflow.Views
{
    public partial class HelperDialog : PellenexWindow
    {
        public HelperDialog()
        {
            this.InitializeComponent();
        }
    }
}
