using System.Windows;

namespace Pellenex.Wpf.Themes.CustomWindow
{
    /// <summary>
    /// Base class of the product's windows.
    /// </summary>
    public class PellenexWindow : Window
    {
        /// <summary>
        /// Whether the window offers maximising; off leaves it resizable only by minimising.
        /// </summary>
        public bool CanMaximize
        {
            get { return this.ResizeMode != ResizeMode.CanMinimize && this.ResizeMode != ResizeMode.NoResize; }
            set { this.ResizeMode = value ? ResizeMode.CanResize : ResizeMode.CanMinimize; }
        }
    }
}
