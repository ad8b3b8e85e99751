/*
 * A window that checks the registry entries for a fixed set of interface IIDs and lists the
 * type-library version subkeys that would need renaming. The first button clears the log and reads
 * the Outlook version and bitness, first from HKCU values under Software\Pellenex\ValvaRo and
 * otherwise from the CurVer and Office keys. It then picks a registry base by bitness and walks
 * the IIDs in turn. Subkey renames are gathered in actionsList while the IIDs are walked, then
 * printed and cleared at the end. The second button copies the log text to the clipboard.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegistryChecker
{
    /// <summary>
    /// Interaction logic for Checker.xaml
    /// </summary>
    public partial class Checker : Window
    {
        /// <summary>
        /// The IIDs are checked in this array order. Each one is looked up under Interface\ of the
        /// chosen base, and its type-library GUID is then looked up under TypeLib\.
        /// </summary>
        private readonly string[] interfaceIIDs = { "{00063001-0000-0000-C000-000000000046}", "{00020970-0000-0000-C000-000000000046}", "{000C03A7-0000-0000-C000-000000000046}", "{00063034-0000-0000-c000-000000000046}" };

        /// <summary>
        /// LogDetailsofInterfaceRegistry adds entries here, and button1_Click prints them after all
        /// IIDs are processed.
        /// </summary>
        private List<string> actionsList = new List<string>();

        public Checker()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Text = string.Empty;
                AppendInTextLog("Starting the registry checker" + Environment.NewLine);

                bool is64BitOS = Environment.Is64BitOperatingSystem;
                AppendInTextLog("Operating system: " + (is64BitOS ? "64bit" : "32bit"));

                // These start empty, so a lookup that finds nothing logs a blank version or
                // bitness.
                string outlookversion = string.Empty;
                string bitness = string.Empty;
                // Values stored by ValvaRo in HKCU take priority. The CurVer and Office
                // registry lookup is only a fallback when either value is missing.
                if (!GetOutlookVersionBitnessFromPellenex(ref outlookversion, ref bitness))
                {
                    GetOutlookVersionAndBitness(ref outlookversion, ref bitness);
                }
                AppendInTextLog("Outlook Version: " + outlookversion);
                AppendInTextLog("Outlook Bitness: " + bitness);

                // Only a bitness of "x86", in any letter case, counts as 32-bit. An empty value or
                // "x64" selects the plain ClassesRoot view.
                bool isOutlook32bit = !string.IsNullOrEmpty(bitness) && bitness.Equals("x86", StringComparison.OrdinalIgnoreCase);

                RunChecker(is64BitOS, isOutlook32bit);

                AppendInTextLog(Environment.NewLine + "Actions required for registry changes: " + Environment.NewLine);
                // The list is cleared only after printing. If an exception stops the run before
                // this point, the entries gathered so far stay in the list and show up again on
                // the next click.
                if (actionsList.Count > 0)
                {
                    foreach (string item in actionsList)
                    {
                        AppendInTextLog(item);
                    }
                    actionsList.Clear();
                }
                else
                {
                    AppendInTextLog("No registry changes needed");
                }
            }
            catch (Exception exc)
            {
                // Any exception thrown during the run ends up here and is written to the log, and
                // the action list is then not printed.
                AppendInTextLog("Unhandled exception: " + exc.ToString());
            }
        }

        /// <summary>
        /// is32bit refers to the client's bitness, not the process's. Each IID is checked against
        /// the same base key.
        /// </summary>
        private void RunChecker(bool is64BitOS, bool is32bit)
        {
            RegistryKey registryBase = null;
            try
            {
                // The non-short-circuit & still gives the same result as && for these two bools.
                if (is64BitOS & is32bit)
                {
                    // A 32-bit client on a 64-bit OS has its COM registration under the
                    // Wow6432Node view of HKCR, so that subtree is read instead.
                    registryBase = Registry.ClassesRoot.OpenSubKey("Wow6432Node");
                }
                else
                {
                    registryBase = Registry.ClassesRoot;
                }

                foreach (string IID in interfaceIIDs)
                {
                    LogDetailsofInterfaceRegistry(IID, registryBase);
                }
            }
            finally
            {
                if (registryBase != null)
                {
                    registryBase.Close();
                }
            }
        }

        /// <summary>
        /// The interface's TypeLib default value (a GUID) and its Version value are read, and then
        /// every version subkey of that type library is compared against Version.
        /// </summary>
        private void LogDetailsofInterfaceRegistry(string interfaceIID, RegistryKey registryBase)
        {
            AppendInTextLog(Environment.NewLine + "Working on interface IID : " + interfaceIID);
            RegistryKey interfaceRegistry = null;
            RegistryKey typelibRegistry = null;
            try
            {
                // Both values stay empty when the key or its value is missing, which sends the
                // TypeLib step below to its error branch.
                string interfaceDefaultValue = string.Empty;
                string interfaceDefaultVersion = string.Empty;

                AppendInterfaceName(interfaceIID, registryBase);

                interfaceRegistry = registryBase.OpenSubKey("Interface\\" + interfaceIID + "\\TypeLib");
                if (interfaceRegistry != null)
                {
                    object defaultValue = interfaceRegistry.GetValue(string.Empty);
                    if (defaultValue != null)
                    {
                        interfaceDefaultValue = defaultValue.ToString();
                        AppendInTextLog("Default key value of IID: " + interfaceDefaultValue);
                    }
                    else
                    {
                        AppendInTextLog("Default key value of IID: is null");
                    }

                    object defaultVersion = interfaceRegistry.GetValue("Version");
                    if (defaultVersion != null)
                    {
                        interfaceDefaultVersion = defaultVersion.ToString();
                        AppendInTextLog("Default version value of IID: " + interfaceDefaultVersion);
                    }
                    else
                    {
                        AppendInTextLog("Default version value of IID: is null");
                    }
                }
                else
                {
                    AppendInTextLog("Interface\\" + interfaceIID + "\\TypeLib Error. Does not exist");
                }

                // With an empty GUID, this would open the TypeLib root itself, so the
                // IsNullOrEmpty check is needed to keep the root's children from being treated as
                // versions.
                typelibRegistry = registryBase.OpenSubKey("TypeLib\\" + interfaceDefaultValue);
                if (typelibRegistry != null && !string.IsNullOrEmpty(interfaceDefaultValue))
                {
                    string[] subKeyNames = typelibRegistry.GetSubKeyNames();
                    AppendInTextLog("Subkeys present: " + string.Join(",", subKeyNames));
                    foreach (string subKeyName in subKeyNames)
                    {
                        // A subkey is queued only when it differs from the registered Version
                        // (ignoring case) and does not already start with "_". For example, with
                        // Version "9.6" and subkeys "9.6", "9.5" and "_9.4", only "9.5" is queued.
                        if (string.Compare(subKeyName, interfaceDefaultVersion, StringComparison.OrdinalIgnoreCase) != 0 && !subKeyName.StartsWith("_"))
                        {
                            // RegistryKey.ToString gives the key's full name, such as
                            // HKEY_CLASSES_ROOT\TypeLib\{...}, so the action names an absolute
                            // path.
                            actionsList.Add("Rename subkey: " + subKeyName + " to _" + subKeyName + " in the path " + typelibRegistry.ToString());
                        }
                    }
                }
                else
                {
                    AppendInTextLog("TypeLib\\" + interfaceDefaultValue + " Error. Does not exist");
                }
            }
            finally
            {
                if (interfaceRegistry != null)
                {
                    interfaceRegistry.Close();
                }
                if (typelibRegistry != null)
                {
                    typelibRegistry.Close();
                }
            }
        }

        /// <summary>
        /// The name is logged only when the Interface key and its default value both exist.
        /// Otherwise nothing is written.
        /// </summary>
        private void AppendInterfaceName(string interfaceIID, RegistryKey registryBase)
        {
            RegistryKey interfaceRegistry = registryBase.OpenSubKey("Interface\\" + interfaceIID);
            if (interfaceRegistry != null)
            {
                object defaultValue = interfaceRegistry.GetValue(string.Empty);
                if (defaultValue != null)
                {
                    string interfaceName = defaultValue.ToString();
                    AppendInTextLog("Interface name: " + interfaceName);
                }
            }
        }

        private void AppendInTextLog(string log)
        {
            // Every call reassigns the whole TextBox text, so log lines appear in the order of the
            // calls.
            Logger.Text += log + Environment.NewLine;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // The clipboard is left untouched when the log is empty.
            if (!string.IsNullOrEmpty(Logger.Text))
            {
                Clipboard.SetText(Logger.Text);
            }
        }

        /// <summary>
        /// The version comes from the text after the last dot of the CurVer default value. For
        /// example, "Outlook.Application.16" gives "16", which leads to the HKLM key
        /// SOFTWARE\Microsoft\Office\16.0\Outlook for Bitness. Nothing is changed when the CurVer
        /// key is absent.
        /// </summary>
        private void GetOutlookVersionAndBitness(ref string outlookversion, ref string bitness)
        {
            RegistryKey outlookCurver = null;
            RegistryKey outlookReg = null;
            outlookCurver = Registry.ClassesRoot.OpenSubKey("Outlook.Application\\CurVer", false);
            if (outlookCurver != null)
            {
                try
                {
                    object outlookValue = outlookCurver.GetValue(string.Empty);
                    if (outlookValue != null)
                    {
                        string outlookVersionString = outlookValue.ToString();
                        int indexOfLastDot = outlookVersionString.LastIndexOf(".");
                        // When there is no dot, outlookversion keeps its earlier value, and the
                        // folder below is built from it.
                        if (indexOfLastDot >= 0)
                        {
                            outlookversion = outlookVersionString.Remove(0, indexOfLastDot + 1);
                        }
                    }
                    else
                    {
                        AppendInTextLog("Could not retrieve outlook version: ");
                    }

                    string folderName = string.Format(@"SOFTWARE\Microsoft\Office\{0}.0\Outlook", outlookversion);
                    outlookReg = Registry.LocalMachine.OpenSubKey(folderName);
                    if (outlookReg != null)
                    {
                        // Any exception in this block is logged by the catch below, and bitness
                        // keeps whatever value it had before.
                        bitness = outlookReg.GetValue("Bitness").ToString();
                    }
                    else
                    {
                        AppendInTextLog("Could not retrieve outlook bitness: ");
                    }
                }
                catch (Exception exc)
                {
                    AppendInTextLog("Unhandled exception in retrieving outlook version: " + exc.ToString());
                }
                finally
                {
                    outlookCurver.Close();
                    if (outlookReg != null)
                    {
                        outlookReg.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so Bitness is read only after the major version is found.
        /// Both values must exist to return true. A version found without a bitness still stays in
        /// outlookversion unless the fallback overwrites it.
        /// </summary>
        private bool GetOutlookVersionBitnessFromPellenex(ref string outlookversion, ref string bitness)
        {
            if (GetCurrentUserRegistryValue(@"Software\Pellenex\ValvaRo", "Outlook Major Version", ref outlookversion)
                && GetCurrentUserRegistryValue(@"Software\Pellenex\ValvaRo", "Outlook Bitness", ref bitness))
            {
                AppendInTextLog("Retrieved below outlook information through ValvaRo");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the HKCU key exists and the named value is non-null. In every
        /// other case, value is left unchanged.
        /// </summary>
        private bool GetCurrentUserRegistryValue(string registryPath, string key, ref string value)
        {
            bool status = false;
            RegistryKey nameKey = Registry.CurrentUser.OpenSubKey(registryPath);
            if (nameKey != null)
            {
                try
                {
                    object outputValue = nameKey.GetValue(key);
                    if (outputValue != null)
                    {
                        value = outputValue.ToString();
                        status = true;
                    }
                }
                finally
                {
                    nameKey.Close();
                }
            }
            return status;
        }
    }
}
