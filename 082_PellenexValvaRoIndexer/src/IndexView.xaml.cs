namespace Pellenex.ValvaRo.Indexer
{
	using System.Globalization;
	using System.Windows.Markup;
	using Pellenex.Wpf.Themes.CustomWindow;

	/// <summary>
	/// Interaction logic for IndexView.xaml
	/// </summary>
	public partial class IndexView : PellenexWindow
	{
		/// <summary>
		/// Initialises a new instance of the
		/// <see cref="IndexView"/>
		/// class.
		/// </summary>
		public IndexView()
		{
			// Set before InitializeComponent so bound values use the current culture, not WPF's
			// en-US default.
			this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
			this.InitializeComponent();
		}
	}
}
