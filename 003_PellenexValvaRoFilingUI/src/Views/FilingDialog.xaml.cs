namespace Pellenex.ValvaRo.FilingUI.Views
{
    using Pellenex.Wpf.Themes.CustomWindow;

    /// <summary>
    /// The filing dialog: the locations to file the selected items to, and the filing options.
    /// Its data context is a FilingDialogViewModel.
    /// </summary>
    public partial class FilingDialog : PellenexWindow
    {
        public FilingDialog()
        {
            this.InitializeComponent();
        }
    }
}
