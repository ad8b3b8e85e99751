/*
 * Logs in to a SharePoint server, calling UserProfile.Authenticate repeatedly while it fails and
 * counting failures per server authority in a static dictionary. Nothing in this class lowers or
 * removes a count. Once a server reaches the limit, later calls for any path on it return null at
 * once without trying.
 */
using ValvaRo.Authentication;
using Microsoft.SharePoint.Client;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.SharePoint.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvaRo.SharePoint.REST
{
    public class Manager
    {
        /// <summary>
        /// Across all calls, a server gets at most this many counted failed attempts.
        /// </summary>
        private static int credentialsRequestLimtPerServerPath = 3;
        /// <summary>
        /// Keyed by the authority from GetLeftPart; values only grow.
        /// </summary>
        private static Dictionary<string, int> loginFailedList = new Dictionary<string, int>();

        /// <summary>
        /// Returns the credentials left in spo by the last attempt, which is the successful one
        /// when any succeeds. A server already at the limit gets no attempt and yields null.
        /// </summary>
        public static SharePointOnlineCredentials Login(string sharepointPath)
        {
            bool hasAuthenticated = false;
            var graphEndpoint = string.Empty;
            SharePointOnlineCredentials spo = null;
            // The key is the scheme and host of the path.
            graphEndpoint = new Uri(sharepointPath).GetLeftPart(UriPartial.Authority);

            bool retryForAuthentication = true;
            do
            {
                // The failure count is keyed on the server, so all paths on one server
                // share the limit of 3.
                if (!loginFailedList.Keys.Contains(graphEndpoint) || loginFailedList[graphEndpoint] < credentialsRequestLimtPerServerPath)
                {
                    try
                    {
                        hasAuthenticated = UserProfile.Authenticate(sharepointPath, graphEndpoint, out spo);

                        if (!hasAuthenticated)
                        {
                            if (!retryForAuthentication)
                            {
                                break;
                            }

                            if (loginFailedList.Keys.Contains(graphEndpoint))
                            {
                                int failedCount = loginFailedList[graphEndpoint];
                                loginFailedList[graphEndpoint] = ++failedCount;
                            }
                            else
                            {
                                loginFailedList.Add(graphEndpoint, 1);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // An exception counts as a failed attempt.
                        loginFailedList[graphEndpoint] = loginFailedList.TryGetValue(graphEndpoint, out int failedCount) ? failedCount + 1 : 1;
                        SharePointLogger.Instance.Log("Authentication failed for user. Will be prompted for credentials" + sharepointPath, exception, ReportLevelType.WARN);
                    }
                }
            } while (!hasAuthenticated && loginFailedList[graphEndpoint] < credentialsRequestLimtPerServerPath);

            return spo;
        }
    }
}
