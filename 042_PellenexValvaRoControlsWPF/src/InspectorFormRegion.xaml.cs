/*
 * Code-behind for a user control: the constructor loads its markup through InitializeComponent,
 * and Button1_Click shows a fixed message box.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pellenex.ValvaRo.Controls.Wpf
{
    /// <summary>
    /// Interaction logic for InspectorFormRegion.xaml
    /// </summary>
    public partial class InspectorFormRegion : UserControl
    {
        public InspectorFormRegion()
        {
            InitializeComponent();
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Hello...This is WPF control");
        }
    }
}
