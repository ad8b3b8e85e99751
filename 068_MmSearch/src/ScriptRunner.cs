using Microsoft.Win32;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Windows.Forms;
namespace MmSearch
{
    /// <summary>
    /// Locates the search scripts and reports each one
    /// </summary>
    internal class ScriptRunner : Pellenex.Diagnostics.IReporter
    {
        /// <summary>
        /// Holds extra search directories
        /// </summary>
        private readonly HashSet<string> extraSearchDirectories =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds the location of the root standard folder
        /// </summary>
        private readonly string rootStandardFolder;

        /// <summary>
        /// The ValvaRo version
        /// </summary>
        private readonly string version;

        /// <summary>
        /// The company name
        /// </summary>
        private readonly string companyName;

        /// <summary>
        /// The product name
        /// </summary>
        private readonly string productName;

        /// <summary>
        /// The search module reporter event
        /// </summary>
        public event EventHandler<Pellenex.Diagnostics.ReportEventArgs> Announce;

        /// <summary>
        /// Initialises a new instance of the ScriptRunner class
        /// </summary>
        /// <param name="rootStandardFolder">The root directory containing 'standard folders'</param>
        /// <param name="version">The version number</param>
        /// <param name="companyName">The company name</param>
        /// <param name="productName">The product name</param>
        /// <param name="globalObjects">The global objects</param>
        /// <param name="debug">True to enable debugging of scripts</param>
        public ScriptRunner(
            string rootStandardFolder,
            string version,
            string companyName,
            string productName,
            IEnumerable<Tuple<string,object>> globalObjects,
            bool debug)
        {
            if (string.IsNullOrWhiteSpace(rootStandardFolder))
            {
                throw new ArgumentNullException("rootStandardFolder");
            }

            if (string.IsNullOrWhiteSpace(version))
            {
                throw new ArgumentNullException("version");
            }

            if (string.IsNullOrWhiteSpace(companyName))
            {
                throw new ArgumentNullException("companyName");
            }

            if (string.IsNullOrWhiteSpace(productName))
            {
                throw new ArgumentNullException("productName");
            }

            if (globalObjects == null)
            {
                throw new ArgumentNullException("globalObjects");
            }

            this.rootStandardFolder = rootStandardFolder;
            this.version = version;
            this.companyName = companyName;
            this.productName = productName;
        }

        /// <summary>
        /// Executes the search scripts, if any can be found
        /// </summary>
        public void ExecuteScripts()
        {
            // Standard scripts run before user scripts, so the machine registry, then the standard
            // folder, then the user registry, then the per-user folder are reported in that order,
            // and their directories are added to the search paths in that order too.
            ExecuteStandardScripts();
            ExecuteUserScripts();
        }

        /// <summary>
        /// Raises the Announce event
        /// </summary>
        /// <param name="message">The message</param>
        private void OnAnnounce(Report message)
        {
            var handler = Announce;

            if (handler != null)
            {
                handler(this, new ReportEventArgs(message));
            }
        }

        #region Standard Registry and directory scripts

        /// <summary>
        /// Executes the scripts defined by the standard registry and directories
        /// </summary>
        private void ExecuteStandardScripts()
        {
            ExecuteStandardRegistryScripts();
            ExecuteStandardDirectoryScripts();
        }

        /// <summary>
        /// Executes user scripts
        /// </summary>
        private void ExecuteUserScripts()
        {
            ExecuteUserRegistryScripts();
            ExecuteUserDirectoryScripts();
        }

        /// <summary>
        /// Executes the 'standard' registry scripts that are defined by the HKEY_LOCAL_MACHINE
        /// registry entry containing a the product version.  Each value contains the path to
        /// the script file.
        /// </summary>
        private void ExecuteStandardRegistryScripts()
        {
            // OpenSubKey returns null when the key does not exist, so a machine with no registered
            // scripts is skipped without a report.
            var key = BuildRegistrySubKey(Registry.LocalMachine);

            if (key != null)
            {
                ExecuteRegistryScripts(key);
            }
        }

        /// <summary>
        /// Executes the 'standard' directory scripts
        /// </summary>
        private void ExecuteStandardDirectoryScripts()
        {
            // The standard scripts live in a "Search Scripts" folder directly under the root
            // standard folder.
            var directoryPath = Path.Combine(rootStandardFolder, "Search Scripts");
            ExecuteDirectoryScripts(directoryPath);
        }

        /// <summary>
        /// Executes the 'user' registry scripts that are defined by the HKEY_CURRENT_USER
        /// registry entry containing a the product version.  Each value contains the path to
        /// the script file.
        /// </summary>
        private void ExecuteUserRegistryScripts()
        {
            // A missing user key returns null and is skipped, as for the machine key.
            var key = BuildRegistrySubKey(Registry.CurrentUser);
            if (key != null)
            {
                ExecuteRegistryScripts(key);
            }
        }

        /// <summary>
        /// Builds the search script registry path
        /// </summary>
        /// <returns></returns>
        private string BuildRegistryPath()
        {
            // The invariant culture keeps the path the same on every locale; for company "A",
            // product "B" and version "1.0" the path is Software\A\B\Search\Scripts\1.0.
            return string.Format( CultureInfo.InvariantCulture, @"Software\{0}\{1}\Search\Scripts\{2}", companyName, productName, version);
        }

        /// <summary>
        /// Builds the search script registry subkey
        /// </summary>
        /// <param name="key">The key to search under</param>
        /// <returns></returns>
        private RegistryKey BuildRegistrySubKey(RegistryKey key)
        {
            var keyPath = BuildRegistryPath();
            // The key is opened read-only, and the result is null when the path is absent.
            return key.OpenSubKey(keyPath);
        }

        /// <summary>
        /// Executes the 'user' directory scripts
        /// </summary>
        private void ExecuteUserDirectoryScripts()
        {
            // For company "A" and product "B" this gives the roaming application data folder
            // followed by A\B\Search Scripts.
            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), companyName, productName, "Search Scripts");

            ExecuteDirectoryScripts(path);
        }

        /// <summary>
        /// Executes the registry scripts contained at the given key location.
        /// </summary>
        /// <param name="key">The key pointing to the scripts registry location</param>
        private void ExecuteRegistryScripts(RegistryKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // Each value under the key names one script; the value names themselves are not used.
            foreach (var value in key.GetValueNames())
            {
                // Only plain string values are read, so expandable strings, numbers and binary
                // values are ignored.
                if (key.GetValueKind(value) == RegistryValueKind.String)
                {
                    // A blank path throws out of this loop, so the remaining values under the key
                    // are not processed; a missing file is reported as a warning and skipped.
                    var script = (string)key.GetValue(value);
                    try
                    {
                        ExecuteScript(script);
                    }
                    catch (IOException)
                    {
                        OnAnnounce(new Report(ReportLevelType.Warning, this, PrivacyLevelType.None, "Script not found", script));
                    }
                }
            }
        }

        /// <summary>
        /// Executes the scripts contained within a directory
        /// </summary>
        /// <param name="directory">The directory</param>
        private void ExecuteDirectoryScripts(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentNullException("directory");
            }

            // Do an enumerator, so that scripts are executed as they're found.
            // Also, have a try/catch so that failure to find one folder doesn't
            // stop scripts from being found elsewhere
            try
            {
                // EnumerateFiles yields paths lazily, so scripts are reported as they are found. A
                // missing folder throws DirectoryNotFoundException, which derives from
                // IOException, so it becomes the warning below rather than stopping the other
                // folders.
                var scripts = Directory.EnumerateFiles(directory, "*.py");
                ExecuteScripts(scripts);
            }
            catch (IOException)
            {
                // Only the directory path is reported, at warning level, and enumeration of this
                // folder ends there.
                OnAnnounce(new Report(ReportLevelType.Warning, this, PrivacyLevelType.None, "Directory enumeration error", directory));
            }
        }

        /// <summary>
        /// Executes a set of scripts
        /// </summary>
        /// <param name="paths">The paths to the scripts</param>
        private void ExecuteScripts(IEnumerable<string> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }

            foreach (var path in paths)
            {
                ExecuteScript(path);
            }
        }

        /// <summary>
        /// Executes a script at the given path
        /// </summary>
        /// <param name="path">The path to the script</param>
        private void ExecuteScript(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Script not found", path);
            }

            // The script's own folder is recorded before the script is announced, so the "Adding
            // search path" report comes first for a new folder.
            UpdateSearchPaths(Path.GetDirectoryName(path));
            OnAnnounce(new Report(this, PrivacyLevelType.None, "Executing script", path));
        }

        private void UpdateSearchPaths(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentNullException("directory");
            }

            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException("Missing search path");
            }

            // The set ignores case, so "C:\Scripts" and "c:\scripts" count as one folder and are
            // announced only once.
            if (!extraSearchDirectories.Contains(directory))
            {
                extraSearchDirectories.Add(directory);
                OnAnnounce(new Report(this, PrivacyLevelType.None, "Adding search path", directory));
            }
        }
        #endregion
    }
}
