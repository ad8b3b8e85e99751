/*
 * Checks that each comma-separated ProjectWise data source can be logged into and out of, and
 * reports progress through a BackgroundWorker. ValidateDataSources walks the sources in order. For
 * each one it calls LoginUser, which normalizes the name and tries default credentials and then a
 * Connection Client token, and afterwards logs out of the active data source. Failures are logged
 * and counted in Statistics without stopping the loop. Disposing uninitializes the wrapper created
 * with the validator.
 */
using ValvaRo.AutoDiscovery.Utilities;
using Pellenex.ProjectWise;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;

namespace ValvaRo.AutoDiscovery.Implementations.ProjectWise
{
    internal class ProjectWiseValidationUserState
    {
        public int DataSourcesValidated { get; set; }
    }

    internal class ProjectWiseValidator: IDisposable
    {
        private readonly PwDotNet _projectWiseDotNetWrapper = new PwDotNet();
        private bool _disposed;
        private readonly string[] _dataSources;
        public ProjectWiseValidator(string dataSources)
        {
            // Entries are not trimmed, so "a, b" yields " b" with its leading space, and an empty
            // string gives one empty entry.
            _dataSources = dataSources.Split(',');
        }
        /// <summary>
        /// Returns true only if every source logged in and out. Each success reports 50 percent
        /// with the current count, and the final report is 100 when all passed or 0 otherwise.
        /// </summary>
        public async Task<bool> ValidateDataSources(BackgroundWorker worker)
        {
            bool allFine = true;
            Logger.Log(LogProtocol.ProjectWise, "Starting DataSource(s) Validation");
            foreach (string dataSource in _dataSources)
            {
                Logger.Log(LogProtocol.ProjectWise, "Attempting login for DataSource:" + dataSource);
                try
                {
                    LoginUser(dataSource);
                    Logger.Log(LogProtocol.ProjectWise, "Login Successful");
                    Logger.Log(LogProtocol.ProjectWise, "Logging out");
                    try
                    {
                        // Logout uses the active data source handle, not the name given to
                        // LoginUser.
                        PwDotNet.aaApi_LogoutByHandle(PwDotNet.aaApi_GetActiveDatasource());
                        Logger.Log(LogProtocol.ProjectWise, "Logout Successful");
                        Statistics.ProjectWise_DataSourcesValidated++;
                        worker.ReportProgress(50, GetProjectWiseValidationUserState());
                        
                    }
                    catch (Exception)
                    {
                        // A logout failure still fails validation, even though the login worked.
                        allFine = false;
                        Logger.Log(LogProtocol.ProjectWise, "Logout Failed");
                        Statistics.ProjectWise_Errors++;
                    }
                }
                catch (Exception)
                {
                    allFine = false;
                    Logger.Log(LogProtocol.ProjectWise, "Login Failed");
                    Statistics.ProjectWise_Errors++;
                }
            }
            if (allFine)
            {
                worker.ReportProgress(100);
            }
            else
            {
                worker.ReportProgress(0);
            }
            return allFine;
        }
        /// <summary>
        /// Returns normally when already logged in, or when default credentials or a Connection
        /// Client token succeed; every other path throws InvalidOperationException. A name ending
        /// in a backslash has its trailing separators trimmed, and "Pw:\\" is prepended unless
        /// either prefix is present, so "srv:ds\\" becomes "Pw:\\srv:ds".
        /// </summary>
        private static void LoginUser(string dataSource)
        {
            Logger.Log(LogProtocol.ProjectWise, "Provided ProjectWise Data Source:" + dataSource);
            // Build the datasource
            dataSource = dataSource.EndsWith("\\") ? dataSource.TrimEnd(System.IO.Path.DirectorySeparatorChar) : dataSource;
            // Projectwise requires datasource to startwith Pw:// or Pw:\\
            if (!dataSource.StartsWith(@"Pw:\\", StringComparison.OrdinalIgnoreCase) &&
                !dataSource.StartsWith("Pw://", StringComparison.OrdinalIgnoreCase))
                dataSource = @"Pw:\\" + dataSource;
            if (PwDotNet.IsLoggedIn(dataSource)) return;
            // try login using Identity Management System
            if (!PwDotNet.LoginToProjectWiseWithDefaultCreds(dataSource))
            {
                // The catch below also catches both throws in this block and any exception from
                // GetLoginToken, so callers always get the outer "Could not login" message.
                try
                {
                    // try login using Projectwise Connection Client
                    String token = ConnectionClientToken.GetLoginToken(dataSource);
                    if (String.IsNullOrEmpty(token))
                        throw new InvalidOperationException("Unable to get login token from Connection Client. Error: " + GetLastErrorCompleteDetails());
                    if (PwDotNet.LoginToProjectWiseUsingToken(dataSource, token))
                        return;
                    throw new InvalidOperationException("Could not login into Projectwise using Bentley IMS. Error: " + GetLastErrorCompleteDetails());
                }
                catch
                {
                    // Details are read again here, so the logged and thrown text uses whatever
                    // ProjectWise reports as its last error at this point.
                    string error = GetLastErrorCompleteDetails();
                    Logger.Log(LogProtocol.ProjectWise, "Error occured while authenticating user");
                    Logger.Log(LogProtocol.ProjectWise, error);
                    throw new InvalidOperationException("Could not login into Projectwise. Error: " + error);
                }
            }
        }
        /// <summary>
        /// Copies the Statistics counter into a new object, so each progress report carries a
        /// snapshot rather than a live value.
        /// </summary>
        public ProjectWiseValidationUserState GetProjectWiseValidationUserState()
        {
            return new ProjectWiseValidationUserState()
            {
                DataSourcesValidated=Statistics.ProjectWise_DataSourcesValidated
            };
        }
        /// <summary>
        /// Formats the reason, detail and numeric code with the invariant culture, so the text does
        /// not vary with locale.
        /// </summary>
        private static string GetLastErrorCompleteDetails()
        {
            int errorCode = PwDotNet.aaApi_GetLastErrorId();
            string errorMessage = PwDotNet.aaApi_GetLastErrorDetail();
            string reason = PwDotNet.aaApi_GetLastErrorMessage();
            return string.Format(CultureInfo.InvariantCulture, "ProjectWise returned the following. {0}; {1}; Error code:{2}",
                reason, errorMessage, errorCode);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The _disposed flag makes repeated Dispose calls no-ops, and a call with disposing false
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _projectWiseDotNetWrapper.Uninitialize();
                _disposed = true;
            }
        }
    }
}
