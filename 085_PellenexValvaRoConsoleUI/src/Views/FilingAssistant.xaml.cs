using System.Windows.Controls.Ribbon;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Pellenex.ValvaRo.ConsoleUI.Views
{
    /// <summary>
    /// The Filing Assistant. Which is used to view previously cached item while disconnected
    /// </summary>
    public partial class FilingAssistant : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FilingAssistant()
        {
            // Must precede InitializeComponent so bindings format numbers and dates in the current
            // culture instead of WPF's default en-US.
            this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            InitializeComponent();
        }

        #region removescollapserelatedcontrols from this ribbon

        /// <summary>
        /// This will hide the collapsed toggle button
        /// </summary>
        private void Ribbon_Loaded(object sender, RoutedEventArgs e)
        {
            // Assumes the ribbon's first visual child is a Grid with at least two rows. Another
            // template is left unchanged, and fewer rows would throw.
            if (VisualTreeHelper.GetChild(sender as DependencyObject, 0) is Grid _menuMainGrid)
            {
                _menuMainGrid.RowDefinitions[0].Height = new GridLength(0);
                _menuMainGrid.RowDefinitions[1].Height = new GridLength(0);
            }

        }

        /// <summary>
        /// This will prevent sysmenu being shown on ribbon
        /// </summary>
        private void Ribbon_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops the ribbon's built-in context menu from opening.
            e.Handled = true;
        }

        #endregion


    }
}
