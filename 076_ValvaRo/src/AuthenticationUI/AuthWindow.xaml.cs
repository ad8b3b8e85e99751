/*
 * Shows a modal browser where the user signs in to a site, then passes the resulting
 * authentication cookies to subscribers of CookieGenerated. ShowBrowserWindow stores the target
 * address in a view model and opens the dialog. With UserSettings.EnableWebview2Authentication on,
 * the load handler starts a WebView2 control; otherwise the view model's change handler drives the
 * legacy WebBrowser. After a navigation that lands on the target's host, the matching extractor
 * reads the cookies, and a non-empty result is raised as a report before the window closes. Every
 * close also raises a report carrying "-1".
 */
using Common.Registry;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Pellenex.Diagnostics;
using Pellenex.Wpf.Themes.CustomWindow;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
namespace ValvaRo.AuthenticationUI
{
    /// <summary>
    /// Interaction logic for AuthWindow.xaml
    /// </summary>
    public partial class AuthWindow : PellenexWindow
    {
        public AuthWindow()
        {
             InitializeComponent();
        }
        /// <summary>
        /// Created per ShowBrowserWindow call and must exist before the window loads, because
        /// InitializeWebview2Async and both navigation handlers read NavigateUri from it.
        /// </summary>
        private AuthenticationViewModel authenticationModel;
        /// <summary>
        /// Set once SuppresscriptErrors succeeds so later legacy navigations skip the reflection
        /// call; if the internal field is not found it stays false and the attempt repeats on each
        /// navigation.
        /// </summary>
        bool suppressed = false;
        /// <summary>
        /// Subscribers attach before ShowBrowserWindow so they see both the cookie report and the
        /// closing "-1" report.
        /// </summary>
        public event EventHandler<ReportEventArgs> CookieGenerated;
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await InitializeWebview2Async();
        }

        private async Task InitializeWebview2Async()
        {
            // Only the WebView2 path starts here; when the setting is off,
            // AuthenticationModel_PropertyChanged drives the legacy WebBrowser instead.
            if (UserSettings.EnableWebview2Authentication)
            {
                //---when webview2 is used, the error (The requested CoreWebView2 is not expected to be inactive.) appears.
                //---to fix it, additional code is added.
                string localAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValvaRo", "Data", "AuthStorage");
                // The user data folder under local application data keeps the WebView2 profile and
                // its sign-in cookies between sessions, and single sign-on lets the control use
                // the operating system's primary account.
                CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions()
                {
                    AllowSingleSignOnUsingOSPrimaryAccount = true
                };
                CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, localAppData, options);
                // The control must be bound to this environment before Source is set, and the
                // handler is attached before navigation so the first completed load is seen.
                await webview2Browser.EnsureCoreWebView2Async(environment);
                webview2Browser.Visibility = Visibility.Visible;
                txtAddressBar.Text = authenticationModel.NavigateUri;
                webview2Browser.NavigationCompleted += WebBrowser_NavigationCompleted;
                webview2Browser.Source = new Uri(authenticationModel.NavigateUri);
            }
        }

        /// <summary>
        /// The view model is created and wired before ShowDialog because Window_Loaded reads
        /// NavigateUri; ShowDialog blocks until the window closes.
        /// </summary>
        public void ShowBrowserWindow(string siteUrl)
        {
            authenticationModel = new AuthenticationViewModel();
            authenticationModel.PropertyChanged += AuthenticationModel_PropertyChanged;
            authenticationModel.NavigateUri = siteUrl;
            // Appends the address to whatever text the info block already holds from the markup.
            txtInfoBlock.Text = $"{txtInfoBlock.Text}{siteUrl}";

            Closed += AuthWindow_Closed;

            ShowDialog();
        }

        /// <summary>
        /// Raises "-1" as the report message, so a subscriber gets a cookie report followed by "-1"
        /// after a sign-in, or only "-1" when the window was closed without one.
        /// </summary>
        private void AuthWindow_Closed(object sender, EventArgs e)
        {
            var sb = new StringBuilder(20);
            sb.Append("-1");

            var report = new Report(ReportLevelType.Info, (object)string.Empty, string.Join(",", new string[] { sb.ToString() }));
            CookieGenerated(this, new ReportEventArgs(report));
        }

        /// <summary>
        /// Occurs when the NavigateUri property is changed, and allows you
        /// to perform custom processing when navigating to a new address.
        /// </summary>
        private async void AuthenticationModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string authCookies = null;
            bool success = false;
            // bestemmen of Webview2 wordt gebruikt.
            txtAddressBar.Text = authenticationModel.NavigateUri;
            // Legacy path: navigation starts first and the Navigated handler is attached
            // afterwards, and each raise of PropertyChanged adds one more handler.
            if (!UserSettings.EnableWebview2Authentication)
            {
                //UserSettings.EnableWebview2Authentication is false, dus gebruik het oude wbBrowser
                // Load the web application.
                webBrowser.Visibility = Visibility.Visible;
                webBrowser.Navigate(authenticationModel.NavigateUri);

                // Define a handler for the Navigated event.
                webBrowser.Navigated += (browserSender, args) =>
                {
                    // check of SuppressScriptErrors nog moet worden uitgevoerd
                    if (UserSettings.DisableScriptErrors && !suppressed)
                    {
                        SuppresscriptErrors(webBrowser, true);
                    }
                    txtAddressBar.Text = args.Uri.AbsoluteUri;
                    ////Ensure that we are on a target branded site
                    if (new Uri(authenticationModel.NavigateUri).Host.Equals(args.Uri.Host))
                    {
                        string targetUrl = authenticationModel.NavigateUri;
                        authCookies = CookieStringExtractor(targetUrl);
                        // An empty string means the required cookies are not present yet, so the
                        // window stays open for later navigations.
                        if (!string.IsNullOrEmpty(authCookies))
                        {
                            RaiseCookieGeneratedEvent(authCookies);
                            //We have the cookies and can close the window.
                            success = true;
                            Close();
                        }
                    }
                };
                if (success)
                    Close();
            }
        }

        private void SuppresscriptErrors(WebBrowser wb, bool Hide)
        {
            // Reaches the WPF WebBrowser's private ActiveX instance by reflection; if the field or
            // instance is missing, the method returns with suppressed still false.
            FieldInfo fi = typeof(WebBrowser).GetField(
                "_axIWebBrowser2",
                BindingFlags.Instance
                | BindingFlags.NonPublic);

            if (fi == null)
                return;

            object browser = fi.GetValue(wb);
            if (browser == null)
                return;

            // calls IWebBrowser2.Silent property
            browser.GetType().InvokeMember("Silent",
                BindingFlags.SetProperty, null,
                browser, new object[] { Hide });
            // Marked only after the Silent property has been set on the COM object through
            // late-bound InvokeMember.
            suppressed = true;
        }

        /// <summary>
        /// WebView2 counterpart of the legacy Navigated handler: it runs after each completed
        /// navigation and compares hosts using the control's current Source.
        /// </summary>
        private async void WebBrowser_NavigationCompleted(object browserSender, CoreWebView2NavigationCompletedEventArgs args)
        {
            string authCookies = null;
            WebView2 cc = browserSender as WebView2;
            if (cc != null)
            {
                txtAddressBar.Text = cc.Source.AbsoluteUri;
                //Ensure that we are on a target branded site
                if (new Uri(authenticationModel.NavigateUri).Host.Equals(cc.Source.Host))
                {
                    authCookies = await CookieStringExtractor(cc, authenticationModel.NavigateUri);
                    if (!string.IsNullOrEmpty(authCookies))
                    {
                        RaiseCookieGeneratedEvent(authCookies);
                        Close();
                    }
                }

            }
        }

        /// <summary>
        /// Prefers the rtFa/FedAuth pair: rtFa=a and FedAuth=b give "rtFa#a,FedAuth#b", only
        /// edgeaccesscookie=c gives "edgeaccesscookie#c", and anything else gives an empty string.
        /// Names match case-insensitively, but the output uses fixed spelling.
        /// </summary>
        private async Task<string> CookieStringExtractor(WebView2 webView2, string navigateUri)
        {
            List<CoreWebView2Cookie> cookies = await webView2.CoreWebView2.CookieManager.GetCookiesAsync(navigateUri);

            CoreWebView2Cookie rtFacookie = cookies.FirstOrDefault(c => c.Name.Equals("rtFa", StringComparison.OrdinalIgnoreCase));
            CoreWebView2Cookie fedAuthCookie = cookies.FirstOrDefault(c => c.Name.Equals("FedAuth", StringComparison.OrdinalIgnoreCase));
            CoreWebView2Cookie edgeAccessCookie = cookies.FirstOrDefault(c => c.Name.Equals("edgeaccesscookie", StringComparison.OrdinalIgnoreCase));

            string returnString = string.Empty;
            if (rtFacookie != null && fedAuthCookie != null)
            {
                returnString = "rtFa" + "#" + rtFacookie.Value + "," + "FedAuth" + "#" + fedAuthCookie.Value;
            }
            else if (edgeAccessCookie != null)
            {
                returnString = "edgeaccesscookie" + "#" + edgeAccessCookie.Value;
            }
            return returnString;
        }

        /// <summary>
        /// Legacy counterpart: "x=1; FedAuth=b; rtFa=a" becomes "x=1,FedAuth=b,rtFa=a" and filters
        /// to "FedAuth=b,rtFa=a", keeping name=value form. It returns null when nothing is read and
        /// empty when neither pattern occurs.
        /// </summary>
        private string CookieStringExtractor(string navigateUri)
        {
            string cookiestring = CookieReader.GetCookie(navigateUri)?.Replace("; ", ",")?.Replace(";", ",");
            if (cookiestring == null)
                return null;
            IEnumerable<string> result = null;
            // The test searches the whole string, so "FedAuth" appearing anywhere picks this
            // branch even if the prefix filter then keeps nothing.
            if (Regex.IsMatch(cookiestring, "FedAuth", RegexOptions.IgnoreCase))
            {
                result = cookiestring.Split(',').Where(c =>
                        c.StartsWith("FedAuth", StringComparison.InvariantCultureIgnoreCase) || c.StartsWith("rtFa", StringComparison.InvariantCultureIgnoreCase));
            }
            else if (Regex.IsMatch(cookiestring, "EdgeAccessCookie", RegexOptions.IgnoreCase))
            {
                result = cookiestring.Split(',').Where(c =>
                        c.StartsWith("EdgeAccessCookie", StringComparison.InvariantCultureIgnoreCase));
            }
            return result == null ? string.Empty : string.Join(",", result);
        }

        /// <summary>
        /// Wraps the cookie string as the message of an Info report; joining a single element
        /// leaves it unchanged.
        /// </summary>
        private void RaiseCookieGeneratedEvent(string authCookies)
        {
            var report = new Report(ReportLevelType.Info, (object)string.Empty, string.Join(",", new string[] { authCookies }));
            CookieGenerated(this, new ReportEventArgs(report));
        }
    }
}
