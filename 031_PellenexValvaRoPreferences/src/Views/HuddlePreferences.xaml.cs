using System.Windows.Controls;

namespace Pellenex.ValvaRo.Preferences.Views
{
	/// <summary>
	/// Interaction logic for HuddlePreferences.xaml
	/// </summary>
	public partial class HuddlePreferences : UserControl
	{
		public HuddlePreferences()
		{
			// Loads the XAML: a ScrollViewer named scv that scrolls vertically when needed.
			InitializeComponent();
		}
	}
}
