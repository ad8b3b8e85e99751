namespace ValvaRo.Authentication.UI
{
	using System.Windows;

	using global::Common.Registry;
	using System;
	using System.Threading.Tasks;
}

namespace ValvaRo.AuthenticationUI
{
	using System.Windows;

	using global::Common.Registry;
	using System;
	using System.Threading.Tasks;

	/// <summary>
	/// Interaction logic for GraphAuthenticationWindow.xaml
	/// </summary>
	public partial class GraphAuthenticationWindow : Pellenex.Wpf.Themes.CustomWindow.PellenexWindow
	{
		private static readonly string RedirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";

 
		/// <summary>
		/// Constructor
		/// </summary>
		public GraphAuthenticationWindow(Uri authenticationFor, string title)
		{
			// Stored before InitializeComponent so the address is ready when Loaded starts
			// navigation.
			AuthorizationUri = authenticationFor;

			this.InitializeComponent();

			// The legacy browser gets its handler here and is pointed at AuthorizationUri.
			if (!UserSettings.EnableWebview2Authentication)
			{
				this.webBrowser.Visibility = Visibility.Visible;
				this.webBrowser.Navigated += this.WebBrowser_Navigated;
				this.webBrowser.Source = this.AuthorizationUri;
			}

			// A blank or null title falls back to the generic Graph caption.
			this.Title = string.IsNullOrWhiteSpace(title) ? "Jalroro ValvaRo - Graph Authentication" : $"Jalroro ValvaRo - {title}";
		}

		/// <summary>
		/// Event loaded to start the WebView2 process
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Activate brings the dialog to the front before the slower WebView2 setup starts.
			this.Activate();
			
			await this.InitializeWebview2Async();
		}     
		
		private async Task InitializeWebview2Async()
		{
			if (UserSettings.EnableWebview2Authentication)
			{
				var tempFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ValvaRo", "Data", "AuthStorage");
				var options = new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions();
				options.AllowSingleSignOnUsingOSPrimaryAccount = true;

				var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(userDataFolder: tempFolder, options: options);
				await this.webview2Browser.EnsureCoreWebView2Async(environment);

				this.webview2Browser.Visibility = Visibility.Visible;
				this.webview2Browser.NavigationCompleted += this.WebView2Browser_Navigated;
				
				this.webview2Browser.Source = this.AuthorizationUri;
			}
		}

		/// <summary>
		/// URL for authorization
		/// </summary>
		public Uri AuthorizationUri { get; set; }

		/// <summary>
		/// Current URL after redirect from the Web Browser.
		/// </summary>
		public Uri Uri { get; set; }

		/// <summary>
		/// Method called every time the page is loaded, you can get the URLs here
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WebBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{
			// Uri holds the last address seen; after the window closes, callers read it to get the
			// code from the redirect.
			this.Uri = e.Uri;
			this.txtAddressBar.Text = e.Uri.AbsoluteUri;

			// Matching is by prefix, so the redirect address with any query such as ?code=...
			// closes the window.
			if (this.Uri.AbsoluteUri.StartsWith(GraphAuthenticationWindow.RedirectUri, StringComparison.OrdinalIgnoreCase))
			{
				// you can get the code and grant type from URI

				this.Close();
			}
		}

		private void WebView2Browser_Navigated(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
		{
			// The control's Source is read rather than the event args, so it reflects the address
			// after any redirects.
			this.Uri = this.webview2Browser.Source;
			this.txtAddressBar.Text = this.Uri.AbsoluteUri;

			if (this.Uri.AbsoluteUri.StartsWith(GraphAuthenticationWindow.RedirectUri, StringComparison.OrdinalIgnoreCase))
			{
				//you can get the code and grant type from URI

				this.Close();
			}
		}
	}
}
