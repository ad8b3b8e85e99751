/*
 * Runs an OAuth authorization-code sign-in in a dialog, using either the legacy WebBrowser or
 * WebView2 depending on UserSettings.EnableWebview2Authentication. Callers invoke ShowBrowser,
 * which builds the authorize URL from apiUrl, clientId and redirectUri and shows the dialog
 * modally; with WebView2 enabled, navigation instead starts from Window_Loaded once the control's
 * runtime is ready. Both paths inspect each finished navigation for a query key named Code or
 * AuthCode, store its value in TokenRequestCode, set AuthenticationCompleted and close the window,
 * so callers read those two members after the dialog returns.
 */
namespace ValvaRo.Authentication.UI
{
	using System.Windows;
	using System.Linq;
	using System.Web;
	using System;
	using System.Threading.Tasks;

	using global::Common.Registry;

	public partial class HuddleAuthenticationWindow : Pellenex.Wpf.Themes.CustomWindow.PellenexWindow
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public HuddleAuthenticationWindow()
		{
			this.InitializeComponent();

			// Stays false if the user closes the window before a code arrives, which lets callers
			// tell a cancelled sign-in from a finished one.
			this.AuthenticationCompleted = false;
		}

		/// <summary>
		/// Flag that identify that the authentication process has been completed.
		/// </summary>
		public bool AuthenticationCompleted { get; private set; }

		/// <summary>
		/// URL of initial authentication
		/// </summary>
		public string apiUrl = UserSettings.HuddleAuthenticationUrl;

		/// <summary>
		/// ClientID of the Api on the account
		/// </summary>
		public string clientId = UserSettings.HuddleClientId;

		/// <summary>
		/// URL of authentication
		/// </summary>
		public string redirectUri = UserSettings.HuddleRedirectUri;

		/// <summary>
		/// This code will be used by the account for requesting the access token using OAuth2
		/// </summary>
		public string TokenRequestCode = string.Empty;

		/// <summary>
		/// Event loaded to start the WebView2 process
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			await this.InitializeWebview2Async();
		}  
		
		private async Task InitializeWebview2Async()
		{
			if (UserSettings.EnableWebview2Authentication)
			{
				// Same user data folder as the other authentication windows, so WebView2 cookies
				// and sign-in state are shared between them.
				var tempFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ValvaRo", "Data", "AuthStorage");
				var options = new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions();
				options.AllowSingleSignOnUsingOSPrimaryAccount = true;

				var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(userDataFolder: tempFolder, options: options);
				// Must finish before InitializeWebview2Source sets Source, so navigation runs in
				// this environment and folder rather than a default one.
				await this.webview2Browser.EnsureCoreWebView2Async(environment);

				this.InitializeWebview2Source();
			}
		}

		/// <summary>
		/// Navigate to URL and show page
		/// </summary>
		public void ShowBrowser()
		{
			// With apiUrl X, clientId C and redirectUri R this yields
			// X/request?response_type=code&client_id=C&redirect_uri=R, with the values
			// concatenated as they are.
			string authenticationURL = this.apiUrl
				 + "/request?response_type=code" +
				   "&client_id=" + this.clientId +
				   "&redirect_uri=" + this.redirectUri;

			// With WebView2 enabled this method only shows the dialog; navigation is started by
			// InitializeWebview2Async.
			if (!UserSettings.EnableWebview2Authentication)
			{
				this.webBrowser.Visibility = Visibility.Visible;
				this.webBrowser.Navigate(authenticationURL);
				this.txtAddressBar.Text = authenticationURL;
			
				// Fires for every page, including intermediate sign-in pages; only a page whose
				// query carries a non-empty code closes the window.
				this.webBrowser.Navigated += (browserSender, args) =>
				{
					this.txtAddressBar.Text = args.Uri.AbsoluteUri;

					string query = args.Uri.Query;
					if (!string.IsNullOrEmpty(query))
					{
						var parsedQueryString = HttpUtility.ParseQueryString(query);
						string[] allKeys = parsedQueryString.AllKeys;
						if (allKeys != null && allKeys.Length > 0)
						{
							// Case-insensitive and first match wins; null keys from bare query
							// values are skipped. For ?state=1&code=abc the keys are state and
							// code, so the index is 1.
							int codeIndex = allKeys.ToList().FindIndex(a => !string.IsNullOrEmpty(a) && (a.Equals("Code", StringComparison.OrdinalIgnoreCase) || a.Equals("AuthCode", StringComparison.OrdinalIgnoreCase)));
							if (codeIndex >= 0)
							{
								// The positional indexer returns all values for that key joined by
								// commas, so ?code=a&code=b gives "a,b".
								this.TokenRequestCode = parsedQueryString[codeIndex];
								if (!string.IsNullOrEmpty(this.TokenRequestCode))
								{
									this.AuthenticationCompleted = true;
									this.Close();
								}
							}
						}
					}
				};
			}

			// Blocks until Close runs, so TokenRequestCode and AuthenticationCompleted are final
			// once this returns.
			this.ShowDialog();
		}

		/// <summary>
		/// Initialize the WebView2 source.
		/// </summary>
		private void InitializeWebview2Source()
		{
			string authenticationURL = this.apiUrl
				 + "/request?response_type=code" +
				   "&client_id=" + this.clientId +
				   "&redirect_uri=" + this.redirectUri;

			this.webview2Browser.Visibility = Visibility.Visible;
			this.txtAddressBar.Text = authenticationURL;
			
			this.webview2Browser.NavigationCompleted += (browserSender, args) =>
			{
				// NavigationCompleted arguments carry no address, so the URI is read from the
				// control's Source instead.
				var sourceUri = this.webview2Browser.Source;
				this.txtAddressBar.Text = sourceUri.AbsoluteUri;

				string query = sourceUri.Query;
				if (!string.IsNullOrEmpty(query))
				{
					var parsedQueryString = HttpUtility.ParseQueryString(query);
					string[] allKeys = parsedQueryString.AllKeys;
					if (allKeys != null && allKeys.Length > 0)
					{
						int codeIndex = allKeys.ToList().FindIndex(a => !string.IsNullOrEmpty(a) && (a.Equals("Code", StringComparison.OrdinalIgnoreCase) || a.Equals("AuthCode", StringComparison.OrdinalIgnoreCase)));
						if (codeIndex >= 0)
						{
							this.TokenRequestCode = parsedQueryString[codeIndex];
							if (!string.IsNullOrEmpty(this.TokenRequestCode))
							{
								this.AuthenticationCompleted = true;
								this.Close();
							}
						}
					}
				}
			};

			// The handler is attached above, before this assignment starts navigation, so the
			// first completed page is also checked.
			this.webview2Browser.Source = new Uri(authenticationURL);

		}		
	}
}
