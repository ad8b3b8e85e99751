/*
 * Runs an OAuth authorization sign-in in a modal window and captures the authorization code from
 * the address the browser reaches. ShowBrowser builds the authorize URL from SynergyAPIURL and
 * SynergyPublicKey; with the legacy browser it navigates and watches Navigated itself. With
 * WebView2, the load handler creates the environment and InitializeWebview2Source navigates.
 * Either watcher stores the text after "code=" in TokenRequestCode and closes, while the Select
 * and Cancel buttons set AccessCode from the text box or clear it. Callers read
 * AuthenticationCompleted and the code fields after ShowBrowser returns.
 */
using Common.Registry;
using Pellenex.Wpf.Themes.CustomWindow;
using System;
using System.CodeDom;
using System.Threading.Tasks;
using System.Windows;

namespace ValvaRo.AuthenticationUI
{
    /// <summary>
    /// Interaction logic for SynergyAuthenticationWindow.xaml
    /// </summary>
    public partial class SynergyAuthenticationWindow : PellenexWindow
    {
        public string SynergyAPIURL = "https://app.totalsynergy.com";
        public string SynergyPublicKey = "YOUR_SYNERGY_APPLICATION_KEY";
        /// <summary>
        /// Starts false; only the navigation watchers and the two buttons change it, and Cancel
        /// resets it.
        /// </summary>
        public bool AuthenticationCompleted { get; private set; }
        public string TokenRequestCode = string.Empty;
        public string AccessCode = string.Empty;

        public SynergyAuthenticationWindow()
        {
            InitializeComponent();
            AuthenticationCompleted = false;
        }

        public void ShowBrowser()
        {
            OauthAuth.Visibility = Visibility.Visible;
            // The watchers detect completion by the code parameter in whatever address the browser
            // reaches, not by matching the redirect address.
            string targetUrl = string.Format("{0}/OAuth2/Authorize?ApplicationKey={1}&RedirectUri=https://desktop&simple=true&tenant=", SynergyAPIURL, SynergyPublicKey);
            if (!UserSettings.EnableWebview2Authentication)
            {

                webBrowser.Visibility = Visibility.Visible;
                webBrowser.Navigate(targetUrl);
                txtAddressBar.Text = targetUrl;
                // Define a handler for the Navigated event.
                webBrowser.Navigated += (browserSender, args) =>
                {
                    string navUrl = args.Uri.AbsoluteUri;
                    txtAddressBar.Text = navUrl;
                    int indexOf = navUrl.IndexOf("code=", StringComparison.OrdinalIgnoreCase);
                    if (indexOf> 0)
                    {
                        TokenRequestCode = navUrl.Substring(indexOf + 5);
                        AuthenticationCompleted = true;
                        Close();
                    }
                };
            }
            // Blocks until the window closes; in WebView2 mode, navigation starts from
            // Window_Loaded during this call.
            ShowDialog();
        }
        private void InitializeWebview2Source()
        {
            string targetUrl = string.Format("{0}/OAuth2/Authorize?ApplicationKey={1}&RedirectUri=https://desktop&simple=true&tenant=", SynergyAPIURL, SynergyPublicKey);
            webview2Browser.Visibility = Visibility.Visible;
            txtAddressBar.Text = targetUrl;
            // Reads the control's Source rather than the event arguments and fires after each
            // completed navigation.
            webview2Browser.NavigationCompleted += (object browserSender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs args) =>
            {
                string navUrl = webview2Browser.Source.AbsoluteUri;
                txtAddressBar.Text = navUrl;
                int indexOf = navUrl.IndexOf("code=", StringComparison.OrdinalIgnoreCase);
                if (indexOf > 0)
                {
                    TokenRequestCode = navUrl.Substring(indexOf + 5);
                    AuthenticationCompleted = true;
                    Close();
                }
            };
            webview2Browser.Source = new Uri(targetUrl);

        }
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Manual path: the typed code is taken as it is, even when empty, and counts as
            // completed.
            AccessCode = AccessCodeBox.Text;
            AuthenticationCompleted = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            AccessCode = string.Empty;
            AuthenticationCompleted = false;
            Close();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await InitializeWebview2Async();
        }

        private async Task InitializeWebview2Async()
        {
            if (UserSettings.EnableWebview2Authentication)
            {
                //---when webview2 is used, the error (The requested CoreWebView2 is not expected to be inactive.) appears.
                //---to fix it, additional code is added.
                string localAppData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValvaRo", "Data", "AuthStorage");
                Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions options = new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions()
                {
                    AllowSingleSignOnUsingOSPrimaryAccount = true
                };
                Microsoft.Web.WebView2.Core.CoreWebView2Environment environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, localAppData, options);
                // Binds the control to the persistent profile before InitializeWebview2Source sets
                // Source.
                await webview2Browser.EnsureCoreWebView2Async(environment);
                InitializeWebview2Source();
            }
        }
    }
}
