/*
 * Repairs per-user registry entries for two add-in names under two Office version numbers, either
 * once or in a timed loop. Main reads an optional mode and interval. On each pass it re-reads a
 * disable setting, then runs six registry steps in a fixed order for each of the four version/name
 * pairs from GetOfficeVersionAndValvaRoAddinNameCombinations. The two deletion steps share
 * IsValvaRoOutlookDisabledItemsRegistrySubKeyValue to decide which stored records to remove.
 * Progress and errors go through the ResiliencyLogger singleton, which Main flushes just before
 * returning.
 */
using Common.Registry;
using Microsoft.Win32;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace ValvaRo.Resiliency
{
    class Program
    {
        /// <summary>
        /// GetOfficeVersionNumber maps each member to the version string that forms part of most
        /// registry paths below.
        /// </summary>
        enum OFFICE_VERSION
        {
            OFFICE_2013,
            OFFICE_2016
        }

        /// <summary>
        /// GetValvaRoAddinName maps each member to an add-in name, which the steps use as a
        /// registry value name or key name.
        /// </summary>
        enum VALVARO_ADDIN
        {
            PER_USER,
            PER_MACHINE
        }

        /// <summary>
        /// ONCE stops after the first pass; REPEAT sleeps and loops until the disable setting reads
        /// true or an exception escapes.
        /// </summary>
        enum STARTUP_MODE
        {
            ONCE,
            REPEAT
        }

        /// <summary>
        /// Arguments are positional: args[0] is the mode and args[1] the interval in seconds, each
        /// read only when present. For example, no arguments gives ONCE with 600 seconds, and
        /// "repeat" alone gives REPEAT every 600 seconds.
        /// </summary>
        static void Main(string[] args)
        {
            // Any exception not handled by the narrow catch below, including a bad argument, ends
            // the whole run here. In REPEAT mode one failing registry step therefore stops all
            // later passes, and the Exiting entry and Flush still run.
            try
            {
                ResiliencyLogger.Instance.Log("Starting", string.Empty, ReportLevelType.Info);

                STARTUP_MODE startupMode = (args.Length == 0) ? STARTUP_MODE.ONCE : GetStartupModeFromString(args[0]);
                ResiliencyLogger.Instance.Log("Startup mode", startupMode.ToString(), ReportLevelType.Info);
                int repeatSeconds = (args.Length <= 1) ? 600 : GetRepeatSecondsFromString(args[1]);
                ResiliencyLogger.Instance.Log("Repeat seconds", repeatSeconds.ToString(), ReportLevelType.Info);

                while (true)
                {
                    // Read inside the loop so that a long-running REPEAT process sees the setting
                    // change between passes; when it is true, the loop exits before touching the
                    // registry.
                    bool disableResiliency = UserSettings.DisableResiliency;
                    ResiliencyLogger.Instance.Log("DisableResiliency setting", disableResiliency.ToString(), ReportLevelType.Info);
                    if (disableResiliency)
                    {
                        break;
                    }

                    ResiliencyLogger.Instance.Log("Retrieving Office version and ValvaRo Addin name combination", string.Empty, ReportLevelType.Info);
                    foreach (var officeValvaRoCombination in GetOfficeVersionAndValvaRoAddinNameCombinations())
                    {
                        ResiliencyLogger.Instance.Log("Processing Office version " + officeValvaRoCombination.Item1 + " and ValvaRo addin " + officeValvaRoCombination.Item2, string.Empty, ReportLevelType.Info);

                        // Only this step is guarded, and only against UnauthorizedAccessException.
                        // A refused write under the policy path is logged, and the remaining five
                        // steps still run for this pair.
                        try
                        {
                            AddAddinName(officeValvaRoCombination);
                        }
                        catch (UnauthorizedAccessException unauthorizedAccessException)
                        {
                            ResiliencyLogger.Instance.Log("Error adding addin name to list of trusted addins", unauthorizedAccessException, ReportLevelType.Critical);
                        }

                        // Each of these steps logs before it acts; an exception from any of them
                        // skips the rest of this pass.
                        SetLoadBehaviour(officeValvaRoCombination);
                        DeleteDisabledItem(officeValvaRoCombination);
                        DeleteCrashingItem(officeValvaRoCombination);
                        AddToDoNotDisableList(officeValvaRoCombination);
                        SetNotificationReminderAddinData(officeValvaRoCombination);
                    }

                    if (startupMode == STARTUP_MODE.ONCE)
                    {
                        break;
                    }

                    // Thread.Sleep rejects spans above Int32.MaxValue milliseconds, so an interval
                    // above 2147483 seconds throws here on the first sleep and ends the run
                    // through the outer catch.
                    Thread.Sleep(TimeSpan.FromSeconds(repeatSeconds));
                }
            }
            catch (Exception exception)
            {
                ResiliencyLogger.Instance.Log(exception.Message, exception, ReportLevelType.Critical);
            }

            ResiliencyLogger.Instance.Log("Exiting", string.Empty, ReportLevelType.Info);
            ResiliencyLogger.Instance.Flush();
        }

        // Step1: Add Resiliency Reg Key
        private static void AddAddinName(Tuple<string, string> officeValvaRoCombination)
        {
            ResiliencyLogger.Instance.Log("Adding addin name to addin list", string.Empty, ReportLevelType.Info);

            // Item1 is the version string, e.g. "16.0", and the value named after the add-in
            // (Item2) is set to the string "2". CreateSubKey opens the key or creates any missing
            // part of the path.
            var relativeRegistrySubKeyName = string.Format(@"SOFTWARE\Policies\Microsoft\Office\{0}\Outlook\Resiliency\AddinList", officeValvaRoCombination.Item1);
            Registry.CurrentUser.CreateSubKey(relativeRegistrySubKeyName).SetValue(officeValvaRoCombination.Item2, "2", RegistryValueKind.String);
        }

        // Step2: Set the Load Behaviour key
        private static void SetLoadBehaviour(Tuple<string, string> officeValvaRoCombination)
        {
            ResiliencyLogger.Instance.Log("Setting load behaviour", string.Empty, ReportLevelType.Info);

            // This path has no version segment, so the same fixed value is written once per
            // version, twice per pass for each add-in name, with the same end result.
            var relativeRegistrySubKeyName = string.Format(@"SOFTWARE\Microsoft\Office\Outlook\Addins\{0}", officeValvaRoCombination.Item2);
            Registry.CurrentUser.CreateSubKey(relativeRegistrySubKeyName).SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
        }

        // Step3: Delete Disabled Item Key value
        private static void DeleteDisabledItem(Tuple<string, string> officeValvaRoCombination)
        {
            ResiliencyLogger.Instance.Log("Deleting disabled item", string.Empty, ReportLevelType.Info);

            var relativeRegistrySubKeyName = string.Format(@"Software\Microsoft\Office\{0}\Outlook\Resiliency\DisabledItems", officeValvaRoCombination.Item1);
            // Opened writable because values may be deleted; a missing key yields null and the
            // step does nothing.
            var registrySubKeyForUpdation = Registry.CurrentUser.OpenSubKey(relativeRegistrySubKeyName, true);
            if (registrySubKeyForUpdation == null)
            {
                return;
            }

            // GetValueNames returns an array, so deleting values inside the loop does not disturb
            // the iteration. The match does not depend on this pair's add-in name, so the first
            // pair for a version removes records for both names.
            foreach (var registrySubKeyValueName in registrySubKeyForUpdation.GetValueNames())
            {
                // The helper casts each value to byte[], so a non-binary value in this key raises
                // InvalidCastException, which only Main's outer catch handles.
                if (IsValvaRoOutlookDisabledItemsRegistrySubKeyValue(registrySubKeyForUpdation.GetValue(registrySubKeyValueName), officeValvaRoCombination))
                {
                    ResiliencyLogger.Instance.Log("Deleting disabled item registry Value", registrySubKeyValueName, ReportLevelType.Info);
                    registrySubKeyForUpdation.DeleteValue(registrySubKeyValueName);
                }
            }
        }

        // Step4: Delete Crashing Item Key value
        private static void DeleteCrashingItem(Tuple<string, string> officeValvaRoCombination)
        {
            ResiliencyLogger.Instance.Log("Deleting crashing item", string.Empty, ReportLevelType.Info);

            var relativeRegistrySubKeyName = string.Format(@"Software\Microsoft\Office\{0}\Outlook\Resiliency\CrashingAddinList", officeValvaRoCombination.Item1);
            // Follows DeleteDisabledItem step for step, but on the crashing list, with the same
            // matcher and the same null handling.
            var registrySubKeyForUpdation = Registry.CurrentUser.OpenSubKey(relativeRegistrySubKeyName, true);
            if (registrySubKeyForUpdation == null)
            {
                return;
            }

            foreach (var registrySubKeyValueName in registrySubKeyForUpdation.GetValueNames())
            {
                if (IsValvaRoOutlookDisabledItemsRegistrySubKeyValue(registrySubKeyForUpdation.GetValue(registrySubKeyValueName), officeValvaRoCombination))
                {
                    ResiliencyLogger.Instance.Log("Deleting crashing addin registry Value", registrySubKeyValueName, ReportLevelType.Info);
                    registrySubKeyForUpdation.DeleteValue(registrySubKeyValueName);
                }
            }
        }

        // Step5: Add to do not disable list
        private static void AddToDoNotDisableList(Tuple<string, string> officeValvaRoCombination)
        {
            ResiliencyLogger.Instance.Log("Adding addin to do not disable list", string.Empty, ReportLevelType.Info);

            var relativeRegistrySubKeyName = string.Format(@"SOFTWARE\Microsoft\Office\{0}\Outlook\Resiliency\DoNotDisableAddinList", officeValvaRoCombination.Item1);
            // The DWORD 1 is keyed by add-in name under a version-specific key, so each of the
            // four pairs gets its own entry.
            Registry.CurrentUser.CreateSubKey(relativeRegistrySubKeyName).SetValue(officeValvaRoCombination.Item2, 1, RegistryValueKind.DWord);
        }

        // Step6: Set notification for user to enable ValvaRo (if disabled by Office)
        private static void SetNotificationReminderAddinData(Tuple<string, string> officeValvaRoCombination)
        {
            ResiliencyLogger.Instance.Log("Setting notification reminder addin data", string.Empty, ReportLevelType.Info);

            var relativeRegistrySubKeyName = string.Format(@"SOFTWARE\Microsoft\Office\{0}\Outlook\Resiliency\NotificationReminderAddinData", officeValvaRoCombination.Item1);
            // Two values are written per add-in: a companion whose name appends a backslash
            // segment, set to 0, and the add-in's own value, set to a fixed DWORD constant.
            var registryKey = Registry.CurrentUser.CreateSubKey(relativeRegistrySubKeyName);
            registryKey.SetValue(officeValvaRoCombination.Item2 + @"\dtype", 0, RegistryValueKind.DWord);
            registryKey.SetValue(officeValvaRoCombination.Item2, -1770355635, RegistryValueKind.DWord);
        }

        private static int GetRepeatSecondsFromString(string repeatSeconds)
        {
            // Convert.ToInt32 throws FormatException for non-numeric text and OverflowException
            // beyond the int range. Zero or negative values such as "0" or "-30" are rejected
            // next, while "30" returns 30.
            var repeatSecondsAsInteger = Convert.ToInt32(repeatSeconds);
            if (repeatSecondsAsInteger <= 0)
            {
                throw new ArgumentException("Repeat seconds (" + repeatSeconds + ") should be greater than zero");
            }

            return repeatSecondsAsInteger;
        }

        private static STARTUP_MODE GetStartupModeFromString(string startupMode)
        {
            // Ordinal and case-insensitive, so "ONCE", "Once" and "once" all match; any other text
            // throws, and Main stops before any registry work.
            if (string.Equals("once", startupMode, StringComparison.OrdinalIgnoreCase))
            {
                return STARTUP_MODE.ONCE;
            }

            if (string.Equals("repeat", startupMode, StringComparison.OrdinalIgnoreCase))
            {
                return STARTUP_MODE.REPEAT;
            }

            throw new NotSupportedException("Startup mode (" + startupMode + ") is not supported");
        }

        private static bool IsValvaRoOutlookDisabledItemsRegistrySubKeyValue(object registrySubKeyValue, Tuple<string, string> officeValvaRoCombination)
        {
            // The stored value is read as UTF-16 text and searched for either spelling of the
            // add-in name, ignoring case. For example, a record holding "ValvaRo" matches
            // "mail.manager".
            var registrySubKeyValueAsByteArray = (byte[])registrySubKeyValue;
            // Each pair of bytes becomes one UTF-16 character, then a case-insensitive ordinal
            // IndexOf looks for either name. A substring is enough: text containing
            // "ValvaRo.Managed" matches through "valvaro".
            var registrySubKeyValueAsString = System.Text.Encoding.Unicode.GetString(registrySubKeyValueAsByteArray);
            var valvaRoIndex = registrySubKeyValueAsString.IndexOf("valvaro", StringComparison.OrdinalIgnoreCase);
            var mailDotManagerIndex = registrySubKeyValueAsString.IndexOf("mail.manager", StringComparison.OrdinalIgnoreCase);
            return valvaRoIndex != -1 || mailDotManagerIndex != -1;
        }

        private static List<Tuple<string, string>> GetOfficeVersionAndValvaRoAddinNameCombinations()
        {
            // Fixed cross product in version-major order: (15.0, ValvaRo), (15.0,
            // ValvaRo.Managed), (16.0, ValvaRo), (16.0, ValvaRo.Managed). A new list is built on
            // every pass.
            return new List<Tuple<string, string>>()
            {
               GetOfficeVersionAndValvaRoAddinName(OFFICE_VERSION.OFFICE_2013, VALVARO_ADDIN.PER_USER),
               GetOfficeVersionAndValvaRoAddinName(OFFICE_VERSION.OFFICE_2013, VALVARO_ADDIN.PER_MACHINE),
               GetOfficeVersionAndValvaRoAddinName(OFFICE_VERSION.OFFICE_2016, VALVARO_ADDIN.PER_USER),
               GetOfficeVersionAndValvaRoAddinName(OFFICE_VERSION.OFFICE_2016, VALVARO_ADDIN.PER_MACHINE)
            };
        }

        /// <summary>
        /// Handle all ValvaRo addins(ValvaRo, ValvaRo.Managed) and office versions(2013, 2016)
        /// </summary>
        private static Tuple<string, string> GetOfficeVersionAndValvaRoAddinName(OFFICE_VERSION officeVersion, VALVARO_ADDIN valvaroAddin)
        {
            // Item1 must stay the version string and Item2 the add-in name, since every step reads
            // them by position.
            var officeVersionNumber = GetOfficeVersionNumber(officeVersion);
            var valvaRoAddinName = GetValvaRoAddinName(valvaroAddin);

            return new Tuple<string, string>(officeVersionNumber, valvaRoAddinName);
        }

        private static string GetOfficeVersionNumber(OFFICE_VERSION officeVersion)
        {
            // The default branch is reached only by a value cast from an undefined integer; its
            // exception would end Main's run.
            switch (officeVersion)
            {
                case OFFICE_VERSION.OFFICE_2013:
                    return "15.0";
                case OFFICE_VERSION.OFFICE_2016:
                    return "16.0";
                default:
                    throw new NotSupportedException(string.Format("Office version {0} is not supported", officeVersion));
            }
        }

        private static string GetValvaRoAddinName(VALVARO_ADDIN valvaroAddin)
        {
            // As with the version mapping, only an undefined cast value reaches the throwing
            // default.
            switch (valvaroAddin)
            {
                case VALVARO_ADDIN.PER_USER:
                    return "ValvaRo";
                case VALVARO_ADDIN.PER_MACHINE:
                    return "ValvaRo.Managed";
                default:
                    throw new NotSupportedException(string.Format("ValvaRo Addin {0} is not supported", valvaroAddin));
            }
        }
    }
}
