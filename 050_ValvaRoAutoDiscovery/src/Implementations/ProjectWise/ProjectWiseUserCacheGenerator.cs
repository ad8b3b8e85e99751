/*
 * Builds a cache of users, groups and access lists from each listed data source, saves it as JSON
 * and passes it to the CMS security store, reporting progress through a BackgroundWorker.
 * RunUserCacheGeneration wraps GenerateUserCacheAsync. For each data source, that method logs in
 * through LoginUser, reads users, groups and access lists via PwDotNet into a UserCache, then logs
 * out. Counts are added to the static Statistics fields, which GetProjectWiseUserCacheUserState
 * reads back as the progress state. Output is written only after every data source finishes
 * without cancellation, and Dispose uninitializes the PwDotNet wrapper once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using ValvaRo.AutoDiscovery.Utilities;
using ValvaRo.AutoDiscovery.DataComponents.Database;
using Newtonsoft.Json;
using Pellenex.ProjectWise;

namespace ValvaRo.AutoDiscovery.Implementations.ProjectWise
{
    internal class ProjectWiseUserCacheGenerator : IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Created with the instance and torn down only in Dispose, so the generator must be
        /// disposed after its run.
        /// </summary>
        private readonly PwDotNet _projectWiseDotNetWrapper = new PwDotNet();
        private readonly CmsSecurityStore _securityStore = new CmsSecurityStore();
        /// <summary>
        /// Read only by the loop in GenerateUserCacheAsync. An empty array skips the loop, so an
        /// empty list is serialized as "[]" and still sent to the database update.
        /// </summary>
        private string[] _dataSources;

        public ProjectWiseUserCacheGenerator(string[] dataSources)
        {
            _dataSources = dataSources;
        }

        /// <summary>
        /// Any exception ends the whole run, including a failed login on any one data source. It is
        /// logged and reported as progress 0, and nothing is written for any data source.
        /// </summary>
        public async System.Threading.Tasks.Task RunUserCacheGeneration(BackgroundWorker worker)
        {
            try
            {
                await GenerateUserCacheAsync(worker);
            }
            catch (Exception exception)
            {
                LoggerWithTelemetry.Log(LogProtocol.ProjectWiseUserCache, exception);
                worker.ReportProgress(0);
            }
        }

        [SuppressMessage(
            "Microsoft.Usage",
            "CA1806:DoNotIgnoreMethodResults",
            Justification = "không có",
            MessageId = "Pellenex.ProjectWise.ProjectWiseUser",
            Scope = "member",
            Target = "ValvaRo.AutoDiscovery.Implementations.ProjectWise.ProjectWiseUserCacheGenerator.#GenerateUserCacheAsync(System.ComponentModel.BackgroundWorker)")]
        private async System.Threading.Tasks.Task GenerateUserCacheAsync(BackgroundWorker worker)
        {
            // Set by the checkpoint inside the access-list loop or by the check after each data
            // source. It decides whether output is written at the end.
            var wasCancelled = false;
            LoggerWithTelemetry.Log(LogProtocol.ProjectWiseUserCache, LogEvent.UserCacheGenerationStart);

            var userCaches = new List<UserCache>();

            foreach (var dataSource in _dataSources)
            {
                Logger.Log(LogProtocol.ProjectWiseUserCache, "Attempting user login into " + dataSource);
                LoginUser(dataSource);
                Logger.Log(LogProtocol.ProjectWiseUserCache, "User login successful");

                var userCache = new UserCache(dataSource);

                // The dictionary is keyed by identity, and its values carry the ID used below to
                // match against the by-ID user table.
                var users = PwDotNet.GetActiveUsersByIdentityLite();

                // Add fake user data for each datasource to test machines which are out of sync.
                if (Globals.Settings.AutoDiscovery.GenerateFakeIdentities)
                {
                    // A user present by ID but missing from the active list gets the synthetic
                    // identity ID + "_" + Name. For example, ID 42 with name "svc" becomes
                    // "42_svc". Dictionary.Add throws if that identity is already a key.
                    foreach (var keyValuePair in PwDotNet.GetUsersById())
                    {
                        var isFound = false;
                        foreach (var pwUser in users)
                        {
                            if (pwUser.Value.ID == keyValuePair.Key)
                            {
                                isFound = true;
                                break;
                            }
                        }

                        if (!isFound)
                        {
                            var fakeUser = new PwDotNet.ProjectWiseUser(keyValuePair.Value.ID, keyValuePair.Value.Name);
                            var identity = fakeUser.ID + "_" + fakeUser.Name;
                            fakeUser.Identity = identity;
                            users.Add(identity, fakeUser);
                        }
                    }
                }

                // The count includes any synthetic users added above. These Statistics counters
                // accumulate across data sources rather than resetting per source.
                Statistics.ProjectWise_UserCache_Users += users.Count;
                // Progress 50 with a full state carries the discovered totals. Progress 49 with a
                // partial state carries only the processed access-list count.
                worker.ReportProgress(50, GetProjectWiseUserCacheUserState(true));

                foreach (var user in users)
                {
                    userCache.AddUsersData(user.Value.ID, user.Value.Identity);
                }

                var groups = PwDotNet.GetGroupsByIdMedium();
                Statistics.ProjectWise_UserCache_Groups += groups.Count;
                worker.ReportProgress(50, GetProjectWiseUserCacheUserState(true));

                foreach (var group in groups)
                {
                    userCache.AddGroupsData(group.Key, group.Value.Name, group.Value.GetMembersLite());
                }

                var accessLists = PwDotNet.GetUserListsByIdMedium();
                Statistics.ProjectWise_UserCache_AccessListsTotal += accessLists.Count;
                worker.ReportProgress(50, GetProjectWiseUserCacheUserState(true));

                foreach (var userList in accessLists)
                {
                    userCache.AddAccessListsData(userList.Key, userList.Value.Name, userList.Value.GetMembersLite());
                    Statistics.ProjectWise_UserCache_AccessListsProcessed += 1;

                    // The processed counter is never reset between data sources, so checkpoints
                    // fall on every tenth list overall. With 25 lists in the first source, reports
                    // come at 10 and 20, then at 30 after five lists of the second source.
                    // Cancellation is only seen at these checkpoints and after each data source.
                    if (Statistics.ProjectWise_UserCache_AccessListsProcessed % 10 == 0)
                    {
                        worker.ReportProgress(49, GetProjectWiseUserCacheUserState(false));
                        if (worker.CancellationPending)
                        {
                            wasCancelled = true;
                            // Breaking leaves this data source's access-list loop; the data
                            // source is still logged out, then the outer loop stops and nothing
                            // is saved.
                            break;
                        }
                    }
                }
                // A final partial report, so the last count is shown even when it is not a
                // multiple of ten.
                worker.ReportProgress(49, GetProjectWiseUserCacheUserState(false));

                // Added even when the access-list loop was cut short, but a cancelled run never
                // saves the list.
                userCaches.Add(userCache);

                Logger.Log(LogProtocol.ProjectWiseUserCache, "Attempting user logout from " + dataSource);
                // Logs out whichever data source is currently active, which is the one LoginUser
                // just opened.
                PwDotNet.aaApi_LogoutByHandle(PwDotNet.aaApi_GetActiveDatasource());

                Statistics.ProjectWise_Queries += 1;
                Logger.Log(LogProtocol.ProjectWiseUserCache, "User logout successful");

                var telemetryDictionary = new Dictionary<string, string>
                {
                    { "dataSource", dataSource },
                    { "users", userCache.Users != null ? userCache.Users.Count.ToString() : "None" },
                    { "groups", userCache.Groups != null ? userCache.Groups.Count.ToString() : "None" },
                    { "accessLists", userCache.AccessLists != null ? userCache.AccessLists.Count.ToString() : "None" }
                };

                LoggerWithTelemetry.Log(
                    LogProtocol.ProjectWiseUserCache,
                    LogEvent.UserCacheGenerationData,
                    string.Format(
                        "UserCache for DataSource({0}) contains: " +
                        "Users:{1}" + " " +
                        "Groups:{2}" + " " +
                        "AccessLists:{3}",
                        dataSource,
                        userCache.Users != null ? userCache.Users.Count.ToString() : "None",
                        userCache.Groups != null ? userCache.Groups.Count.ToString() : "None",
                        userCache.AccessLists != null ? userCache.AccessLists.Count.ToString() : "None"),
                    telemetryDictionary);

                // This also catches a cancellation that arrived after the last access-list
                // checkpoint, before moving to the next data source.
                if (wasCancelled || worker.CancellationPending)
                {
                    wasCancelled = true;
                    break;
                }
            }

            // A cancelled run returns before writing the JSON or updating the database and
            // reports 99 rather than 100.
            if (wasCancelled)
            {
                worker.ReportProgress(99, GetProjectWiseUserCacheUserState(false));
                return;
            }

            Logger.Log(LogProtocol.ProjectWiseUserCache, "Writing User Cache to JSON");

            if (!Directory.Exists(Globals.CentralProjectWiseDiscoveryCollectionsDirectory))
            {
                Directory.CreateDirectory(Globals.CentralProjectWiseDiscoveryCollectionsDirectory);
            }

            // Overwrites any existing UserCache.json with one JSON array holding one entry per
            // data source.
            File.WriteAllText(Path.Combine(Globals.CentralProjectWiseDiscoveryCollectionsDirectory, "UserCache.json"), JsonConvert.SerializeObject(userCaches));
            Logger.Log(LogProtocol.ProjectWiseUserCache, "Finished writing User Cache to JSON");
            worker.ReportProgress(75);

            Logger.Log(LogProtocol.ProjectWiseUserCache, "Starting CMS DB User Cache Update");
            _securityStore.UpdateDatabaseFromUserCache(userCaches);
            Logger.Log(LogProtocol.ProjectWiseUserCache, "Finished CMS DB User Cache Update");

            worker.ReportProgress(100, GetProjectWiseUserCacheUserState(false));
        }

        /// <summary>
        /// The partial state sets only AccessListsProcessed. Its other properties keep their
        /// default values, so callers must tell the two shapes apart by the flag they passed.
        /// </summary>
        public ProjectWiseUserCacheUserState GetProjectWiseUserCacheUserState(bool fullUpdate)
        {
            if (fullUpdate)
            {
                return new ProjectWiseUserCacheUserState
                {
                    StartTime = Statistics.ProjectWise_UserCache_GenerationStartTime,
                    UsersDiscovered = Statistics.ProjectWise_UserCache_Users,
                    GroupsDiscovered = Statistics.ProjectWise_UserCache_Groups,
                    AccessListsDiscovered = Statistics.ProjectWise_UserCache_AccessListsTotal
                };
            }
            else
            {
                return new ProjectWiseUserCacheUserState
                {
                    AccessListsProcessed = Statistics.ProjectWise_UserCache_AccessListsProcessed
                };
            }
        }

        private static void LoginUser(string dataSource)
        {
            Logger.Log(LogProtocol.ProjectWiseUserCache, "Provided ProjectWise Data Source:" + dataSource);
            // On Windows, TrimEnd removes every trailing backslash, not just one.
            dataSource = dataSource.EndsWith("\\", StringComparison.InvariantCulture) ? dataSource.TrimEnd(Path.DirectorySeparatorChar) : dataSource;
            // Adds the "Pw:\\" prefix unless either prefix form is already there, ignoring case.
            // For example, "host:ds\" becomes "Pw:\\host:ds".
            if (
                !dataSource.StartsWith(@"Pw:\\", StringComparison.OrdinalIgnoreCase) &&
                !dataSource.StartsWith("Pw://", StringComparison.OrdinalIgnoreCase)
            )
            {
                dataSource = @"Pw:\\" + dataSource;
            }

            // Default credentials are tried first. The Connection Client token path runs only if
            // that login fails.
            if (!PwDotNet.LoginToProjectWiseWithDefaultCreds(dataSource))
            {
                try
                {
                    var token = ConnectionClientToken.GetLoginToken(dataSource);
                    if (string.IsNullOrEmpty(token))
                    {
                        throw new InvalidOperationException("Unable to get login token from Connection Client. Error: " +
                                                            GetLastErrorCompleteDetails());
                    }

                    if (!PwDotNet.LoginToProjectWiseUsingToken(dataSource, token))
                    {
                        throw new InvalidOperationException("Could not login into Projectwise using Bentley IMS. Error: " +
                                                            GetLastErrorCompleteDetails());
                    }
                }
                catch
                {
                    var completeDetails = GetLastErrorCompleteDetails();
                    var exception = new InvalidOperationException("Could not login into Projectwise. Error: " + completeDetails);

                    LoggerWithTelemetry.Log(LogProtocol.ProjectWiseUserCache, exception);

                    throw exception;
                }
            }
        }

        /// <summary>
        /// Reads the PwDotNet last-error id, detail and message, and formats them with the
        /// invariant culture as "message; detail; Error code:id".
        /// </summary>
        private static string GetLastErrorCompleteDetails()
        {
            var errorId = PwDotNet.aaApi_GetLastErrorId();
            var errorDetail = PwDotNet.aaApi_GetLastErrorDetail();
            var errorMessage = PwDotNet.aaApi_GetLastErrorMessage();

            return string.Format(
                CultureInfo.InvariantCulture,
                "ProjectWise returned the following. {0}; {1}; Error code:{2}",
                errorMessage,
                errorDetail,
                errorId
            );
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work, and _disposed makes repeat calls do nothing.
        /// Dispose(false) releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _projectWiseDotNetWrapper.Uninitialize();

                _disposed = true;
            }
        }
        /// <summary>
        /// Skips discovery and login. It deserializes a UserCache list from a fixed file path and
        /// sends it straight to the same database update as a normal run, with no progress
        /// reporting.
        /// </summary>
        internal void RunUserCacheGenerationFromFile()
        {
            string path = @"C:\Users\example.user\Repos\dm\Applications\DM\ValvaRo\ValvaRo.AutoDiscovery\bin\Debug\CentralAutoDiscovery\ProjectWise\Collections\TestCacheFolder\UserCache.json";

            List<UserCache> userCaches = JsonConvert.DeserializeObject<List<UserCache>>(File.ReadAllText(path));

            Logger.Log(LogProtocol.ProjectWiseUserCache, "ProjectWise User Cache Fill Test Start");
            _securityStore.UpdateDatabaseFromUserCache(userCaches);
            Logger.Log(LogProtocol.ProjectWiseUserCache, "ProjectWise User Cache Fill Test End");
        }
    }
}
