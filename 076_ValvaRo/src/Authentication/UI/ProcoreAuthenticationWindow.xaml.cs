namespace ValvaRo.Authentication.UI
{
	using System.Windows;

	using global::Common.Registry;
	using System;
	using System.Threading.Tasks;

	public partial class ProcoreAuthenticationWindow : Pellenex.Wpf.Themes.CustomWindow.PellenexWindow
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ProcoreAuthenticationWindow()
		{
			this.InitializeComponent();

			this.AuthenticationCompleted = false;
		}

		/// <summary>
		/// Flag that identify that the authentication process has been completed.
		/// </summary>
		public bool AuthenticationCompleted { get; private set; }

		/// <summary>
		/// URL of initial authentication
		/// </summary>
		public string apiUrl = UserSettings.ProcoreAuthenticationUrl;

		/// <summary>
		/// ClientID of the Api on the account
		/// </summary>
		public string clientId = UserSettings.ProcoreClientID;

		/// <summary>
		/// URL of authentication
		/// </summary>
		public string redirectUri = "urn:ietf:wg:oauth:2.0:oob";

		/// <summary>
		/// This code will be used by the account for requesting the access token using OAuth2
		/// </summary>
		public string TokenRequestCode = string.Empty;

		/// <summary>
		/// Navigate to URL and show page
		/// </summary>
		public void ShowBrowser()
		{
			var authenticationURL = this.apiUrl + "/oauth/authorize?response_type=code" +
				"&client_id=" + this.clientId +
				"&redirect_uri=" + this.redirectUri;

			if (!UserSettings.EnableWebview2Authentication)
			{				
				this.webBrowser.Visibility = Visibility.Visible;
				this.webBrowser.Navigate(authenticationURL);
				this.txtAddressBar.Text = authenticationURL;

				//Method called every time the page is loaded, you can get the URLs here
				this.webBrowser.Navigated += (browserSender, args) =>
				{
					this.txtAddressBar.Text = args.Uri.AbsoluteUri;

					//You can get the code and grant type from URI
					var codeEndPointPrefix = this.apiUrl + "/oauth/authorize/";
					// IndexOf matches the prefix anywhere in the address, not only at its start.
					if (args.Uri.AbsoluteUri.IndexOf(codeEndPointPrefix, StringComparison.OrdinalIgnoreCase) >= 0)
					{
						this.TokenRequestCode = args.Uri.AbsoluteUri.Substring(codeEndPointPrefix.Length);

						//Authentication complete
						this.AuthenticationCompleted = true;

						//Close the window
						this.Close();
					}
				};
			}

			this.ShowDialog();
		}

		/// <summary>
		/// Initialize the WebView2 source.
		/// </summary>
		private void InitializeWebview2Source()
		{
			var authenticationURL = this.apiUrl + "/oauth/authorize?response_type=code" +
				"&client_id=" + this.clientId +
				"&redirect_uri=" + this.redirectUri;

			this.webview2Browser.Visibility = Visibility.Visible;
			this.txtAddressBar.Text = authenticationURL;

			//Method called every time the page is loaded, you can get the URLs here
			this.webview2Browser.NavigationCompleted += (browserSender, args) =>
			{
				var sourceUri = this.webview2Browser.Source;
				this.txtAddressBar.Text = sourceUri.AbsoluteUri;

				//You can get the code and grant type from URI
				var codeEndPointPrefix = this.apiUrl + "/oauth/authorize/";
				// The initial request address contains "/oauth/authorize?" rather than
				// "/oauth/authorize/", so it does not match this prefix.
				if (sourceUri.AbsoluteUri.IndexOf(codeEndPointPrefix, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					this.TokenRequestCode = sourceUri.AbsoluteUri.Substring(codeEndPointPrefix.Length);

					//Authentication complete
					this.AuthenticationCompleted = true;

					//Close the window
					this.Close();
				}
			};

			this.webview2Browser.Source = new Uri(authenticationURL);
		}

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
				var tempFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ValvaRo", "Data", "AuthStorage");
				var options = new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions();
				options.AllowSingleSignOnUsingOSPrimaryAccount = true;

				var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(userDataFolder: tempFolder, options: options);
				await this.webview2Browser.EnsureCoreWebView2Async(environment);

				this.InitializeWebview2Source();
			}
		}
	}
}
