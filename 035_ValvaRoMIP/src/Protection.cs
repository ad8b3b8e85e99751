/*
 * Removes MIP protection from a file and writes the unprotected result to a second path. The
 * static constructor fixes the application identity and a local data folder once. Unprotect then
 * builds the SDK chain in a set order: context, file profile, protection-only engine and file
 * handler. It blocks on each async step. AuthDelegateImplementation and
 * ConsentDelegateImplementation supply the token and consent callbacks, and access-denied failures
 * are mapped to the two token exception types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Common.Registry;
using Microsoft.InformationProtection;
using Microsoft.InformationProtection.Exceptions;
using Microsoft.InformationProtection.File;

namespace ValvaRo.MIP
{
    public class Protection
    {
        private static readonly string appId;

        private static readonly string appName;

        private static readonly string appVersion;

        private static readonly string dataDir;

        /// <summary>
        /// A missing or blank application id or name falls back to a built-in default, while the
        /// version is fixed.
        /// </summary>
        static Protection()
        {
            appId = UserSettings.MIPAppId;
            if (string.IsNullOrWhiteSpace(appId)) appId = "<MIP_APP_ID>";
            appName = UserSettings.MIPAppName;
            if (string.IsNullOrWhiteSpace(appName)) appName = "ValvaRo MIP";

            appVersion = "1.0.0";
            // Expands to the user's local application data folder, which is the folder handed to
            // the MIP context and its on-disk encrypted cache.
            dataDir =
                Environment.ExpandEnvironmentVariables("%localappdata%\\ValvaRo\\Data\\");
        }

        public static void Unprotect(string inputFilePath, string outputFilePath)
        {
            try
            {
                Microsoft.InformationProtection.MIP.Initialize(MipComponent.File);

                var appInfo = new ApplicationInfo
                {
                    ApplicationId = appId,
                    ApplicationName = appName,
                    ApplicationVersion = appVersion
                };

                var authDelegateImplementation = new AuthDelegateImplementation();
                //MIP Context Setup
                var mipContext = Microsoft.InformationProtection.MIP.CreateMipContext(appInfo, dataDir, LogLevel.Trace, null, null, null);

                //MIP File Profile Setup
                var profileSettings =
                    new FileProfileSettings(mipContext, CacheStorageType.OnDiskEncrypted,
                        new ConsentDelegateImplementation());
                // Each async SDK call is run through Task.Run and read via Result, so any failure
                // arrives wrapped in an AggregateException, which the catch below unpacks.
                var fileProfile = Task.Run(async () => await Microsoft.InformationProtection.MIP.LoadFileProfileAsync(profileSettings)).Result;

                //MIP File Engine Setup
                var customsettings = new List<KeyValuePair<string, string>>();
                customsettings.Add(
                    new KeyValuePair<string, string>("enable_msg_file_type", "true"));
                var engineSettings =
                    new FileEngineSettings("MIP", authDelegateImplementation, "", System.Globalization.CultureInfo.CurrentCulture.Name);
                engineSettings.Identity = new Identity("MIP");
                engineSettings.CustomSettings = customsettings;
                // Limits the engine to protection operations, since only removal is needed.
                engineSettings.ProtectionOnlyEngine = true;
                var fileEngine = Task.Run(async () => await fileProfile.AddEngineAsync(engineSettings)).Result;

                //File Handler created to remove protection
                var handler = Task.Run(async () =>
                    await fileEngine.CreateFileHandlerAsync(inputFilePath,
                        inputFilePath, true, null, true)).Result;

                // This only stages the removal, and CommitAsync then writes the unprotected
                // content to outputFilePath.
                handler.RemoveProtection();
                var commitResult =
                    Task.Run(async () => await handler.CommitAsync(outputFilePath)).Result;

                handler = null;
                fileEngine = null;
                fileProfile = null;
                mipContext = null;
            }

            catch (AggregateException aggexception)
            {
                // The first AccessDeniedException found decides the outcome. If its message
                // carries the marker from AcquireToken, no token was obtained; otherwise the token
                // was refused. With no such exception, the original AggregateException is
                // rethrown.
                foreach (var exception in aggexception.Flatten().InnerExceptions)
                    if (exception is AccessDeniedException) 
                    {
                        if (exception.Message.Contains("VALVARO_MIP_TOKEN_UNAVAILABLE"))
                        {
                            throw new MIPTokenNotProvidedException(exception.Message, exception);
                        }
                        throw new MIPTokenNotAcceptedException(exception.Message, exception);
                    }
                throw;
            }
        }
    }
}
