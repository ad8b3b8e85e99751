/*
 * Sets up Graph-based authentication for SharePoint under the "sharepointgraph" protocol, passing
 * a client id, the requested scopes and a dialog title to the base class through its fields. It
 * also checks whether a token works for a given host by sending an authenticated GET to that
 * site's _api/web/title endpoint. A success status means the host belongs to the tenancy, while
 * any failure is logged and reported as false.
 */
using global::Common.Registry;

using Pellenex.Diagnostics;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

using Windows = ValvaRo.Authentication.Credential.WindowsCredentialManager;

namespace ValvaRo.Authentication.Credential
{
    public class SharepointGraphCredentialManager
        : GraphCredentialManagerBase
    {
        private static readonly string protocol = "sharepointgraph";

        public SharepointGraphCredentialManager()
            : base(protocol)
        {
            string Id = UserSettings.GraphCredentialManagerClientId;

            // A blank or whitespace-only setting falls back to a fixed id, so clientId is never
            // empty.
            if (string.IsNullOrWhiteSpace(Id))
            {
                Id = "00000000-0000-0000-0000-000000000000";
            }

            // These delegated permissions cover search and read/write access to files and sites;
            // they are copied into the base field as an array.
            List<string> graphScopes = new List<string>() { "Sites.Search.All", "MyFiles.Read", "MyFiles.Write", "AllSites.Read", "AllSites.Write" };

            clientId = Id;
            scopes = graphScopes.ToArray();
            title = "Sharepoint Graph Authentication";
        }


        protected override bool IsValidHostNameForTenancy(string authToken, string resourceIdentifier)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    string requestUrl = $"https://{resourceIdentifier}/_api/web/title";
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

                    //Code to do GET Request to SITES _api/web/title
                    var response = client.GetAsync(requestUrl).Result;

                    // Any 2xx status passes; a non-success status falls through to false without
                    // being logged.
                    if (response.IsSuccessStatusCode == true)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Network errors, a malformed URL or a failed request end up here; the error is
                // logged with the protocol and host, and the method returns false.
                AuthenticationLogger.Instance.Log($"Hostname check for sharepoint tenancy failed for {Protocol}:{resourceIdentifier}", e, ReportLevelType.Error);
            }

            return false;
        }
    }
}
