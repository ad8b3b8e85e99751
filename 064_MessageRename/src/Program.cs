/*
 * Command-line entry point that takes exactly one argument, the configuration path, loads it and
 * runs a Cleaner inside library startup and MAPI and session setup. Reports from this class, the
 * configuration and the cleaner all go through Log, which writes to standard error as text lines
 * or as one JSON-style object per line. The static debug and jsonOutput flags are set once the
 * configuration loads; until then only errors are written, as plain text.
 */
namespace MessageRename
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Web;
    using Cyredor.Search.Mm;
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.BatchFiling;

    public class Program
    {
        /// <summary>
        /// Both flags stay false until CreateConfiguration sets them, which is why argument errors
        /// are always plain text and always shown.
        /// </summary>
        private static bool debug;
        private static bool jsonOutput;

        public static void Main(string[] args)
        {
            bool okay = false;

            // Zero arguments or more than one only logs an error; the configuration is then never
            // read.
            switch (args.Length)
            {
                case 0:
                    Log(new Report(ReportLevelType.Error, "Program", PrivacyLevelType.Private, "Missing configuration argument", null));
                    break;
                case 1:
                    okay = true;
                    break;
                default:
                    Log(new Report(ReportLevelType.Error, "Program", PrivacyLevelType.Private, "Too many arguments", null));
                    break;
            }

            if (okay)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                // The controller is disposed when the using block ends, whether cleaning finishes
                // or throws.
                using (StartupController controller = new StartupController("ValvaRo", assembly))
                {
                    Configuration configuration = CreateConfiguration(args[0]);

                    if (configuration != null)
                    {
                        Clean(configuration);
                    }
                }
            }
        }

        private static Configuration CreateConfiguration(string configurationFile)
        {
            try
            {
                Configuration result = new Configuration(configurationFile);
                // The flags are copied and the handler attached before Dump, so the dump is
                // already filtered and formatted by the configured settings.
                debug = result.Debug;
                jsonOutput = result.JsonOutput;
                result.Announce += Configuration_Announce;
                result.Dump();
                return result;
            }
            catch (Exception exception)
            {
                // Any failure while loading the file is logged with its message and turns into
                // null, which makes Main skip cleaning.
                Log(new Report(ReportLevelType.Error, "Program", PrivacyLevelType.Private, "Unable to read configuration file", exception.Message));
                return null;
            }
        }

        private static void Clean(Configuration configuration)
        {
            // MAPI
            Cyredor.Search.Mm.StartupController.InitialiseMapi();

            try
            {
                // FAL
                Cyredor.Search.Mm.StartupController.InitialiseSession();

                try
                {
                    using (Session session = new Session())
                    {
                        string root = configuration.RootFolder;
                        bool reuseOutlookSession = configuration.ReuseOutlookSession;
                        string deleteFolder = configuration.DeleteFolder;
                        int suffixLimit = configuration.SuffixLimit;
                        string[] extensions = configuration.Extensions;

                        // The HashSet uses the default comparer, so extension matching in Cleaner
                        // is case-sensitive: .MSG does not match .msg.
                        Cleaner cleaner = new Cleaner(session, root, reuseOutlookSession, deleteFolder, suffixLimit, new HashSet<string>(extensions));
                        cleaner.Announce += Cleaner_Announce;

                        cleaner.Execute();
                    }
                }
                finally
                {
                    // FAL
                    Cyredor.Search.Mm.StartupController.TerminateSession();
                }
            }
            finally
            {
                // MAPI
                Cyredor.Search.Mm.StartupController.TerminateMapi();
            }
        }

        private static void Log(Report message)
        {
            if (jsonOutput)
            {
                LogJson(message);
                return;
            }

            LogUnstructured(message);
        }

        private static void LogUnstructured(Report message)
        {
            const ReportLevelType Quietest = ReportLevelType.Error;

            // With debug off only reports at Error or above are written; with debug on everything
            // from Debug upward is written.
            ReportLevelType level = debug ? ReportLevelType.Debug : Quietest;

            if (message.ReportLevel >= level)
            {
                string context = message.Context;
                ReportLevelType reportLevel = message.ReportLevel;
                PrivacyLevelType privacyLevel = message.PrivacyLevel;
                string text = message.Message;
                string data = message.Data;
                string thread = message.ThreadName;

                string result;

                if (data != null)
                {
                    // Fields come out in the order level, privacy, thread, context, text, then
                    // data in parentheses when there is any.
                    result = string.Format(CultureInfo.CurrentCulture, "{1}: {3}: {4}: {0}: {2} ({5})", context, reportLevel.ToString("G"), text, privacyLevel.ToString("G"), thread, data);
                }
                else
                {
                    result = string.Format(CultureInfo.CurrentCulture, "{1}: {3}: {4}: {0}: {2}", context, reportLevel.ToString("G"), text, privacyLevel.ToString("G"), thread);
                }

                Console.Error.WriteLine(result);
            }
        }

        private static void LogJson(Report message)
        {
            const ReportLevelType Quietest = ReportLevelType.Error;

            ReportLevelType level = debug ? ReportLevelType.Debug : Quietest;

            if (message.ReportLevel >= level)
            {
                // The text values are escaped for the quoted fields.
                string context = HttpUtility.JavaScriptStringEncode(message.Context);
                ReportLevelType reportLevel = message.ReportLevel;
                PrivacyLevelType privacyLevel = message.PrivacyLevel;
                string text = HttpUtility.JavaScriptStringEncode(message.Message);
                string data = message.Data;
                string thread = HttpUtility.JavaScriptStringEncode(message.ThreadName);

                string result;

                if (data != null)
                {
                    // Doubled braces are literal braces in string.Format; data is escaped only in
                    // this branch because a null data field is left out entirely.
                    result = string.Format(CultureInfo.CurrentCulture, "{{reportLevel: \"{1}\", privacyLevel: \"{3}\", threadName: \"{4}\", context: \"{0}\", message: \"{2}\", data: \"{5}\"}}", context, reportLevel.ToString("G"), text, privacyLevel.ToString("G"), thread, HttpUtility.JavaScriptStringEncode(data));
                }
                else
                {
                    result = string.Format(CultureInfo.CurrentCulture, "{{reportLevel: \"{1}\", privacyLevel: \"{3}\", threadName: \"{4}\", context: \"{0}\", message: \"{2}\"}}", context, reportLevel.ToString("G"), text, privacyLevel.ToString("G"), thread);
                }

                Console.Error.WriteLine(result);
            }
        }

        /// <summary>
        /// Both event handlers feed the same Log, so reports from the cleaner and from the
        /// configuration share one output format and filter.
        /// </summary>
        private static void Cleaner_Announce(object sender, ReportEventArgs e)
        {
            Log(e.Message);
        }

        private static void Configuration_Announce(object sender, ReportEventArgs e)
        {
            Log(e.Message);
        }
    }
}
