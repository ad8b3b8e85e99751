/*
 * Reads the program's settings from a configuration source, given as a path or a stream, into
 * read-only properties, with a default filled in for each missing value. Both constructors call
 * Load, so every value is read during construction. Dump reports each setting through the Announce
 * event.
 */
namespace MessageRename
{
    using System;
    using System.IO;
    using Pellenex.Diagnostics;
    using Pellenex.Json.Configuration;

    public sealed class Configuration : ConfigurationReader, IReporter
    {
        private string root;
        private bool reuseOutlookSession;
        private bool jsonOutput;
        private string deleteFolder;
        private int suffixLimit;
        private string[] extensions;
        private bool debug;
        /// <summary>
        /// Separator used only by Load to split the extensions list.
        /// </summary>
        private Char delimiter;

        public Configuration(string path)
            : base(path)
        {
            this.Load();
        }

        public Configuration(Stream input)
            : base(input)
        {
            this.Load();
        }

        public event EventHandler<ReportEventArgs> Announce;

        public string RootFolder
        {
            get
            {
                return this.root;
            }
        }

        public bool ReuseOutlookSession
        {
            get
            {
                return this.reuseOutlookSession;
            }
        }

        public bool JsonOutput
        {
            get
            {
                return this.jsonOutput;
            }
        }

        public string DeleteFolder
        {
            get
            {
                return this.deleteFolder;
            }
        }

        public int SuffixLimit
        {
            get
            {
                return this.suffixLimit;
            }
        }

        public bool Debug
        {
            get
            {
                return this.debug;
            }
        }

        public string[] Extensions
        {
            get
            {
                return this.extensions;
            }
        }

        /// <summary>
        /// Each value goes out at Debug level with Private privacy, so it appears only when a
        /// listener's filter lets Debug through.
        /// </summary>
        public void Dump()
        {
            this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Private, "Configuration: Root", this.RootFolder));
            this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Private, "Configuration: ReuseOutlookSession", this.ReuseOutlookSession.ToString()));
            this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Private, "Configuration: JsonOutput", this.JsonOutput.ToString()));
            this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Private, "Configuration: DeleteFolder", this.DeleteFolder));
            this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Private, "Configuration: SuffixLimit", this.SuffixLimit.ToString()));
            this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Private, "Configuration: Debug", this.Debug.ToString()));
            this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Private, "Configuration: Extensions", string.Join(",", this.Extensions)));
        }

        private void OnAnnounce(Report message)
        {
            // The null-conditional call skips raising the event when nothing is subscribed, so
            // Dump without a listener has no visible effect.
            this.Announce?.Invoke(this, new ReportEventArgs(message));
        }

        /// <summary>
        /// delimiter must be read before extensions, which are split on it; with the default comma,
        /// .msg,.eml yields two entries. Keys under //Cleaner/ hold the cleaner settings, and the
        /// others are global flags. The defaults are root c:\, delete folder Deleted\ with the
        /// trailing backslash Cleaner requires, and a suffix limit of 10.
        /// </summary>
        private void Load()
        {
            this.debug = this.GetBooleanValue("//debug", false);
            this.delimiter = this.GetCharValue("//delimiter", ',');
            this.reuseOutlookSession = this.GetBooleanValue("//reuseOutlookSession", false);
            this.jsonOutput = this.GetBooleanValue("//jsonOutput", false);

            this.root = this.GetStringValue("//Cleaner/root", @"c:\");
            this.deleteFolder = this.GetStringValue("//Cleaner/deleteFolder", @"Deleted\");
            this.suffixLimit = this.GetIntValue("//Cleaner/suffixLimit", 10);
            this.extensions = this.GetStringValues("//Cleaner/extensions", this.delimiter);
        }
    }
}
