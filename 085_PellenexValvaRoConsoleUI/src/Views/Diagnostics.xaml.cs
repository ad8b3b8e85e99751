using System.Windows.Controls;

namespace Pellenex.ValvaRo.ConsoleUI.Views
{
	/// <summary>
	/// The diagnostics page.
	/// </summary>
	public sealed partial class Diagnostics : UserControl
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public Diagnostics()
		{
			// Loads the XAML layout. The page has no code-behind logic.
			InitializeComponent();
		}
	}
}
