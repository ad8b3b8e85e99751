/*
 * Code-behind for FixedText; the constructor just loads the XAML markup.
 */
using System.Windows;
using Pellenex.ValvaRo.Preferences.ViewModels;

namespace Pellenex.ValvaRo.Preferences.Views
{
    public partial class FixedText
    {
        public FixedText()
        {
            InitializeComponent();
        }

    }
}
