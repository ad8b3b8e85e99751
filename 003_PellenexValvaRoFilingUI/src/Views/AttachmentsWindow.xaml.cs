namespace Pellenex.ValvaRo.FilingUI.Views
{
    using Pellenex.Wpf.Themes.CustomWindow;

    /// <summary>
    /// Interaction logic for AttachmentsWindow.xaml
    /// </summary>
    public partial class AttachmentsWindow : PellenexWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentsWindow"/> class.
        /// </summary>
        public AttachmentsWindow()
        {
        }
    }
}
