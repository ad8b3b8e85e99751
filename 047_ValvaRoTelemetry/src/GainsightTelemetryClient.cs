/*
 * Sends product telemetry to Gainsight PX behind the ITelemetryClient interface. Every public
 * method catches its own exceptions and reports them to the shared telemetry log. Calls must come
 * in order. Initialize configures the SDK and sets _initialized. Identify hashes the email into a
 * user ID, pushes environment context, binds user and account, and sets _identified. Track
 * forwards events only once both flags are set. Shutdown flushes and disposes the SDK, clears both
 * flags and releases the logger singleton.
 */
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace ValvaRo.Telemetry
{
    /// <summary>
    /// Gainsight PX SDK implementation of <see cref="ITelemetryClient"/>.
    /// Wraps every SDK call in its own try/catch — a telemetry error must never
    /// surface in production.
    /// </summary>
    public class GainsightTelemetryClient : ITelemetryClient
    {
        /// <summary>
        /// Set only by an Identify that gets past its SDK call; Track drops every event while it is
        /// false.
        /// </summary>
        private bool _identified = false;
        /// <summary>
        /// Set at the end of a successful Initialize and cleared by the SDK error callback or by
        /// Shutdown; Identify and Track return early while it is false.
        /// </summary>
        private bool _initialized = false;
        private TelemetryConfig _config;

        // Writes through the shared TelemetryLogger singleton so SDK lifecycle failures
        // (init, identify, track) land in the same log file as the rest of the pipeline.
        // Swallows logging exceptions — telemetry failures must never surface.
        private static void LogTelemetry(string message, ReportLevelType level = ReportLevelType.Info, string data = null)
        {
            try
            {
                // A null data argument is logged as an empty string.
                TelemetryLogger.Instance.Log(message, data ?? string.Empty, level);
            }
            catch
            {
                // never let diagnostics kill telemetry
            }
        }


        public void Initialize(TelemetryConfig config)
        {
            // Stored even when telemetry is disabled. With Enabled false the method returns before
            // _initialized is set, so Identify and Track do nothing.
            _config = config;
            if (!config.Enabled) return;
            try
            {
                // Only the exact string "EU" selects the EU host; any other value, including "eu"
                // or null, routes to US. The default config gives EU with a 30-minute session
                // timeout.
                var options = new GainsightPX.Config.Builder
                {
                    Enabled = true,
                    DataCenter = config.DataCenter == "EU"
                        ? GainsightPX.Config.PXHost.EU
                        : GainsightPX.Config.PXHost.US,
                    SessionTimeout = TimeSpan.FromMinutes(config.SessionTimeoutMinutes),
                    DurableQueueDirectoryName = config.QueueDirectory,
                    QueueLimit = config.QueueLimit,
                    EngagementsEnabled = config.EngagementsEnabled,
                    LogLevel = GainsightPX.Logger.Level.DebugWithConsole
                }.Build();

                GainsightPX.Gainsight.Initialize(config.ProductTag, options,
                    (error, x) =>
                    {
                        // Runs when the SDK reports an initialization failure; it logs the
                        // reported user ID and message and clears _initialized.
                        LogTelemetry("Gainsight initialization failed, User ID " + error.PXUserId + ", message " + x.Message, ReportLevelType.Error);
                        _initialized = false;
                    });
                GainsightPX.Gainsight.Client?.Flush(); // Flush the queue to send any events that were queued up before Identify is called.
                // Each event's delivery outcome is logged: success at Info level with its type and
                // message ID, failure as a Warning with the error text.
                GainsightPX.Gainsight.Client.Succeeded += (action) =>
                {
                    LogTelemetry("Event sent: " + action.Type + " - " + action.MessageId);
                };

                GainsightPX.Gainsight.Client.Failed += (action, error) =>
                {
                    LogTelemetry("Event failed: " + action.Type + " - " + action.MessageId + ": " + error.Message, ReportLevelType.Warning);
                };


                // Reached only if nothing above threw; an exception goes to the catch and leaves
                // the flag false.
                _initialized = true;
                LogTelemetry("Initialized");
            }
            catch (Exception ex)
            {
                LogTelemetry("Initialize failed: " + ex.Message, ReportLevelType.Error);
            }
        }

        public void Identify(string email, string appVersion, string licenseType,
            string installType, string authMethod, string accountId, string accountName)
        {
            // A blank or null email skips identification entirely, so _identified stays false and
            // no events are tracked.
            if (!_initialized || string.IsNullOrWhiteSpace(email)) return;
            try
            {
                // The user ID is the SHA-256 hex of the normalized email, so the same address
                // gives the same ID across sessions and machines.
                var pxUserId = HashEmail(email);

                var user = new GainsightPX.Model.User(pxUserId)
                {
                    Email = email,
                    CustomAttributes = new Dictionary<string, object>
                    {
                        { "appversion",    appVersion    ?? "unknown" },
                        { "userlicensetype", licenseType ?? "unknown" },
                        { "userauthmethod", authMethod   ?? "unknown" }
                    }
                };

                // PX requires a non-null account id; the connection GUID is used as proxy
                var pxAccountId = !string.IsNullOrWhiteSpace(accountId) ? accountId : "-";
                // When accountId is blank the account ID becomes "-". A blank accountName falls
                // back to that ID, so such an account is also named "-".
                var account = new GainsightPX.Model.Account(pxAccountId)
                {
                    Name = !string.IsNullOrWhiteSpace(accountName) ? accountName : pxAccountId
                };
                // Context is set before the SDK Identify call. If gathering it throws, the catch
                // skips Identify, _identified stays false and Track ignores events.
                SetGlobalContext(appVersion, licenseType, installType, authMethod);

                GainsightPX.Gainsight.Client.Identify(user, account);
                // Must be set before the session_started call, because Track's _identified check
                // would otherwise drop it.
                _identified = true;
                Track("session_started", new Dictionary<string, object>
                {
                    { "date", DateTime.UtcNow.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) },
                    { "time", DateTime.UtcNow.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) }
                });
                LogTelemetry("Identified: " + pxUserId);
            }
            catch (Exception ex)
            {
                LogTelemetry("Identify failed: " + ex.Message, ReportLevelType.Error);
            }
        }

        public void Track(string eventName, Dictionary<string, object> properties = null)
        {
            if (!_initialized || !_identified || string.IsNullOrWhiteSpace(eventName)) return;
            try
            {
                // A null property set is sent as an empty dictionary.
                var props = properties ?? new Dictionary<string, object>();
                GainsightPX.Gainsight.Client.Track(eventName, props);
                LogTelemetry("Track: " + eventName);
            }
            catch (Exception ex)
            {
                LogTelemetry("Track failed: " + ex.Message, ReportLevelType.Error);
            }
        }

        public void Shutdown()
        {
            try
            {
                // Flushing before Dispose gives queued events a chance to be sent; the
                // null-conditional skips it when no client exists.
                GainsightPX.Gainsight.Client?.Flush();
                GainsightPX.Gainsight.Dispose();
                // Clearing both flags makes Identify and Track no-ops until Initialize runs again.
                _initialized = false;
                _identified = false;
                // Logged before the logger is flushed and released so that this message reaches
                // the log. Releasing disposes the singleton, and a later log call creates a new
                // one.
                LogTelemetry("Shutdown");
                TelemetryLogger.Instance.Flush();
                TelemetryLogger.ReleaseCurrentInstance();
            }
            catch (Exception ex)
            {
                LogTelemetry("Shutdown failed: " + ex.Message, ReportLevelType.Error);
            }
        }

        // ------------------------------------------------------------------ helpers

        private void SetGlobalContext(string appVersion, string licenseType, string installType, string authMethod)
        {
            var win = EnvironmentData.getWinData();
            var outlook = EnvironmentData.getOutlookData();
            var product = TelemetryHelper.GetInstalledProductInfo();
            // All values are attached as global context in one chained statement. Null inputs and
            // null registry fields become "unknown", and a null config counts as NowMode false.
            // The architectures are lowercased enum names such as "x64", and a UBR of 5739 is sent
            // as the string "5739".
            GainsightPX.Gainsight.Client.SetContext("NowMode", _config?.NowModeEnabled ?? false)
                .SetContext("Version", appVersion ?? "unknown")
                .SetContext("Product", product.Product)
                .SetContext("ProductCode", product.ProductCode)
                .SetContext("LicenseType", licenseType ?? "unknown")
                .SetContext("InstallationType", installType ?? "unknown")
                .SetContext("AuthMethod", authMethod ?? "unknown")
                .SetContext("Architecture", System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant())
                .SetContext("OsArchitecture", System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant())
                .SetContext("OperatingSystem", Environment.OSVersion.VersionString)
                .SetContext("ProductName", win.productName ?? "unknown")
                .SetContext("CurrentBuild", win.currentBuild ?? "unknown")
                .SetContext("ReleaseId", win.releaseId ?? "unknown")
                .SetContext("Ubr", win.ubr?.ToString() ?? "unknown")
                .SetContext("CtrPlatform", outlook.ctrPlatform ?? "unknown")
                .SetContext("CtrVersion", outlook.ctrVersion ?? "unknown")
                .SetContext("CtrUpdateChannel", outlook.ctrUpdateChannel ?? "unknown")
                .SetContext("CtrProductReleaseIds", outlook.ctrProductReleaseIds ?? "unknown")
                .SetContext("CtrClientCulture", outlook.ctrClientCulture ?? "unknown")
                .SetContext("Language", System.Globalization.CultureInfo.CurrentUICulture.Name);
        }

        // Produces a deterministic, fixed-length anonymous identifier from the user's
        // email. The email is trimmed and lowercased first, then SHA-256 hashed, so
        // addresses differing only in case or surrounding spaces resolve to the same value.
        // It replaces the email in telemetry events with a stable ID.
        // Output is 64 lowercase hex chars.
        private static string HashEmail(string email)
        {
            string normalised = email.Trim().ToLowerInvariant();
            using (SHA256 sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(normalised));
                // SHA-256 yields 32 bytes, so a capacity of 64 fits the hex string exactly.
                var sb = new StringBuilder(bytes.Length * 2);
                foreach (byte b in bytes)
                {
                    // Each byte becomes two zero-padded lowercase hex digits, so 10 becomes "0a".
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
