using Pellenex.Wpf.Themes.CustomWindow;

namespace ValvaRo.LocationsStatus.Utilities
{

    public partial class OutlookBrowser : PellenexWindow
    {
        /// <summary>
        /// The dialog's DataContext is expected to be an OutlookBrowserViewModel set by the caller.
        /// </summary>
        public OutlookBrowser()
        {
            this.InitializeComponent();
        }
    }
}
