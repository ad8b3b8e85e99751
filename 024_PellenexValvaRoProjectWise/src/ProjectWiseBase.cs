/*
 * Wraps the wrapper's lifetime together with application-id and error-text helpers, exposed as
 * public or protected members for derived classes; these helpers match the private ones in
 * ProjectWiseAdapter. The constructor initialises the wrapper, Dispose uninitialises it once, and
 * BuildApplicationId throws through CheckDisposed after disposal.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Pellenex.Diagnostics;
using Pellenex.ProjectWise;

namespace Pellenex.ValvaRo.ProjectWise
{
    public class ProjectWiseBase : IDisposable
    {
        private bool disposed = false;

        private readonly Pellenex.ProjectWise.PwDotNet projectWiseDotNetWrapper = new PwDotNet();

        public ProjectWiseBase()
        {
            this.projectWiseDotNetWrapper.Initialize();
        }

        /// <summary>
        /// GetExtension keeps the dot, so "mail.msg" gives ".msg"; a path without an extension
        /// yields "", and BuildApplicationId then throws ArgumentNullException.
        /// </summary>
        public int BuildApplicationIdFromPath(string path)
        {
            ProjectWiseLogger.Instance.Log("Build ApplicationId from path", path, Diagnostics.ReportLevelType.MethodTrace);

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            return this.BuildApplicationId(Path.GetExtension(path));
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                this.projectWiseDotNetWrapper.Uninitialize();
                this.disposed = true;
            }
        }

        /// <summary>
        /// Falls back to the default application when the extension has none, so a 0 result means
        /// both lookups returned 0.
        /// </summary>
        public int BuildApplicationId(string extension)
        {
            ProjectWiseLogger.Instance.Log("Build ApplicationId - extension", extension, Diagnostics.ReportLevelType.MethodTrace);

            if (string.IsNullOrWhiteSpace(extension))
            {
                throw new ArgumentNullException("extension");
            }

            this.CheckDisposed();

            int appid = PwDotNet.aaApi_GetFExtensionApplication(extension);
            if (0 == appid)
            {
                appid = PwDotNet.aaApi_GetFExtensionDefaultApplication();
            }

            ProjectWiseLogger.Instance.Log("Built ApplicationId", appid.ToString(), Diagnostics.ReportLevelType.MethodTrace);

            return appid;
        }

        protected void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Formats message, detail and code from whatever the wrapper currently holds as last
        /// error.
        /// </summary>
        protected string GetLastErrorCompleteDetails()
        {
            int errorCode = PwDotNet.aaApi_GetLastErrorId();
            string errorDetails = PwDotNet.aaApi_GetLastErrorDetail();
            string errorMessage = PwDotNet.aaApi_GetLastErrorMessage();
            return string.Format(CultureInfo.InvariantCulture, "ProjectWise returned the following. {0}; {1}; Error code:{2}", errorMessage, errorDetails, errorCode);
        }
    }
}
