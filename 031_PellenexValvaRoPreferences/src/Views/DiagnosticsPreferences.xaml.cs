using System.Windows.Controls;

namespace Pellenex.ValvaRo.Preferences.Views
{
	/// <summary>
	/// Interaction logic for DiagnosticsPreferences.xaml
	/// </summary>
	public partial class DiagnosticsPreferences : UserControl
	{
		public DiagnosticsPreferences()
		{
			// Loads the XAML: a ScrollViewer named scv that scrolls vertically when needed.
			InitializeComponent();
		}
	}
}
