using System.Windows.Controls;

namespace Pellenex.ValvaRo.Preferences.Views
{
	/// <summary>
	/// Interaction logic for DropFolders.xaml
	/// </summary>
	public partial class DropFolders : UserControl
	{
		public DropFolders()
		{
			// Loads the XAML, which holds only an empty Grid.
			InitializeComponent();
		}
	}
}
