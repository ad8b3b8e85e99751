// Stands in for the MIP File SDK (Microsoft.InformationProtection.File: FileProfileSettings, FileEngineSettings and the
// file profile, engine and handler). The handler reads the file itself: an Office compound file holding an
// "EncryptedPackage" stream, or (with enable_msg_file_type) a message holding a "message.rpmsg" attachment, is protected.
// Protected content needs a token from the engine's auth delegate and a protection service to take it; none is
// reachable here, so it is refused with AccessDeniedException. Content without protection is committed unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.InformationProtection.Exceptions;

namespace Microsoft.InformationProtection.File
{
    public class FileProfileSettings
    {
        public FileProfileSettings(MipContext mipContext, CacheStorageType cacheStorageType, IConsentDelegate consentDelegate)
        {
            MipContext = mipContext;
            CacheStorageType = cacheStorageType;
            ConsentDelegate = consentDelegate;
        }

        public MipContext MipContext { get; }

        public CacheStorageType CacheStorageType { get; }

        public IConsentDelegate ConsentDelegate { get; }
    }

    public class FileEngineSettings
    {
        public FileEngineSettings(string engineId, IAuthDelegate authDelegate, string clientData, string locale)
        {
            EngineId = engineId;
            AuthDelegate = authDelegate;
            ClientData = clientData;
            Locale = locale;
        }

        public string EngineId { get; }

        public IAuthDelegate AuthDelegate { get; }

        public string ClientData { get; }

        public string Locale { get; }

        public Identity Identity { get; set; }

        public List<KeyValuePair<string, string>> CustomSettings { get; set; } = new List<KeyValuePair<string, string>>();

        public bool ProtectionOnlyEngine { get; set; }
    }

    public class FileProfile
    {
        internal FileProfile(FileProfileSettings settings)
        {
            Settings = settings;
        }

        public FileProfileSettings Settings { get; }

        public Task<FileEngine> AddEngineAsync(FileEngineSettings settings)
        {
            return Task.FromResult(new FileEngine(settings));
        }
    }

    public class FileEngine
    {
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        internal FileEngine(FileEngineSettings settings)
        {
            Settings = settings;
        }

        public FileEngineSettings Settings { get; }

        public Task<FileHandler> CreateFileHandlerAsync(string inputFilePath, string actualFilePath, bool isAuditDiscoveryEnabled, object fileExecutionState, bool isGetSensitivityLabelAuditDiscoveryEnabled)
        {
            return Task.Run(() =>
            {
                byte[] content = System.IO.File.ReadAllBytes(inputFilePath);
                if (IsProtected(content, actualFilePath))
                {
                    string token;
                    try
                    {
                        token = Settings.AuthDelegate.AcquireToken(Settings.Identity, "https://login.microsoftonline.com/common", "https://aadrm.com", null);
                    }
                    catch (Exception e)
                    {
                        throw new AccessDeniedException(e.Message);
                    }
                    if (string.IsNullOrEmpty(token))
                        throw new AccessDeniedException("No token was given for protected content");
                    throw new AccessDeniedException("The token was not accepted: no protection service is reachable");
                }
                return new FileHandler(content);
            });
        }

        private bool IsProtected(byte[] content, string actualFilePath)
        {
            if (content.Length < CompoundFileSignature.Length || !content.Take(CompoundFileSignature.Length).SequenceEqual(CompoundFileSignature))
                return false;
            if (Contains(content, Encoding.Unicode.GetBytes("EncryptedPackage")))
                return true;
            bool msgEnabled = Settings.CustomSettings.Any(s => s.Key == "enable_msg_file_type" && s.Value == "true");
            return msgEnabled && Path.GetExtension(actualFilePath).Equals(".msg", StringComparison.OrdinalIgnoreCase) &&
                   Contains(content, Encoding.Unicode.GetBytes("message.rpmsg"));
        }

        private static bool Contains(byte[] content, byte[] marker)
        {
            for (int i = 0; i + marker.Length <= content.Length; i++)
            {
                int j = 0;
                while (j < marker.Length && content[i + j] == marker[j])
                    j++;
                if (j == marker.Length)
                    return true;
            }
            return false;
        }
    }

    public class FileHandler
    {
        private readonly byte[] content;

        internal FileHandler(byte[] content)
        {
            this.content = content;
        }

        public void RemoveProtection()
        {
            // Only content without protection reaches a handler here, so there is nothing to take off.
        }

        public Task<bool> CommitAsync(string outputFilePath)
        {
            System.IO.File.WriteAllBytes(outputFilePath, content);
            return Task.FromResult(true);
        }
    }
}
