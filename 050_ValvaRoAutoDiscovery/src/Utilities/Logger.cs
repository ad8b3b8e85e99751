/*
 * Appends timestamped entries to a Log.txt file in a per-area folder chosen from LogProtocol,
 * creating the folder when it is missing. Two public Log overloads take either a text message or
 * an exception. Each maps the area to its Globals directory and hands the entry to a private
 * overload, which opens the file in append mode, writes one entry and closes it.
 * PerformanceCheckerLog is separate: it writes its own file in the SharePoint logs folder and
 * replaces any earlier content.
 */
using System;
using System.IO;


namespace ValvaRo.AutoDiscovery.Utilities
{
    public static class Logger
    {
        /// <summary>
        /// A value that matches no case falls out of the switch, so the entry is dropped silently
        /// and no error is raised.
        /// </summary>
        public static void Log(LogProtocol logProtocol, string text)
        {
            switch (logProtocol)
            {
                case LogProtocol.Teams:
                    {
                        // The folder is checked before every write, so logging keeps working even
                        // if the folder is removed during a run; the private overloads assume the
                        // folder already exists.
                        if (!Directory.Exists(Globals.TeamsLogsDirectory)) { Directory.CreateDirectory(Globals.TeamsLogsDirectory); }
                        Log(text, Globals.TeamsLogsDirectory);
                        break;
                    }
                case LogProtocol.FileSystem:
                    {
                        if (!Directory.Exists(Globals.FileSystemLogsDirectory)) { Directory.CreateDirectory(Globals.FileSystemLogsDirectory); }
                        Log(text, Globals.FileSystemLogsDirectory);
                        break;
                    }
                case LogProtocol.SharePoint:
                    {
                        if (!Directory.Exists(Globals.SharePointLogsDirectory)) { Directory.CreateDirectory(Globals.SharePointLogsDirectory); }
                        Log(text, Globals.SharePointLogsDirectory);
                        break;
                    }
                case LogProtocol.Metadata:
                    {
                        if (!Directory.Exists(Globals.MetadataLogsDirectory)) { Directory.CreateDirectory(Globals.MetadataLogsDirectory); }
                        Log(text, Globals.MetadataLogsDirectory);
                        break;
                    }
                case LogProtocol.OneDrive:
                    {
                        if (!Directory.Exists(Globals.OneDriveLogsDirectory)) { Directory.CreateDirectory(Globals.OneDriveLogsDirectory); }
                        Log(text, Globals.OneDriveLogsDirectory);
                        break;
                    }
                case LogProtocol.CentralDiscovery:
                    {
                        if (!Directory.Exists(Globals.CentralDiscoveryLogsDirectory)) { Directory.CreateDirectory(Globals.CentralDiscoveryLogsDirectory); }
                        Log(text, Globals.CentralDiscoveryLogsDirectory);
                        break;
                    }
                case LogProtocol.ProjectWise:
                    {
                        if (!Directory.Exists(Globals.ProjectWiseLogsDirectory)) { Directory.CreateDirectory(Globals.ProjectWiseLogsDirectory); }
                        Log(text, Globals.ProjectWiseLogsDirectory);
                        break;
                    }
                case LogProtocol.ProjectWiseUserCache:
                    {
                        if (!Directory.Exists(Globals.ProjectWiseUserCacheLogsDirectory)) { Directory.CreateDirectory(Globals.ProjectWiseUserCacheLogsDirectory); }
                        Log(text, Globals.ProjectWiseUserCacheLogsDirectory);
                        break;
                    }
            }
        }

        /// <summary>
        /// Uses the same area-to-folder mapping as the text overload. A change to one switch must
        /// be made in the other too, or text and exception entries for an area end up in different
        /// files.
        /// </summary>
        public static void Log(LogProtocol logProtocol, Exception e)
        {
            switch (logProtocol)
            {
                case LogProtocol.Teams:
                    {
                        if (!Directory.Exists(Globals.TeamsLogsDirectory)) { Directory.CreateDirectory(Globals.TeamsLogsDirectory); }
                        Log(e, Globals.TeamsLogsDirectory);
                        break;
                    }
                case LogProtocol.FileSystem:
                    {
                        if (!Directory.Exists(Globals.FileSystemLogsDirectory)) { Directory.CreateDirectory(Globals.FileSystemLogsDirectory); }
                        Log(e, Globals.FileSystemLogsDirectory);
                        break;
                    }
                case LogProtocol.SharePoint:
                    {
                        if (!Directory.Exists(Globals.SharePointLogsDirectory)) { Directory.CreateDirectory(Globals.SharePointLogsDirectory); }
                        Log(e, Globals.SharePointLogsDirectory);
                        break;
                    }
                case LogProtocol.Metadata:
                    {
                        if (!Directory.Exists(Globals.MetadataLogsDirectory)) { Directory.CreateDirectory(Globals.MetadataLogsDirectory); }
                        Log(e, Globals.MetadataLogsDirectory);
                        break;
                    }
                case LogProtocol.OneDrive:
                    {
                        if (!Directory.Exists(Globals.OneDriveLogsDirectory)) { Directory.CreateDirectory(Globals.OneDriveLogsDirectory); }
                        Log(e, Globals.OneDriveLogsDirectory);
                        break;
                    }
                case LogProtocol.CentralDiscovery:
                    {
                        if (!Directory.Exists(Globals.CentralDiscoveryLogsDirectory)) { Directory.CreateDirectory(Globals.CentralDiscoveryLogsDirectory); }
                        Log(e, Globals.CentralDiscoveryLogsDirectory);
                        break;
                    }
                case LogProtocol.ProjectWise:
                    {
                        if (!Directory.Exists(Globals.ProjectWiseLogsDirectory)) { Directory.CreateDirectory(Globals.ProjectWiseLogsDirectory); }
                        Log(e, Globals.ProjectWiseLogsDirectory);
                        break;
                    }
                case LogProtocol.ProjectWiseUserCache:
                    {
                        if (!Directory.Exists(Globals.ProjectWiseUserCacheLogsDirectory)) { Directory.CreateDirectory(Globals.ProjectWiseUserCacheLogsDirectory); }
                        Log(e, Globals.ProjectWiseUserCacheLogsDirectory);
                        break;
                    }
            }
        }

        /// <summary>
        /// Deletes any earlier file before writing, so only the latest text survives and the append
        /// flag has no lasting effect. CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public static void PerformanceCheckerLog(string text)
        {
            Directory.CreateDirectory(Globals.SharePointLogsDirectory);
            string fullPath = Path.Combine(Globals.SharePointLogsDirectory, "PerformanceCheckerLog.txt");
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }

            using (StreamWriter sw = new StreamWriter(fullPath, true))
            {
                sw.WriteLine(text);
            }
        }

        /// <summary>
        /// Opens and closes the file for each entry, so every line reaches disk before the method
        /// returns. The prefix is DateTime.Now in the current culture's format followed by " - ".
        /// </summary>
        private static void Log(string text, string logsFolder)
        {
            string fname = "Log.txt";
            using (StreamWriter sw = new StreamWriter(Path.Combine(logsFolder, fname), true))
            {
                sw.Write(DateTime.Now.ToString() + " - ");
                sw.WriteLine(text);
            }
        }

        /// <summary>
        /// An entry holds the timestamp and message on one line, then the message of the first
        /// inner exception only (deeper ones are not followed), then the stack trace, then a blank
        /// line that separates entries.
        /// </summary>
        private static void Log(Exception e, string logsFolder)
        {
            string fname = "Log.txt";
            using (StreamWriter sw = new StreamWriter(Path.Combine(logsFolder, fname), true))
            {
                sw.Write(DateTime.Now.ToString() + " - ");
                sw.WriteLine(e.Message);
                if (e.InnerException != null)
                {
                    sw.WriteLine(e.InnerException.Message);
                }
                sw.WriteLine(e.StackTrace);
                sw.WriteLine();
            }
        }
    }
}
