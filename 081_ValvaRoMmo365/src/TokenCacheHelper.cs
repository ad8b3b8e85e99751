/*
 * Saves an MSAL token cache to a file for the current user, encrypted with Windows DPAPI.
 * EnableSerialization hooks both callbacks into the cache. Before each access the file, if
 * present, is decrypted and loaded without clearing what the cache already holds. After an access
 * that changed the cache, it is serialized, encrypted and written back. One shared lock keeps
 * these reads and writes from overlapping within the process.
 */
using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Security.Cryptography;

namespace ValvaRo.Mmo365
{
    internal static class TokenCacheHelper
    {
        private static readonly object FileLock = new object();

        public static void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // When no file exists yet, null is passed in and the in-memory cache stays as it
                // is.
                args.TokenCache.DeserializeMsalV3(File.Exists(TokenFile)
                        ? ProtectedData.Unprotect(File.ReadAllBytes(TokenFile), null, DataProtectionScope.CurrentUser)
                        : null, shouldClearExistingCache : false);
            }
        }
        public static string TokenFile
        {
            get
            {
                var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The path is rebuilt from the local application data folder on every read.
                // Because of the CurrentUser scope, only the same Windows user can decrypt the
                // file.
                return Path.Combine(localAppDataPath, "brineLix", "ValvaRo", "Tokens", "mmtoken.bin");
            }
        }

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    // reflect changes in the persistent store
                    Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
                    File.WriteAllBytes(TokenFile, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                }
            }
        }
    }
}
