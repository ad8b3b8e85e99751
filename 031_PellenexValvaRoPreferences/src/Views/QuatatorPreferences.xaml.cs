using System.Windows.Controls;

namespace Pellenex.ValvaRo.Preferences.Views
{
	/// <summary>
	/// Interaction logic for QuatatorPreferences.xaml
	/// </summary>
	public partial class QuatatorPreferences : UserControl
	{
		public QuatatorPreferences()
		{
			// Loads the XAML: a ScrollViewer named scv that scrolls vertically when needed.
			InitializeComponent();
		}
	}
}
