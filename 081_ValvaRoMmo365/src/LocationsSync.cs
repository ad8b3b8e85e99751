/*
 * Builds a list of filing locations for each connected SharePoint account, uploads it as JSON to
 * that account's OneDrive through Microsoft Graph, and renews a license file there when it is due.
 * PushLocationsAsync drives the work one account at a time. It gets a Graph token, seeds the
 * static location cache from a remote locations service (GetAPIBase, then GetLocations), builds
 * the payload with GetLocationsData and PopulateLocations, and hands it to an upload coordinator
 * built for that account. The static caches outlive instances and pushes, so each account's remote
 * list is fetched once per process and resolved SharePoint path details are reused. Values under
 * one registry key set the item limit, push diagnostics and certificate validation, and small
 * nested adapters connect logging, diagnostics output and a per-account file store to the
 * coordinator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using Common.Registry;
using Common.Utilities;
using ValvaRo.Authentication;
using ValvaRo.Search;
using ValvaRo.SharePoint.REST;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Pellenex.ValvaRo.Locations;

namespace ValvaRo.Mmo365
{
    public class LocationsSync
    {
        private bool valid; 
        private bool disposed;
        /// <summary>
        /// Static, so every instance shares it for the life of the process. Entries are
        /// deduplicated by path, ignoring case, and nothing in this class removes them, so entries
        /// loaded for one account also answer path lookups made for another.
        /// </summary>
        private static List<LocationItem> CachedLocationsList = new List<LocationItem>();
        /// <summary>
        /// Accounts whose remote list has been loaded into CachedLocationsList. A name is added
        /// only after the remote call and the JSON array parse succeed, so a failed fetch is tried
        /// again on the next push.
        /// </summary>
        private static List<string> CachedCredentialSourcenames = new List<string>();
        /// <summary>
        /// An expression-bodied property, so UserSettings is read on every access rather than
        /// captured once.
        /// </summary>
        private static string ValidateUserAPI => UserSettings.CloudLocationsValidationUrl;
        private const string DesktopLocationsSettingsAPIkey = "YOUR_API_KEY";
        /// <summary>
        /// Value name under regkey that turns on writing the outbound payload to
        /// DebugDiagnosticsFilePath.
        /// </summary>
        private const string PushDiagnosticsEnabledValueName = "Push Diagnostics Enable";

        private Pellenex.Diagnostics.Logger logger;
        private FilingLocationManager<FilingLocation> locationManager;

        public bool isValid()
        {
            // True only when the constructor ran to the end. After a caught constructor failure it
            // stays false, and locationManager may still be null.
            return valid;
        }

        public LocationsSync()
        {
            try
            {
                logger = new Pellenex.Diagnostics.Logger("Mmo365.LocationsSync");

                // Runs before any request is made. A callback set on ServicePointManager applies
                // to every later HttpWebRequest in the process, including those in GetAPIBase and
                // GetLocations.
                ApplyServerCertificateValidationOverride();

                // build filing location manager for the libraries we will search
                locationManager = new FilingLocationManager<FilingLocation>((IDictionary<string,string>)GetFolderSeparators(), true); 
               
                valid = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("LocationsSync constructor exception" + ex.Message);
                logger.Log("LocationsSync constructor exception", ex, Pellenex.Diagnostics.ReportLevelType.error);

            }
 
        }

        private bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Passes a server certificate only when the platform reported no SslPolicyErrors. A
            // name mismatch, a chain error or a missing certificate returns false.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private void ApplyServerCertificateValidationOverride()
        {
            bool ignoreServerCertificateValidationFailure = false;
            // A missing key or value leaves the default validation in place. Convert.ToBoolean
            // takes a DWORD (0 is false, any other number is true) or the strings "True" and
            // "False". Any other string throws into the constructor's catch, which leaves the
            // instance invalid.
            var key = Registry.CurrentUser.OpenSubKey(regkey);
            if (key != null)
            {
                object regValue = key.GetValue("Ignore Server Validation Failure");
                if (regValue != null)
                {
                    ignoreServerCertificateValidationFailure = Convert.ToBoolean(regValue);
                    logger.Log("LocationsSync Ignore Server Validation Failure registry setting",
                        ignoreServerCertificateValidationFailure ? "True" : "False", Pellenex.Diagnostics.ReportLevelType.info);
                }
            }

            if (ignoreServerCertificateValidationFailure)
            {
                ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            }
        }

       public void PushLocations()
        {
            // Blocks on the async push and discards its bool, so callers of this method learn of
            // failures only from the log.
            PushLocationsAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Pushes a locations file to every known SharePoint account. Returns true only when
        /// every account got a valid file into its OneDrive root; false if any account could
        /// not be resolved, uploaded, or verified.
        /// </summary>
        public async Task<bool> PushLocationsAsync()
        {
            // Starts true and is cleared only when an account's upload fails or its processing
            // throws. An account skipped for lack of a token or data leaves it unchanged.
            var overallSuccess = true;
            try
            {
                logger.Log("PushLocations start", "", Pellenex.Diagnostics.ReportLevelType.info);

                // Keeps tenant root hosts and drops personal and admin hosts. For example,
                // tenant.sharepoint.com stays, while tenant-my.sharepoint.com and
                // tenant-admin.sharepoint.com are removed. Their names are rebuilt below for
                // matching.
                var sharepointLocations = ValvaRo.Authentication.AuthenticationInfoProvider.Instance
                    .GetAuthenticationInfoList("sharepoint")
                    .Where(a => a.CredentialSourceName.IndexOf("sharepoint.com", StringComparison.OrdinalIgnoreCase) >= 0
                                && a.CredentialSourceName.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) == -1
                                && a.CredentialSourceName.IndexOf("-admin.sharepoint.com", StringComparison.OrdinalIgnoreCase) == -1)
                    .ToList();

                foreach (var info in sharepointLocations)
                {
                    try
                    {
                        var credentialSourceName = info.CredentialSourceName;
                        logger.Log("PushLocations GetGraphToken", credentialSourceName ?? "", Pellenex.Diagnostics.ReportLevelType.info);

                        var graphToken = GetGraphToken(credentialSourceName ?? "");
                        if (string.IsNullOrEmpty(graphToken))
                        {
                            // App not connected to this account (or token refresh failed) -
                            // push nothing, and leave any file already in OneDrive untouched.
                            continue;
                        }

                        // The result is ignored. If the remote list cannot be fetched, the push
                        // goes on and PopulateLocations resolves each SharePoint path itself,
                        // spending the count limit as it does.
                        CacheLocationsFromJsonFile(credentialSourceName ?? "", graphToken);

                        logger.Log("PushLocations GetLocationsData", credentialSourceName, Pellenex.Diagnostics.ReportLevelType.info);
                        // Gives PopulateLocations the tenant, personal and admin host names to
                        // match FolderName against. For example, tenant.sharepoint.com yields
                        // tenant-my.sharepoint.com and tenant-admin.sharepoint.com. The pattern is
                        // a regex, so its leading dot matches any character.
                        var credentialSourceNames = new List<string>
                        {
                            credentialSourceName,
                            Regex.Replace(credentialSourceName, ".sharepoint.com", "-my.sharepoint.com", RegexOptions.IgnoreCase),
                            Regex.Replace(credentialSourceName, ".sharepoint.com", "-admin.sharepoint.com", RegexOptions.IgnoreCase)
                        };

                        var locationsData = GetLocationsData(credentialSourceNames);
                        var got = locationsData != null ? $"OK count={locationsData.locations.Count}" : "null";
                        logger.Log("PushLocations GetLocationsData", got, Pellenex.Diagnostics.ReportLevelType.info);
                        if (locationsData == null)
                        {
                            continue;
                        }

                        logger.Log("PushLocations SerializeObject", "", Pellenex.Diagnostics.ReportLevelType.info);

                        var postData = JsonConvert.SerializeObject(locationsData, Formatting.None);

                        // A fresh coordinator for each account, with its own revision store file
                        // and an uploader bound to this account's token.
                        var coordinator = BuildCoordinator(credentialSourceName ?? "", graphToken);
                        var pushResult = await coordinator.PushAsync(postData).ConfigureAwait(false);
                        if (!pushResult.Success)
                        {
                            overallSuccess = false;
                            logger.Log($"PushLocations upload failed for {credentialSourceName}", pushResult.Failure, Pellenex.Diagnostics.ReportLevelType.error);
                            continue;
                        }

                        // Reached only after a successful upload. PushLicenseAsync catches its own
                        // errors, so a license problem never clears overallSuccess.
                        await PushLicenseAsync(credentialSourceName, graphToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // Any exception for one account marks the whole push as failed, but the
                        // loop moves on to the remaining accounts.
                        overallSuccess = false;
                        Console.WriteLine("PushLocations {0} exception: {1}", info.CredentialSourceName, ex.Message);
                        logger.Log($"PushLocations exception for {info.CredentialSourceName}", ex, Pellenex.Diagnostics.ReportLevelType.error);
                        // continue to the next account
                    }
                }

                return overallSuccess;
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-account loop, such as the account list lookup
                // throwing.
                logger.Log("PushLocations failure", ex, Pellenex.Diagnostics.ReportLevelType.error);
                return false;
            }
            finally
            {
                // Flushing in finally writes the log on every exit path, including the early
                // return from the outer catch.
                logger.Log("PushLocations finally", "", Pellenex.Diagnostics.ReportLevelType.info);
                logger.Flush();
            }
        }

        private LocationsUploadCoordinator BuildCoordinator(string credentialSourceName, string graphToken)
        {
            // Each call builds new, independent components. The usage threshold is read from
            // UserSettings at build time and passed through to the coordinator unchanged.
            var uploader = new GraphOneDriveUploader(graphToken);
            var revisionStore = new LocationsRevisionStore(new FileKeyValueStore(credentialSourceName));
            var diagnosticsWriter = new FileUploadDiagnosticsWriter(IsPushDiagnosticsEnabled(), DebugDiagnosticsFilePath);
            var log = new PellenexLocationsSyncLog(logger);
            int usageThreshold = UserSettings.CloudLocationsUsagePushThreshold;
            return new LocationsUploadCoordinator(uploader, revisionStore, diagnosticsWriter, log, usageThreshold);
        }

        /// <summary>
        /// Renews the signed license on OneDrive when the stored expiry falls within the
        /// renewal window. Non-fatal - a missed renewal must not fail an otherwise good
        /// locations push.
        /// </summary>
        private async Task PushLicenseAsync(string credentialSourceName, string graphToken)
        {
            try
            {
                // Uses the same per-account state.json as the coordinator's revision store,
                // because both build FileKeyValueStore from the same credential source name.
                var licenseStore = new LocationsRevisionStore(new FileKeyValueStore(credentialSourceName));
                // Renewal goes ahead when no expiry is stored or the stored expiry is earlier than
                // now plus LicenseMinter.RenewalWindow. An expiry exactly on that boundary counts
                // as current.
                if (licenseStore.LicenseExpiryUtc is DateTime
                        licenseExpiry
                    && licenseExpiry >= DateTime.UtcNow + LicenseMinter.RenewalWindow)
                {
                    logger.Log("PushLocations license current, renewal skipped", credentialSourceName, Pellenex.Diagnostics.ReportLevelType.info);
                    return;
                }

                var client = Mmo365GraphClientFactory.CreateClient(graphToken);
                var me = await client.Me.GetAsync().ConfigureAwait(false);
                // Prefers the user principal name, then the mail address, then the Graph object
                // id.
                var upn = me?.UserPrincipalName ?? me?.Mail ?? me?.Id;
                if (string.IsNullOrEmpty(upn))
                {
                    // Without an identity there is nothing to mint.
                    logger.Log("PushLocations license renewal skipped for " + credentialSourceName, "no /me identity available", Pellenex.Diagnostics.ReportLevelType.info);
                    return;
                }

                var license = new LicenseMinter().Mint(upn, DateTime.UtcNow);
                IOneDriveUploader uploader = new GraphOneDriveUploader(graphToken);
                // The expiry is stored only after the upload returns. A failed upload throws into
                // the catch with nothing stored, so the next push tries the renewal again.
                await uploader.UploadAsync("license.json", license.ToJson()).ConfigureAwait(false);

                licenseStore.SetLicenseExpiryUtc(license.Expiry);
                logger.Log("PushLocations license renewed", credentialSourceName, Pellenex.Diagnostics.ReportLevelType.info);
            }
            catch (Exception ex)
            {
                logger.Log("PushLocations license renewal failed for " + credentialSourceName, ex, Pellenex.Diagnostics.ReportLevelType.error);
            }
        }

        private static bool IsPushDiagnosticsEnabled()
        {
            // Any failure here reads as disabled. A DWORD of 1 gives true, while a string such as
            // "1" makes Convert.ToBoolean throw and so gives false.
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(regkey);
                var value = key?.GetValue(PushDiagnosticsEnabledValueName);
                return value != null && Convert.ToBoolean(value);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string DebugDiagnosticsFilePath
        {
            get
            {
                // One fixed file shared by every account, so each diagnostics write replaces the
                // previous account's payload.
                var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(localAppData, "brineLix", "ValvaRo", "Logs", "valvarolocations-debug.json");
            }
        }

        /// <summary>
        /// Cached locations to reduce API requests.
        /// </summary>
        private bool CacheLocationsFromJsonFile(string graphCredentialSourceName, string graphToken)
        {
            // Stays false unless the remote fetch and array parse both complete. The only caller
            // ignores it.
            var success = false;

            // Accounts are compared ignoring case, so the remote list is requested at most once
            // per account per process, however many pushes run.
            if (CachedCredentialSourcenames.Any(a => a.Equals(graphCredentialSourceName, StringComparison.OrdinalIgnoreCase)))
            {
                logger.Log("Json file already downloaded: " + graphCredentialSourceName,
                    CachedLocationsList.Count.ToString(), Pellenex.Diagnostics.ReportLevelType.info);
                return true;
            }

            try
            {
                var locations = GetLocations(graphToken);
                // GetLocations returns the service's "locations" token as text, and it must be a
                // JSON array here. Anything else throws into the outer catch, and the account
                // stays unrecorded.
                var jArray = JArray.Parse(locations);
                // Recorded before the items are read, so a few malformed items do not cause the
                // whole list to be fetched again.
                CachedCredentialSourcenames.Add(graphCredentialSourceName);

                foreach (var jsonSearchLocation in jArray)
                {
                    try
                    {
                        var path = jsonSearchLocation["path"]?.ToString();
                        var site = jsonSearchLocation["site"]?.ToString();

                        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(site))
                        {
                            continue;
                        }

                        // The first entry for a path wins. A later entry with the same path in any
                        // letter case, from this account or another, is ignored.
                        var findPath = CachedLocationsList.Where(a => string.Equals(a.path, path, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (findPath == null)
                        {
                            // site, path and library_urn are required. A missing library_urn makes
                            // ToString throw, and the inner catch logs the item as a warning and
                            // skips it. folder and library_title may be null.
                            var locationItemForFile = new LocationItem
                            {
                                site = jsonSearchLocation["site"].ToString(),
                                library_urn = jsonSearchLocation["library_urn"].ToString(),
                                folder = jsonSearchLocation["folder"]?.ToString(),
                                path = jsonSearchLocation["path"].ToString(),
                                library_title = jsonSearchLocation["library_title"]?.ToString(),
                            };

                            CachedLocationsList.Add(locationItemForFile);
                        }
                    }
                    catch (Exception)
                    {
                        logger.Log("Parsing  location exception", jsonSearchLocation.ToString(), Pellenex.Diagnostics.ReportLevelType.warning);
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                logger.Log("Unhandled exception in reading locations json file", ex, Pellenex.Diagnostics.ReportLevelType.error);
            }

            return success;
        }

        private string GetAPIBase(string graphToken)
        {
            var apibase = string.Empty;

            try
            {
                // The body carries the desktop API key and the caller's Graph token, and the
                // service answers with the base address of the locations API.
                var postData = JsonConvert.SerializeObject(
                new Dictionary<string, string>
                {
                    { "apiKey", DesktopLocationsSettingsAPIkey},
                    { "graphToken", graphToken}
                });

                var data = Encoding.UTF8.GetBytes(postData);
                // The address comes from UserSettings on every call.
                var request = WebRequest.Create(ValidateUserAPI) as HttpWebRequest;

                request.Accept = "application/json;odata=verbose";
                request.ContentType = "application/json; odata=verbose";
                request.Method = "POST";
                request.ContentLength = data.Length;

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    var responseBodyString = "";
                    using (var responseStream = response.GetResponseStream())
                    using (var responseReader = new StreamReader(responseStream))
                    {
                        responseBodyString = responseReader.ReadToEnd();
                    }
                    // The body is parsed before the status is checked, so a response that is not
                    // JSON throws here and is logged as an unknown exception.
                    var results = JObject.Parse(responseBodyString);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // A 200 response must contain "apibase", or this line throws.
                        apibase = results["apibase"].ToString();
                    }
                    else
                    {
                        var error = results["error"].ToString();
                        logger.Log("Error getting API base endpoint", error, Pellenex.Diagnostics.ReportLevelType.error);
                        // The service's error text becomes the exception message, and the catch
                        // below logs it again before rethrowing.
                        throw new Exception(error);
                    }

                }
                logger.Log("Retrieved API base", apibase, Pellenex.Diagnostics.ReportLevelType.info);
            }
            catch (WebException we)
            {
                logger.Log("GetAPIBase failed with a WebException", we, Pellenex.Diagnostics.ReportLevelType.error);
                // Both catches log and rethrow, so the failure reaches CacheLocationsFromJsonFile,
                // which records nothing for the account.
                throw;
            }
            catch (Exception e)
            {
                logger.Log("GetAPIBase failed with unknown exception", e, Pellenex.Diagnostics.ReportLevelType.error);
                throw;
            }

            return apibase;
        }

        private string GetLocations(string graphToken)
        {
            // Two round trips per uncached account: one to find the API base, one to fetch the
            // list. Both carry the same key and token.
            var apibase = GetAPIBase(graphToken);

            var locations = string.Empty;

            try
            {
                var postData = JsonConvert.SerializeObject(
                new Dictionary<string, string>
                {
                    { "apiKey", DesktopLocationsSettingsAPIkey},
                    { "graphToken", graphToken}
                });

                var data = Encoding.UTF8.GetBytes(postData);
                // The path is appended directly, so apibase has to end with a slash for the
                // address to be well formed.
                var request = WebRequest.Create(apibase + "api/locations/t1231") as HttpWebRequest;

                request.Accept = "application/json;odata=verbose";
                request.ContentType = "application/json; odata=verbose";
                request.Method = "POST";
                request.ContentLength = data.Length;

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    var responseBodyString = "";
                    using (var responseStream = response.GetResponseStream())
                    using (var responseReader = new StreamReader(responseStream))
                    {
                        responseBodyString = responseReader.ReadToEnd();
                    }

                    var results = JObject.Parse(responseBodyString);
                    // The "locations" value is serialised back to text, and
                    // CacheLocationsFromJsonFile parses it again as an array. A missing field
                    // throws here.
                    locations = results["locations"].ToString();
                }
                logger.Log("Retrieved locations", string.Empty, Pellenex.Diagnostics.ReportLevelType.info);
            }
            catch (WebException we)
            {
                logger.Log("GetLocations failed with a WebException", we, Pellenex.Diagnostics.ReportLevelType.error);
                throw;
            }
            catch (Exception e)
            {
                logger.Log("GetLocations failed with unknown exception", e, Pellenex.Diagnostics.ReportLevelType.error);
                throw;
            }

            return locations;
        }
        private string GetGraphToken(string credentialSourceName)
        {
            // Any status other than Ok, such as an account not connected to Graph, yields an empty
            // string, which PushLocationsAsync treats as a reason to skip the account.
            var authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(credentialSourceName, "graph");

            if (authenticationInfo.Status == AuthenticationInfoStatus.Ok)
            {
                return authenticationInfo.AuthenticationTokenAsString;
            }

            return string.Empty;
        }

        /// <summary>
        /// Appends LocationItems for either the used or the unused locations to locationitemsarray.
        /// limit is shared by reference across both passes, and only SharePoint paths resolved
        /// without the cache spend it.
        /// </summary>
        private void PopulateLocations(IList<string> credentialSourceNames, List<LocationItem> locationitemsarray, ref int limit, bool used)
        {
            List<FilingLocation> filingLocations = new List<FilingLocation>();
            List<FilingLocation> sharepointLocations;

            // The used flag picks which of the manager's collections is read. The per-item check
            // below tests the same flag again on each location.
            ReadOnlyCollection<FilingLocation> usedLocations = used ? locationManager.UsedLocations : locationManager.UnusedLocations;

            if (UserSettings.EnableMobileNonSharepointFiling)
            {
                // With non-SharePoint filing on, it drops only Sharepoint and Json locations whose
                // FolderName names none of the three hosts, and keeps locations of every other
                // protocol.
                var unrecognisedSharepointPath = usedLocations
                .Where(location => (location.Protocol == "Sharepoint" || location.Protocol == "Json")
                         && !credentialSourceNames.Any(credsrcName => location.FolderName.IndexOf(credsrcName, StringComparison.OrdinalIgnoreCase) >= 0
                 )).ToList();
                sharepointLocations = usedLocations.Except(unrecognisedSharepointPath).ToList();
            }
            else
            {
                // With non-SharePoint filing off, it keeps only Sharepoint and Json locations
                // whose FolderName contains one of the three host names.
                sharepointLocations = usedLocations
               .Where(location => (location.Protocol == "Sharepoint" || location.Protocol == "Json")
                        && credentialSourceNames.Any(credsrcName => location.FolderName.IndexOf(credsrcName, StringComparison.OrdinalIgnoreCase) >= 0
                )).ToList();
            }

            filingLocations.AddRange(sharepointLocations);

            var count = 0;
            var failures = 0;

            for (var index = 0; index < filingLocations.Count; index++)
            {
                try
                {
                    var filingLocation = filingLocations[index];

                    // A trailing backslash is removed so the path matches cached entries. For
                    // example, "site\lib\" becomes "site\lib".
                    var path = filingLocation.NormalisedPath.TrimEnd('\\');
                    var site = string.Empty;
                    var library_urn = string.Empty;
                    var library_title = string.Empty;
                    var folder = string.Empty;
                    var searchable = true;

                    if ((used && filingLocation.Used) || ((!used && filingLocation.Unused)))
                    {

                        if (filingLocation.Protocol == "Json")
                        {
                            // The "Json:" prefix is put back before parsing, because
                            // NormalisedPath is compared without it here.
                            var jsonLocation = JsonLocation.GetLocationFromPath("Json:" + path);
                            path = jsonLocation.GetFullPath();
                            site = jsonLocation.Site;
                            library_urn = jsonLocation.Library_urn;
                            folder = jsonLocation.Folder;
                            library_title = string.Empty;
                        }
                        else if (limit > 0 && filingLocation.Protocol == "Sharepoint")
                        {
                            // A cache hit, whether from the remote list or an earlier resolve,
                            // costs nothing against limit.
                            var locationItem = CachedLocationsList.Where(a => string.Equals(a.path, path, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                            if (locationItem == null)
                            {
                                // The count is reduced before the lookup, so a resolve that throws
                                // still spends one unit of the limit.
                                limit--;
                                Utilities.RetrieveSharePointPathDetails(path, out site, out library_urn, out library_title, out folder);

                                var locationItemForFile = new LocationItem
                                {
                                    site = site,
                                    library_urn = library_urn,
                                    library_title = library_title,
                                    folder = folder,
                                    path = path
                                };

                                // Stored in the static cache, so the next push or the unused pass
                                // reuses these details without spending the limit.
                                CachedLocationsList.Add(locationItemForFile);
                            }
                            else
                            {
                                site = locationItem.site;
                                library_urn = locationItem.library_urn;
                                folder = locationItem.folder;
                                library_title = locationItem.library_title;
                            }

                            Utilities.TryCorrectPathDetailsForCrossSitePersonalShare(path, ref site, ref library_urn, ref folder);
                        }
                        else if (filingLocation.Protocol != "Sharepoint")
                        {
                            // Other protocols send their raw Path as the folder, with no path, and
                            // are marked not searchable.
                            folder = filingLocation.Path;
                            path = string.Empty;
                            searchable = false;
                        }
                        else
                        {
                            // Reached only by SharePoint locations once limit is 0. They are
                            // dropped even when their details are already cached.
                            continue;
                        }
                        // lastusedtime uses the round-trip "o" format with the invariant culture,
                        // or null when the location has never been used. sequence is always 0
                        // here.
                        var locationItemToAdd = new LocationItem
                        {
                            id = filingLocation.Guid,
                            site = site,
                            library_urn = library_urn,
                            library_title = library_title,
                            folder = folder,
                            description = filingLocation.Description,
                            path = path,
                            collection = filingLocation.Collection,
                            sequence = 0,
                            used = filingLocation.Used,
                            lastusedtime = filingLocation.LastUsedTime == null ? (string)null : ((DateTime)filingLocation.LastUsedTime).ToString("o", CultureInfo.InvariantCulture),
                            searchable = searchable,
                        };

                        if(UserSettings.AllowMobileAdvancedSearch)
                        {
                            if (filingLocation.Protocol == "Sharepoint" || filingLocation.Protocol == "Json")
                            {
                                // Only Sharepoint and Json items get advanced search. Other
                                // protocols keep the default.
                                locationItemToAdd.advancedSearch = true;
                            }

                        }

                        locationitemsarray.Add(locationItemToAdd);
                        count++;
                    }
                }
                catch (Exception ex)
                {
                    // A failing location is logged at info level and counted, and the loop moves
                    // on to the next one.
                    Console.WriteLine("getLocationsData {0} exception: {1}", filingLocations[index].NormalisedPath, ex.Message);
                    logger.Log($"getLocationsData exception for {filingLocations[index].NormalisedPath}", ex.Message, Pellenex.Diagnostics.ReportLevelType.info);
                    failures++;
                    //continue to next search location
                }
            }

            // Throws only when at least one location failed and none was added. An empty list, or
            // one where every item was skipped, returns normally.
            if (failures > 0 && count == 0)
            {
                throw new Exception("PopulateLocations failed for all locations");
            }
        }

        private LocationsData GetLocationsData(IList<string> credentialSourceNames)
        {
            // Refreshed on every call, so each push reflects the manager's current used and unused
            // state.
            locationManager.Refresh();

            // first send used locations
            var locationitemsarray = new List<LocationItem>();
            // The default is 50 resolves per push. A registry override replaces it.
            var limit = 50; // disconnect sometimes occurs when a large number of CosmsDb items are created for a single registration on mmo.
            var key = Registry.CurrentUser.OpenSubKey(regkey);
            if (key != null)
            {
                // The cast expects a DWORD. A string value throws InvalidCastException, which
                // fails this account's push.
                limit = (int)key.GetValue("Locations Count Limit", limit);
            }
            logger.Log("Locations count limit", limit.ToString(), Pellenex.Diagnostics.ReportLevelType.info);
            // Used locations go first, so they spend the limit and take the earliest places in the
            // list. The unused pass gets whatever limit remains, for example 50 − 30 = 20.
            PopulateLocations(credentialSourceNames, locationitemsarray, ref limit, true);
            logger.Log("Locations limit remaining after used locations", limit.ToString(), Pellenex.Diagnostics.ReportLevelType.info);
            PopulateLocations(credentialSourceNames, locationitemsarray, ref limit, false);
            logger.Log("Locations limit remaining after unused locations", limit.ToString(), Pellenex.Diagnostics.ReportLevelType.info);

            //new payload size limit
            var payloadLimit = UserSettings.CloudLocationsPushMaximumLimit;
            // Trims from the end, which drops unused locations first. For example, with 100 items
            // and a limit of 60, RemoveRange(60, 40) keeps items 0 to 59. A limit of 0 or less
            // means no trimming.
            if (payloadLimit > 0 && locationitemsarray.Count > payloadLimit)
            {
                logger.Log("Reducing locations to limit", payloadLimit.ToString(), Pellenex.Diagnostics.ReportLevelType.info);
                locationitemsarray.RemoveRange(payloadLimit, locationitemsarray.Count - payloadLimit);
            }

            const long DATA_FORMAT = 0;
            return new LocationsData
            {
                comment = "written at " + DateTime.UtcNow.ToString(),
                dataformat = DATA_FORMAT,
                locations = locationitemsarray,
                settings = new Settings()
            };
        }

        private static Dictionary<string, string> GetFolderSeparators()
        {
            // Keys are protocol names, and each maps to a backslash separator. Json is the
            // protocol for cloud locations.
            var dictionary = new Dictionary<string, string>();
            if (UserSettings.EnableMobileNonSharepointFiling)
            {
                dictionary.Add("File", "\\");
                dictionary.Add("Sharepoint", "\\");
                dictionary.Add("Outlook", "\\");
                dictionary.Add("Pw", "\\");
                dictionary.Add("Viewpoint", "\\");
                dictionary.Add("Synergy", "\\");
                dictionary.Add("Quatator", "\\");
                dictionary.Add("Procore", "\\");
                dictionary.Add("Json", "\\"); //cloud locations

            }
            else
            {
                dictionary.Add("Sharepoint", "\\");
                dictionary.Add("Json", "\\"); //cloud locations
            }

            return dictionary;
        }

        private LocationsData getDummyLocationsData()
        {
            // create dummy locations list for testing
            var locationitemsarray = new List<LocationItem>();

            var count = 20;
            for (long i = 1; i <= count; i++)
            {
                LocationItem locationitem = new LocationItem
                {
                    sequence = i,
                    id = "0000" + i.ToString(),
                    description = string.Format("Location {0} @{1:dd/MM HH:mm:ss}", i, DateTime.Now),
                    path = "path " + i.ToString(),
                    collection = "a collection"
                };

                locationitemsarray.Add(locationitem);
            }

            const long DATA_FORMAT = 0;
            return new LocationsData
            {
                comment = "Test Data written at (UTC) " + DateTime.UtcNow.ToString(),
                dataformat = DATA_FORMAT,
                locations = locationitemsarray
            };
        }

        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// The one key read for certificate validation, the push diagnostics flag and the locations
        /// count limit.
        /// </summary>
        private const string regkey = @"Software\ValvaRo\Cloud";

        /// <summary>
        /// Bridge between the platform-neutral revision/coordinator core and Pellenex.Diagnostics.Logger.
        /// </summary>
        private sealed class PellenexLocationsSyncLog : ILocationsSyncLog
        {
            /// <summary>
            /// The shared logger from the owning LocationsSync, so coordinator messages land in the
            /// same log and are flushed at the end of PushLocationsAsync.
            /// </summary>
            private readonly Pellenex.Diagnostics.Logger logger;

            public PellenexLocationsSyncLog(Pellenex.Diagnostics.Logger logger)
            {
                this.logger = logger;
            }

            public void Error(string message, Exception ex = null)
            {
                // With an exception, the exception is logged. Without one, an empty detail string
                // is logged, always at error level.
                if (ex != null)
                {
                    logger.Log(message, ex, Pellenex.Diagnostics.ReportLevelType.error);
                }
                else
                {
                    logger.Log(message, string.Empty, Pellenex.Diagnostics.ReportLevelType.error);
                }
            }

            public void Info(string message)
            {
                logger.Log(message, string.Empty, Pellenex.Diagnostics.ReportLevelType.info);
            }
        }

        /// <summary>
        /// Writes the exact outbound JSON, overwritten on every push, but only when push
        /// diagnostics are switched on in registry.
        /// </summary>
        private sealed class FileUploadDiagnosticsWriter : IUploadDiagnosticsWriter
        {
            /// <summary>
            /// Comes from DebugDiagnosticsFilePath, so every account writes to the same file.
            /// </summary>
            private readonly string filePath;

            public bool Enabled { get; }

            public FileUploadDiagnosticsWriter(bool enabled, string filePath)
            {
                Enabled = enabled;
                this.filePath = filePath;
            }

            public void Write(string payloadJson)
            {
                // Write does not check Enabled itself. Whether to write is left to the caller,
                // which reads the Enabled property.
                var directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Overwrites any earlier payload in full, using WriteAllText's default encoding.
                File.WriteAllText(filePath, payloadJson);
            }
        }

        /// <summary>
        /// Durable desktop machine-cache store for the revision fingerprint, one JSON dictionary
        /// per SharePoint account.
        /// </summary>
        private sealed class FileKeyValueStore : IKeyValueStore
        {
            /// <summary>
            /// One folder per account under local application data, named with the sanitised
            /// credential source name.
            /// </summary>
            private readonly string directory;
            private readonly string filePath;

            public FileKeyValueStore(string credentialSourceName)
            {
                // The revision fingerprints live in a Cloud folder of their own under the
                // desktop's local cache root.
                var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                directory = Path.Combine(
                    localAppData,
                    "brineLix",
                    "ValvaRo",
                    "Cloud",
                    "LocationsRevision",
                    SanitizeSegment(credentialSourceName));
                filePath = Path.Combine(directory, "state.json");
            }

            public string Get(string key)
            {
                // A missing key returns null. So does a missing, unreadable or corrupt file,
                // because Load treats all of these as empty.
                return Load().TryGetValue(key, out var value) ? value : null;
            }

            public void Set(string key, string value)
            {
                // Every call reloads the whole file, so writes from another store on the same
                // account, such as the license store, are kept.
                var state = Load();
                // A null value is stored as an empty string. An unchanged value skips the disk
                // write entirely.
                var newValue = value ?? string.Empty;
                if (state.TryGetValue(key, out var oldValue) && oldValue == newValue)
                {
                    return;
                }

                state[key] = newValue;

                Directory.CreateDirectory(directory);

                // Atomic replace: a torn write must never cost the previous fingerprint.
                var tempPath = filePath + ".tmp";
                // Written to a temp file first as UTF-8 without a BOM. The real file is swapped in
                // only after the new content is fully on disk.
                File.WriteAllText(tempPath, JsonConvert.SerializeObject(state, Formatting.Indented), new UTF8Encoding(false));
                if (File.Exists(filePath))
                {
                    // File.Replace needs an existing target, so the first save moves the temp file
                    // into place instead.
                    File.Replace(tempPath, filePath, null);
                }
                else
                {
                    File.Move(tempPath, filePath);
                }
            }

            private Dictionary<string, string> Load()
            {
                try
                {
                    // A missing file is the normal first-run state, before any Set.
                    if (!File.Exists(filePath))
                    {
                        return new Dictionary<string, string>();
                    }

                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath))
                        ?? new Dictionary<string, string>();
                }
                catch (Exception)
                {
                    // An unreadable state file degrades to an empty state.
                    return new Dictionary<string, string>();
                }
            }

            private static string SanitizeSegment(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return "default";
                }

                var builder = new StringBuilder(value.Length);
                foreach (var c in value)
                {
                    builder.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
                }

                return builder.ToString();
            }
        }

    }
}
