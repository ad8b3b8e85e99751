using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Identity.Client.Extensibility;
using ValvaRo.AuthenticationUI;

namespace ValvaRo.Authentication.Credential
{
    /// <summary>
    /// Shows MSAL's sign-in page in GraphAuthenticationWindow on the shared STA thread.
    /// </summary>
    internal class GraphCredentialWebUI : ICustomWebUi
    {
        private readonly string authorizationFor;
        private readonly string title;

        public GraphCredentialWebUI(string authorizationFor, string title)
        {
            this.authorizationFor = authorizationFor;
            this.title = title;
        }

        public Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            return StaWindowHost.Dispatcher.InvokeAsync(() =>
            {
                var window = new GraphAuthenticationWindow(authorizationUri, title);
                window.DataContext = new GraphAuthenticationViewModel(authorizationFor, authorizationUri);
                window.ShowDialog();

                // The window closes itself on the redirect address; closed on any other page, the
                // user cancelled.
                if (window.Uri == null || !window.Uri.AbsoluteUri.StartsWith(redirectUri.GetLeftPart(UriPartial.Path), StringComparison.OrdinalIgnoreCase))
                {
                    throw new OnDialogCancelException();
                }
                return window.Uri;
            }, DispatcherPriority.Normal, cancellationToken).Task;
        }
    }
}
