using System.Windows.Controls;

namespace Pellenex.ValvaRo.Preferences.Views
{
	/// <summary>
	/// Interaction logic for AdvancedFilingPreferences.xaml
	/// </summary>
	public partial class AdvancedFilingPreferences : UserControl
	{
		public AdvancedFilingPreferences()
		{
			// Loads the XAML, which holds only an empty Grid.
			InitializeComponent();
		}
	}
}
