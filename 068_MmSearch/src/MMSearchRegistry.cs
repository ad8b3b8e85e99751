/*
 * Reads and writes per-user settings as named values under one fixed subkey of HKEY_CURRENT_USER,
 * opening that subkey, or creating it if absent, on every call. Every write stores the value as a
 * string. The readers convert it back: integers with the invariant culture and booleans with
 * bool.Parse, so a stored "True" reads back as true.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace MmSearch
{
  internal sealed class MMSearchRegistry
  {
    private MMSearchRegistry()
    {
    }

    /// <summary>
    /// When the name is missing, value is left untouched, so callers preload it with their default.
    /// </summary>
    public static void ReadKey(string key, ref int value)
    {
      object registryValue = ConstructSubKey().GetValue(key);
      if (registryValue != null)
        value = Convert.ToInt32(registryValue, CultureInfo.InvariantCulture);
    }

    public static void ReadKey(string key, ref bool value)
    {
      object registryValue = ConstructSubKey().GetValue(key);
      if (registryValue != null)
        value = Boolean.Parse(registryValue.ToString());
    }

    /// <summary>
    /// A stored string other than True or False (in any case) makes bool.Parse throw
    /// FormatException rather than returning the default.
    /// </summary>
    public static bool ReadKey(string key, bool defaultValue)
    {
      bool value = defaultValue;
      object registryValue = ConstructSubKey().GetValue(key);

      if (registryValue != null)
        value = bool.Parse(registryValue.ToString());

      return value;
    }

    public static string ReadKey(string key, string defaultValue)
    {
      string value = defaultValue;
      object registryValue = ConstructSubKey().GetValue(key);

      if (registryValue != null)
        value = registryValue.ToString();

      return value;
    }

    public static void WriteKey(string key, bool value)
    {
      ConstructSubKey().SetValue(key, value, RegistryValueKind.String);
    }

    public static void WriteKey(string key, int value)
    {
      ConstructSubKey().SetValue(key, value, RegistryValueKind.String);
    }

    public static void WriteKey(string key, string value)
    {
      ConstructSubKey().SetValue(key, value, RegistryValueKind.String);
    }

    /// <summary>
    /// CreateSubKey opens the key if it already exists, so on a fresh profile the readers find an
    /// empty key and fall back to their defaults.
    /// </summary>
    private static RegistryKey ConstructSubKey()
    {
      return Registry.CurrentUser.CreateSubKey(@"Software\brineLix\ValvaRo\MmSearch");
    }
  }
}
