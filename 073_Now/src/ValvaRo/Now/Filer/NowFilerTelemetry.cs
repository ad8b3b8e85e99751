/*
 * Wraps the shared telemetry client for the filer. Initialise builds and configures a client and
 * registers it with TelemetryClientFactory, after which Identify and Shutdown act on
 * TelemetryClientFactory.Instance. Each step logs and swallows its own exceptions, so a telemetry
 * failure never reaches the caller.
 */
using System;

using ValvaRo.Telemetry;
using Common.Registry;
using Common.Utilities;

namespace ValvaRo.Now.Filer
{
    internal static class NowFilerTelemetry
    {
        internal static void Initialise()
        {
            try
            {
                var client = new GainsightTelemetryClient();
                TelemetryConfig tConfig = new TelemetryConfig
                {
                    Enabled = true,
                    DataCenter = "EU",
                    ClientType = "new_outlook",
                    NowModeEnabled = UserSettings.Nowmode,
                    ProductTag = TelemetryHelper.ResolveProductTag(Features.GetAccountId())
                };

                client.Initialize(tConfig);

                // The client is registered only after Initialize returns; if configuration throws,
                // this method sets no client.
                TelemetryClientFactory.Set(client);
            }
            catch (Exception ex)
            {
                Util.LogException("NowFilerTelemetry.Initialise", ex);
            }
        }

        internal static void Identify(string email)
        {
            // A null or empty email is ignored before the factory is touched.
            if (string.IsNullOrEmpty(email)) return;
            try
            {
                TelemetryClientFactory.Instance.Identify(
						email,
						Features.GetAppVersion(),
                        Features.GetLicenseType(),
                        Features.GetInstallationType(),
                        "SSO",
                        Features.GetAccountId(),
                        Features.GetCustomerName());
            }
            catch (Exception ex)
            {
                Util.LogException("NowFilerTelemetry.Identify", ex);
            }
        }

        internal static void Shutdown()
        {
            try
            {
                TelemetryClientFactory.Instance.Shutdown();
            }
            catch (Exception ex)
            {
                Util.LogException("NowFilerTelemetry.Shutdown", ex);
            }
        }
    }
}
