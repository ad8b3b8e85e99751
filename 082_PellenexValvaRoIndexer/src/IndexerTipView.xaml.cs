namespace Pellenex.ValvaRo.Indexer
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Markup;

	/// <summary>
	/// Provides a view of the tip window.
	/// </summary>
	public sealed partial class IndexerTipView : Window
	{
		/// <summary>
		/// Initialises a new instance of the
		/// <see cref="IndexerTipView"/>
		/// class.
		/// </summary>
		public IndexerTipView()
		{
			// Set before InitializeComponent so bindings format numbers and dates in the user's
			// culture, not WPF's default en-US.
			this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
			this.InitializeComponent();
		}

		/// <summary>
		/// Handle the window being deactivated: hide the window.
		/// </summary>
		/// <param name="e">
		/// The event arguments for the event.
		/// </param>
		protected override void OnDeactivated(EventArgs e)
		{
			base.OnDeactivated(e);

			// Hide the window...
			this.Hide();
			// The window stays minimised, so a later Show brings it back minimised unless it is
			// restored.
			this.WindowState = WindowState.Minimized;
		}

	}
}
