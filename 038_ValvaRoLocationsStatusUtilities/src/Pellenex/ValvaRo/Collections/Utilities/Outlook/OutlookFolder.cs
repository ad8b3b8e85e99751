/*
 * Resolves "Outlook:" location strings to Outlook MAPI folders through COM interop. A location
 * holds either a backslash-separated folder path or, when it has no backslash, an entry id.
 * GetPath turns an entry id into a folder path, GetPublicFolderEntryId goes the other way for
 * public-folder stores, and GetFolderByPath walks folder names down from a session root. Each
 * method releases the COM objects it creates itself, and any folder it returns is the caller's to
 * release. A registry value under the current user's key turns Outlook location status on or off.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace Pellenex.ValvaRo.Collections.Utilities.Outlook
{
    public class OutlookFolder
    {
        private static string registryKeyPath = @"Software\brineLix\ValvaRo";
        public static string GetPath(string folderPath)
        {
            string path = string.Empty;
            if (!folderPath.StartsWith("Outlook:", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentNullException("folderPath");
            }
            // Strips the eight-character "Outlook:" prefix. A remainder without a backslash is
            // treated as an entry id and replaced by that folder's path; if the lookup fails, the
            // raw remainder is returned.
            string mvalue = folderPath.Substring(8);
            path = mvalue;
            if (!mvalue.Contains("\\"))
            {
                try
                {
                    MAPIFolder folder = GetFolderByEntryId(mvalue);
                    try
                    {
                        if (folder != null)
                            path = folder.FolderPath;
                    }
                    finally
                    {
                        if (folder != null)
                            Marshal.ReleaseComObject(folder);
                    }
                }
                catch (COMException)
                {
                    // Suppress any exceptions that may happen if the folder does not exist
                }
            }
            return path;
        }

        public static string GetPublicFolderEntryId(string folderPath)
        {
            string result = string.Empty;
            if (!folderPath.StartsWith("Outlook:", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentNullException("folderPath");
            }
            string value = folderPath.Substring(8);
            // A path-form value gives an entry id only if the folder is in an Exchange
            // public-folder store. Mailbox folders and failed lookups give an empty string. An
            // entry-id value is returned unchanged.
            if (value.Contains("\\"))
            {
                try
                {
                    MAPIFolder folder = GetFolderByPath(value);
                    try
                    {
                        if (folder != null && folder.Store.ExchangeStoreType == OlExchangeStoreType.olExchangePublicFolder)
                            result = folder.EntryID;
                    }
                    finally
                    {
                        if (folder != null)
                            Marshal.ReleaseComObject(folder);
                    }
                }
                catch (COMException) // Suppress any exceptions that may happen if the folder does not exist
                {
                    result = string.Empty;
                }
            }
            else
            {
                result = value;
            }

            return result;
        }

        public static MAPIFolder GetFolderByPath(string folderPath)
        {
            return GetFolderByPath(folderPath, '\\');
        }

        private static MAPIFolder GetFolderByPath(string path, char folderSeparator)
        {
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException("path");

            // Empty segments are dropped, so "\\Mailbox\Inbox" and "Mailbox\Inbox" both give
            // ["Mailbox", "Inbox"]. The first name picks a top-level folder of the session and
            // each later name a child folder.
            string[] folders = path.Split(new char[] { folderSeparator }, StringSplitOptions.RemoveEmptyEntries);
            int pathsIndexCount = folders.Length;

            if (pathsIndexCount > 0)
            {
                Microsoft.Office.Interop.Outlook.Application app = new Microsoft.Office.Interop.Outlook.Application();
                try
                {
                    MAPIFolder folder = app.Session.Folders[folders[0]];
                    for (int i = 1; i < pathsIndexCount; i++)
                    {
                        string name = folders[i];

                        // At each step the parent folder and its Folders collection are released
                        // after the child is fetched, so only the last folder is still live on
                        // return. A failed name lookup reaches the caller as an exception.
                        Folders subFolders = folder.Folders;
                        try
                        {
                            Marshal.ReleaseComObject(folder);

                            folder = subFolders[name];
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(subFolders);
                        }

                    }
                    return folder;
                }
                finally
                {
                    Marshal.ReleaseComObject(app);
                }
            }

            // A path made only of separators returns null without starting Outlook.
            return null;
        }

        private static MAPIFolder GetFolderByEntryId(string entryId)
        {
            Microsoft.Office.Interop.Outlook.Application app = new Microsoft.Office.Interop.Outlook.Application();
            try
            {
                NameSpace mapi = app.GetNamespace("MAPI");
                try
                {
                    return GetFolderByEntryId(mapi, entryId);
                }
                finally
                {
                    Marshal.ReleaseComObject(mapi);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(app);
            }
        }

        private static MAPIFolder GetFolderByEntryId(NameSpace mapi, string entryId)
        {
            if (mapi == null)
            {
                throw new ArgumentNullException("mapi");
            }
            if (entryId == null)
            {
                throw new ArgumentNullException("entryId");
            }
            try
            {
                // Invalid ids (ArgumentException) and COM failures both return null, so GetPath
                // falls back to the raw value.
                return ((_NameSpace)mapi).GetFolderFromID(entryId);
            }
            catch (System.ArgumentException)
            {
                return null;
            }
            catch (COMException)
            {
                return null;
            }
        }

        public static bool IsShowOutlookLocationStatusEnabled()
        {
            // CreateSubKey opens the key and creates it if missing, so on first use the key is
            // empty and the method returns false. A stored value must convert to bool, e.g. the
            // string "True" or the DWORD 1; other text throws FormatException.
            RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryKeyPath);
            string registryValue = "EnableOutlookLocationStatus";
            var result = false;
            if (null != registryKey)
            {
                var registryValueToCheck = registryKey.GetValue(registryValue);
                if (null != registryValueToCheck)
                {
                    result = Convert.ToBoolean(registryValueToCheck, CultureInfo.InvariantCulture);
                }
            }
            return result;
        }
    }
}
