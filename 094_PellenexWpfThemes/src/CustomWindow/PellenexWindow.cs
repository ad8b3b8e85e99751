using System.Windows;

namespace Pellenex.Wpf.Themes.CustomWindow
{
    /// <summary>
    /// Base class of the product's windows.
    /// </summary>
    public class PellenexWindow : Window
    {
    }
}
