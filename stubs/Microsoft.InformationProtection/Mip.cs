// Stands in for the MIP SDK's core types (Microsoft.InformationProtection: MIP, MipContext, ApplicationInfo, Identity,
// the auth and consent delegates and the enums the callers name). No protection service is reached from here: the
// context and profile keep what they were given, and the file engine works on the files themselves.
using System;
using System.Threading.Tasks;
using Microsoft.InformationProtection.File;

namespace Microsoft.InformationProtection
{
    public enum MipComponent
    {
        Policy = 0,
        File = 1,
        Protection = 2,
        Upe = 3,
    }

    public enum LogLevel
    {
        Trace = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
    }

    public enum CacheStorageType
    {
        InMemory = 0,
        OnDisk = 1,
        OnDiskEncrypted = 2,
    }

    public enum Consent
    {
        AcceptAlways = 0,
        Accept = 1,
        Reject = 2,
    }

    public class ApplicationInfo
    {
        public string ApplicationId { get; set; }

        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }
    }

    public class Identity
    {
        public Identity(string email)
        {
            Email = email;
        }

        public string Email { get; }
    }

    public interface IAuthDelegate
    {
        string AcquireToken(Identity identity, string authority, string resource, string claims);
    }

    public interface IConsentDelegate
    {
        Consent GetUserConsent(string url);
    }

    public class MipContext
    {
        internal MipContext(ApplicationInfo appInfo, string path)
        {
            ApplicationInfo = appInfo;
            Path = path;
        }

        public ApplicationInfo ApplicationInfo { get; }

        public string Path { get; }
    }

    public static class MIP
    {
        private static MipComponent? initialized;

        public static void Initialize(MipComponent component)
        {
            initialized = component;
        }

        public static MipContext CreateMipContext(ApplicationInfo appInfo, string path, LogLevel minimumLogLevel, object loggerDelegate, object storageDelegate, object telemetryConfiguration)
        {
            if (initialized == null)
                throw new InvalidOperationException("MIP.Initialize must be called first");
            return new MipContext(appInfo, path);
        }

        public static Task<FileProfile> LoadFileProfileAsync(FileProfileSettings settings)
        {
            return Task.FromResult(new FileProfile(settings));
        }
    }
}
