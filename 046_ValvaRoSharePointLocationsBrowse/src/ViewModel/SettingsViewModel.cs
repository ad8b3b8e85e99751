/*
 * Fills RootSites with the locations a user can pick as a starting point, and selects one of them.
 * Build must run first, because it supplies the tenant url and the credentials manager that every
 * HTTP call reads. For OneDrive, Build resolves the tenant url and adds its first matching
 * document library. Otherwise it adds the tenant root itself and then every stored site path that
 * contains the tenant url. Each site is resolved by an authenticated GET whose text
 * RetrieveFromRespone searches for web fields, and resolved sites are cached by path for the life
 * of the view model.
 */
using ValvaRo.SharePointLocationsBrowser.Logger;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;
using Pellenex.Wpf;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
namespace ValvaRo.SharePointLocationsBrowser.ViewModel
{
    public class SettingsViewModel : BindableObject
    {
        /// <summary>
        /// Set by Build. GetSharePointSites keeps only the stored site paths that contain this
        /// value, compared without regard to case.
        /// </summary>
        private string rootTenantUrl;

        private SharePointLocation selectedRootSite;

        private LocationProtocol protocol;

        /// <summary>
        /// Set by Build and read by every HttpGetRequest call for the cookie and credentials, so
        /// Build must come before any request.
        /// </summary>
        private CredentialsManager credentialsManager;

        /// <summary>
        /// Maps a site path, as read from storage, to its resolved location. Lookups compare keys
        /// without regard to case, and the map is never cleared, so a later Build reuses a resolved
        /// site without a new request.
        /// </summary>
        private Dictionary<string, SharePointLocation> cachedList = new Dictionary<string, SharePointLocation>();

        public ObservableCollection<SharePointLocation> RootSites { get; set; }

        public SharePointLocation SelectedRootSite
        {
            get
            {
                return this.selectedRootSite;
            }

            set
            {
                this.selectedRootSite = value;
            }
        }

        public SettingsViewModel(LocationProtocol protocol)
        {
            this.protocol = protocol;
            this.RootSites = new ObservableCollection<SharePointLocation>();
        }

        /// <summary>
        /// Clears RootSites and fills it again on each call. Exceptions from the OneDrive path
        /// reach the caller, while failures for stored sites are handled one site at a time.
        /// </summary>
        public void Build(string rootTenantUrl, CredentialsManager credentialsManager)
        {
            this.rootTenantUrl = rootTenantUrl;
            this.credentialsManager = credentialsManager;
            this.RootSites.Clear();

            if (this.protocol == LocationProtocol.OneDrive)
            {
                this.AddDocumentLibrary(rootTenantUrl);
            }
            else
            {
                // The tenant root goes in first as a bare Site entry with an empty relative url,
                // id and title, so it is never looked up over HTTP.
                SharePointLocation sharePointLocation =
                    new SharePointLocation(rootTenantUrl,
                                           string.Empty,
                                           LocationType.Site,
                                           string.Empty,
                                           string.Empty);

                this.RootSites.Add(sharePointLocation);
                this.GetSharePointSites();
            }

            // Example: the tenant root plus two stored sites gives three entries, so index becomes
            // 1 and the first stored site is selected. This replaces whichever site
            // AddRootSiteIntoList selected last.
            int index = 0;
            if (this.RootSites.Count > 1)
            {
                index = 1;
            }

            this.SelectedRootSite = this.RootSites[index];
        }

        private void AddDocumentLibrary(string rootTenantUrl)
        {
            // Resolving the given url first yields the RootUrl that the list query is built on. A
            // failure here propagates out through Build.
            SharePointLocation location = this.ExtractrLocationFromPath(rootTenantUrl);
            // OData evaluates and before or, so this filter matches lists whose type name is none
            // of the four listed and whose BaseTemplate is 101, or any list whose BaseTemplate is
            // 700. The query also asks for each list's root folder relative url, title and id.
            string query = string.Format("{0}/_api/web/lists?$filter=EntityTypeName%20ne%20'SiteAssets'%20and%20EntityTypeName%20ne%20'Style_x0020_Library'%20and%20EntityTypeName%20ne%20'FormServerTemplates'%20and%20EntityTypeName%20ne%20'AppPackagesList'and%20BaseTemplate%20eq%20101%20or%20BaseTemplate%20eq%20700%20&$expand=RootFolder/ServerRelativeUrl&$select=Title,Id,RootFolder/ServerRelativeUrl,Url",
                                         location.RootUrl);

            // With the verbose OData accept header, the lists arrive under d.results.
            var result = JObject.Parse(this.HttpGetRequest(query));
            foreach (var item in result["d"]["results"])
            {
                string webServerRelativeUrl = item["RootFolder"]["ServerRelativeUrl"].ToString();
                string webId = item["Id"].ToString();
                string webTitle = item["Title"].ToString();

                SharePointLocation srharePointlocation = new SharePointLocation(location.RootUrl, webServerRelativeUrl, LocationType.DocumentLibrary, webId, webTitle);
                this.RootSites.Add(srharePointlocation);

                this.SelectedRootSite = srharePointlocation;
                // The break ends the loop after the first returned list, so at most one library is
                // added.
                break;
            }
        }

        /// <summary>
        /// Pulls one value out of the response text without JSON parsing. A quoted value is taken
        /// whole up to its closing quote, so "webTitle":"Team A, B", yields Team A, B; any other
        /// value runs to the first comma after the key. Throws ArgumentException when the key is
        /// absent.
        /// </summary>
        private static string RetrieveFromRespone(string response, string parameter)
        {
            string parameterValue = string.Empty;
            // The key may be wrapped in any number of quotes. The value is either a whole quoted
            // string, in which escaped characters, including escaped quotes, are stepped over, or
            // the shortest run of text up to a comma. A final value with no comma after it does
            // not match.
            string regexText = string.Format("[\"]*{0}[\"]*\\:(\"(?:[^\"\\\\]|\\\\.)*\"|.*?),", parameter);

            Match match = Regex.Match(response, regexText);
            if (match.Success)
            {
                string[] keyValue = match.Value.Replace("\\u002f", "/").Split(":".ToCharArray(), 2);

                if (keyValue.Length < 2)
                {
                    throw new ArgumentException(parameter + " value is either null or empty");
                }

                parameterValue = keyValue[1].TrimEnd(',');
                parameterValue = parameterValue.Trim("\"".ToCharArray());
                // Unescape turns the remaining escape sequences into characters, and any backslash
                // left afterwards becomes a forward slash.
                parameterValue = Regex.Unescape(parameterValue);
                parameterValue = parameterValue.Replace('\\', '/');
                parameterValue = parameterValue.Trim();
                // A leading %20, or a quote still left after trimming, is removed once.
                parameterValue = parameterValue.StartsWith("%20") ? parameterValue.Substring(3) : parameterValue;
                parameterValue = parameterValue.StartsWith("\"") ? parameterValue.Trim().Substring(1) : parameterValue;
            }
            else
            {
                throw new ArgumentException("Response does not contain" + parameter);
            }

            return parameterValue;
        }

        private void GetSharePointSites()
        {
            // The stored value is a single comma-separated string of site paths. Empty entries
            // from doubled commas are dropped.
            string storedSites = global::Common.Registry.UserSettings.SharePointBrowserSites;

            if (!string.IsNullOrEmpty(storedSites))
            {
                string[] sites = storedSites.Split(new string[] { "," },
                                                   StringSplitOptions.RemoveEmptyEntries);
                foreach (string site in sites)
                {
                    // This is a substring test, not a prefix test. A path that contains the tenant
                    // url anywhere, in any case, is kept, and other paths are skipped without a
                    // request.
                    if (site.IndexOf(this.rootTenantUrl, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        this.AddRootSiteIntoList(site);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves one stored site, appends it and selects it. Any failure, whether from the
        /// request or from parsing, is logged and shown to the user, and the site is left out, so
        /// GetSharePointSites goes on with the next path.
        /// </summary>
        private void AddRootSiteIntoList(string sitePath)
        {
            try
            {
                SharePointBrowserLogger.Instance.Log("Adding site: ",
                                                     sitePath,
                                                     ReportLevelType.Info);
                SharePointLocation sharePointLocation = null;
                // The Dictionary's own lookup is case-sensitive, so a linear scan with a
                // case-insensitive compare is used instead, and a hit skips the HTTP request.
                // Because a variant that differs only in case is found here first, the Add below
                // never meets a duplicate key.
                if (this.cachedList.Any(item => item.Key.Equals(sitePath, StringComparison.InvariantCultureIgnoreCase)))
                {
                    sharePointLocation = this.cachedList.Where(item => item.Key.Equals(sitePath, StringComparison.InvariantCultureIgnoreCase)).First().Value;
                }
                else
                {
                    sharePointLocation = this.ExtractrLocationFromPath(sitePath);
                    this.cachedList.Add(sitePath, sharePointLocation);
                }
               

                SharePointBrowserLogger.Instance.Log("Site added: ",
                                                     sharePointLocation.ToString(),
                                                     ReportLevelType.Info);
                this.RootSites.Add(sharePointLocation);

                this.SelectedRootSite = sharePointLocation;
            }
            catch(Exception exception)
            {
                SharePointBrowserLogger.Instance.Log("Unhandled exception while adding site: " + sitePath,
                                                     exception,
                                                     ReportLevelType.Error);
                CustomMessageBox.Show("Unable to add site: " + sitePath + Environment.NewLine + "Error details: " + Environment.NewLine + exception.Message,
                                      "ValvaRo",
                                      MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fetches sitePath and reads the web's absolute url, relative url and title. If any of
        /// these is missing, an exception reaches the caller. Only the id is optional.
        /// </summary>
        private SharePointLocation ExtractrLocationFromPath(string sitePath)
        {
            string webAbsoluteUrl;
            string webServerRelativeUrl;
            string webTitle;
            string webId;

            var response = this.HttpGetRequest(sitePath);
            webAbsoluteUrl = RetrieveFromRespone(response,
                                                 "webAbsoluteUrl");
            webServerRelativeUrl = RetrieveFromRespone(response,
                                                       "webServerRelativeUrl");
            webTitle = RetrieveFromRespone(response,
                                           "webTitle");
            try
            {
                webId = RetrieveFromRespone(response,
                                                       "webId");

            }
            catch (Exception e)
            {
                SharePointBrowserLogger.Instance.Log(e.Message, e, ReportLevelType.Error);
                // Without an id, the location gets the all-F GUID, which ToString writes in lower
                // case, after the error is logged.
                webId = Guid.Parse("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF").ToString();
            }

            return new SharePointLocation(webAbsoluteUrl,
                                          webServerRelativeUrl,
                                          LocationType.Site,
                                          webId,
                                          webTitle);
        }

        /// <summary>
        /// Sends an authenticated GET that asks for verbose OData JSON and returns the body text.
        /// Building the Uri throws for a relative or malformed path, and GetResponse throws
        /// WebException for error statuses. A success status other than 200 yields an empty string.
        /// </summary>
        private string HttpGetRequest(string sitePath)
        {
            string response = string.Empty;

            Uri uri = new Uri(sitePath);

            CookieContainer authCookie = this.credentialsManager.GetAuthenticationCookie();

            HttpWebRequest httpRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            httpRequest.Accept = "application/json;odata=verbose";
            
            // Explicit credentials are set only when present, and the authentication cookie is
            // attached either way.
            if (this.credentialsManager.Credentials != null)
            {
                httpRequest.Credentials = this.credentialsManager.Credentials;
            }

            httpRequest.CookieContainer = authCookie;
            // Proxy authentication always uses the current user's default credentials.
            httpRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            httpRequest.Method = "GET";

            HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                Stream responseStream = httpResponse.GetResponseStream();
                StreamReader responseReader = new StreamReader(responseStream);
                response = responseReader.ReadToEnd();

                responseReader.Close();
                responseStream.Close();
            }

            if (httpResponse != null)
            {
                httpResponse.Close();
            }

            return response;
        }

        /// <summary>
        /// Removes the given location from RootSites. A value that is not in the list leaves the
        /// list unchanged.
        /// </summary>
        private void DeleteRootSite(object obj)
        {
            SharePointLocation selectedRootSite = obj as SharePointLocation;
            if (this.RootSites.Contains(selectedRootSite))
            {
                this.RootSites.Remove(selectedRootSite);
            }
        }
    }
}
