using System;
using System.Globalization;
using Microsoft.Win32;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.FilingUI.Model;

namespace Pellenex.ValvaRo.FilingUI.IO
{
    /// <summary>
    /// A registry helper
    /// </summary>
    public sealed class RegistryHelper
    {
        // Instantiation is not allowed
        private RegistryHelper()
        {
        }

        /// <summary>
        /// Method to return the boolean value from current user registry
        /// </summary>
        /// <param name="registryPath">Full Registry path</param>
        /// <param name="key">Key in the path</param>
        /// <param name="value">OUT Value</param>
        /// <returns>Returns the boolean or the given default value</returns>
        public static bool GetCurrentUserRegistryValue(string registryPath, string key, out bool value)
        {
            bool result = false;
            // The out value is false whenever nothing is read. The return value tells a missing
            // key apart from a stored false.
            value = false;

            // Get the registry value
            RegistryKey resultKey = Registry.CurrentUser.OpenSubKey(registryPath);
            if (resultKey != null)
            {
                object readValue = resultKey.GetValue(key);
                if (readValue != null)
                {
                    // A stored DWord such as 1 converts to true. A string value must read "True"
                    // or "False", or Convert throws.
                    value = Convert.ToBoolean(readValue, CultureInfo.InvariantCulture);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Method to return the integer value from current user registry
        /// </summary>
        /// <param name="registryPath">Full Registry path</param>
        /// <param name="key">Key in the path</param>
        /// <param name="value">OUT Value</param>
        /// <returns>Returns the Integer or the given default value</returns>
        public static bool GetCurrentUserRegistryValue(string registryPath, string key, out int value)
        {
            bool result = false;

            // Get the registry value
            RegistryKey resultKey = Registry.CurrentUser.OpenSubKey(registryPath);
            // The out value is 0 when the key or value is missing. A non-numeric stored string
            // makes Convert throw.
            value = 0;
            if (resultKey != null)
            {
                object readValue = resultKey.GetValue(key);
                if (readValue != null)
                {
                    value = Convert.ToInt32(readValue, CultureInfo.InvariantCulture);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Method to return the string value from current user registry
        /// </summary>
        /// <param name="registryPath">Full Registry path</param>
        /// <param name="key">Key in the path</param>
        /// <param name="value">OUT Value</param>
        /// <returns>Returns the string or the given default value</returns>
        public static bool GetCurrentUserRegistryValue(string registryPath, string key, ref string value)
        {
            // The ref value keeps the caller's default when nothing is found.
            bool result = false;

            // Get the registry value
            RegistryKey resultKey = Registry.CurrentUser.OpenSubKey(registryPath);
            if (resultKey != null)
            {
                object readValue = resultKey.GetValue(key);
                if (readValue != null)
                {
                    value = readValue.ToString();
                    result = true;
                }
            }

            return result;
        }

        public static bool GetCurrentUserRegistryValue(string registryPath, string key, ref DateTime value)
        {
            bool result = false;

            // Get the registry value
            RegistryKey resultKey = Registry.CurrentUser.OpenSubKey(registryPath);
            if (resultKey != null)
            {
                object readValue = resultKey.GetValue(key);
                if (readValue != null)
                {
                    // A value that fails to parse still returns true, and TryParse sets the ref
                    // value to DateTime.MinValue. The parse uses the current culture.
                    _ = DateTime.TryParse(readValue.ToString(), out value);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Method to get the local machine registry key value.
        /// </summary>
        /// <param name="registryPath">Full Registry path</param>
        /// <param name="key">Key in the path</param>
        /// <param name="value">OUT Value</param>
        /// <param name="force32Bit">Force to read from a 32 bit view.</param>
        /// <returns>Returns the string or the given default value</returns>
        public static bool GetLocalMachineRegistryValue(string registryPath, string key, ref string value, bool force32Bit = false)
        {
            bool result = false;

            try
            {
                // force32Bit reads the 32-bit registry view, where entries written by 32-bit
                // installers appear on 64-bit Windows.
                RegistryKey baseKey = force32Bit ?
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32) :
                    Registry.LocalMachine;

                // Get the registry value
                RegistryKey resultKey = baseKey.OpenSubKey(registryPath);
                if (resultKey != null)
                {
                    object readValue = resultKey.GetValue(key);
                    if (readValue != null)
                    {
                        value = readValue.ToString();
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ManagedAddInLogger.Instance.Log(
                    "Exception while retrieving local machine registry key",
                    ex,
                    ReportLevelType.Error);
            }

            return result;
        }

        /// <summary>
        /// Method to set the string value to current user registry
        /// </summary>
        /// <param name="registryPath">Full Registry path</param>
        /// <param name="key">Key in the path</param>
        /// <param name="value">Value</param>
        public static void SetCurrentUserRegistryValue(string registryPath, string key, string value)
        {
            // CreateSubKey opens the key if it already exists, otherwise it creates it, with write
            // access either way.
            RegistryKey resultKey = Registry.CurrentUser.CreateSubKey(registryPath);
            if (resultKey != null)
            {
                resultKey.SetValue(key, value, RegistryValueKind.String);
            }
            else
            {
                ManagedAddInLogger.Instance.Log("Unable to create a registry sub key.", registryPath, ReportLevelType.Warning);
            }
        }

        /// <summary>
        /// Method to set the integer value to current user registry
        /// </summary>
        /// <param name="registryPath">Full Registry path</param>
        /// <param name="key">Key in the path</param>
        /// <param name="value">Value</param>
        public static void SetCurrentUserRegistryValue(string registryPath, string key, int value)
        {
            RegistryKey resultKey = Registry.CurrentUser.CreateSubKey(registryPath);
            if (resultKey != null)
            {
                resultKey.SetValue(key, value, RegistryValueKind.DWord);
            }
            else
            {
                ManagedAddInLogger.Instance.Log("Unable to create a registry sub key.", registryPath, ReportLevelType.Warning);
            }
        }

        /// <summary>
        /// Method to set the boolean value to current user registry
        /// </summary>
        /// <param name="registryPath">Full Registry path</param>
        /// <param name="key">Key in the path</param>
        /// <param name="value">Value</param>
        public static void SetCurrentUserRegistryValue(string registryPath, string key, bool value)
        {
            RegistryKey resultKey = Registry.CurrentUser.CreateSubKey(registryPath);
            if (resultKey != null)
            {
                // A boolean is stored as a DWord, which the boolean getter reads back through
                // Convert.ToBoolean.
                resultKey.SetValue(key, value, RegistryValueKind.DWord);
            }
            else
            {
                ManagedAddInLogger.Instance.Log("Unable to create a registry sub key.", registryPath, ReportLevelType.Warning);
            }
        }

        public static void SetCurrentUserRegistryValue(string registryPath, string key, DateTime value)
        {
            RegistryKey resultKey = Registry.CurrentUser.CreateSubKey(registryPath);
            if (resultKey != null)
            {
                // The date is stored as its culture-dependent string form, which the DateTime
                // getter parses back with the current culture.
                resultKey.SetValue(key, value, RegistryValueKind.String);
            }
            else
            {
                ManagedAddInLogger.Instance.Log("Unable to create a registry sub key.", registryPath, ReportLevelType.Warning);
            }
        }
    }
}
