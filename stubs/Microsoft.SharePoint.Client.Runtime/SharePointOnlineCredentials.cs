// Stands in for CSOM's SharePointOnlineCredentials (Microsoft.SharePoint.Client.Runtime.dll): signs a
// user in at the site's "_vti_bin/idcrl.svc/" endpoint and hands back the SPOIDCRL cookie that the site
// sets. The step before it, the Microsoft sign-in service, is not rebuilt: the name and password go to
// the site itself.
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Microsoft.SharePoint.Client
{
    public sealed class SharePointOnlineCredentials : ICredentials
    {
        private readonly string userName;
        private readonly SecureString password;

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            if (string.IsNullOrEmpty(username)) throw new ArgumentNullException(nameof(username));
            this.userName = username;
            this.password = password ?? throw new ArgumentNullException(nameof(password));
        }

        /// <summary>Cookies are the credential here; nothing is offered to an HTTP challenge.</summary>
        public NetworkCredential GetCredential(Uri uri, string authType) => null;

        public string GetAuthenticationCookie(Uri url) => GetAuthenticationCookie(url, false);

        /// <summary>Returns "SPOIDCRL=value"; a refused sign-in throws IdcrlException.</summary>
        public string GetAuthenticationCookie(Uri url, bool refresh)
        {
            var request = (HttpWebRequest)WebRequest.Create(url.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/_vti_bin/idcrl.svc/");
            request.Headers[HttpRequestHeader.Authorization] = "BPOSIDCRL " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + ReadPassword()));
            request.CookieContainer = new CookieContainer();
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    Cookie cookie = response.Cookies["SPOIDCRL"];
                    return cookie == null ? string.Empty : "SPOIDCRL=" + cookie.Value;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse refused && ((int)refused.StatusCode == 401 || (int)refused.StatusCode == 403))
            {
                throw new IdcrlException("The sign-in name or password does not match one in the Microsoft account system.");
            }
        }

        private string ReadPassword()
        {
            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                return Marshal.PtrToStringUni(text);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }
    }
}
