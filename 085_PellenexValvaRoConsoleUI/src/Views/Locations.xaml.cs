using System.Windows.Controls;

namespace Pellenex.ValvaRo.ConsoleUI.Views
{
	/// <summary>
	/// The Locations Monitor.
	/// </summary>
	public sealed partial class Locations : UserControl
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public Locations()
		{
			// Loads the XAML layout. The page has no code-behind logic.
			InitializeComponent();
		}
    }
}
