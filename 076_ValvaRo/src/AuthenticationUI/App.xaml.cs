namespace ValvaRo.AuthenticationUI
{
	using System.Windows.Controls;
	using Pellenex.Wpf;


	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
		/// <summary>
		/// Startup is driven by StartupUri in App.xaml; the constructor does nothing.
		/// </summary>
		public App()
		{
		}
	}
}
