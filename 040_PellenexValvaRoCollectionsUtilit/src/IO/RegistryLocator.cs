/*
 * Reads and writes the user's collection settings under HKEY_CURRENT_USER, using key paths from
 * PathLocator. Getters only open keys and fall back to a default when a key or value is absent: an
 * empty list, an empty string, false, or true for AllowNewCollection. Setters create the key when
 * needed and overwrite the value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	public static class RegistryLocator
	{
		/// <summary>
		/// Stored as a multi-string value; a value of any other kind under this name makes the cast
		/// throw InvalidCastException.
		/// </summary>
		public static IEnumerable<string> OpenCollection
		{
			get
			{
				var openCollection = Registry.CurrentUser.OpenSubKey(PathLocator.RegistryPath);

				if (openCollection != null)
				{
					var retval = openCollection.GetValue("OpenCollection");

					if (retval != null)
						return (string[])retval;
				}

				return new string[0];
			}
			set
			{
				Registry.CurrentUser.CreateSubKey(PathLocator.RegistryPath).SetValue("OpenCollection", value, RegistryValueKind.MultiString);
			}
		}

		/// <summary>
		/// Same storage as OpenCollection, under its own value name.
		/// </summary>
		public static IEnumerable<string> LastOpenCollections
		{
			get
			{
				var openCollection = Registry.CurrentUser.OpenSubKey(PathLocator.RegistryPath);

				if (openCollection != null)
				{
					var retval = openCollection.GetValue("LastOpenCollections");

					if (retval != null)
						return (string[])retval;
				}

				return new string[0];
			}

			set
			{
				Registry.CurrentUser.CreateSubKey(PathLocator.RegistryPath).SetValue("LastOpenCollections", value, RegistryValueKind.MultiString);
			}
		}

		/// <summary>
		/// Read back through ToString, so any stored kind yields text.
		/// </summary>
		public static string LastUsedCollection
		{
			get
			{
				var retval = string.Empty;
				var lastUsedCollection = Registry.CurrentUser.OpenSubKey(PathLocator.RegistryPath);

				if (lastUsedCollection != null)
				{
					var value = lastUsedCollection.GetValue("LastUsedCollection");
					if (value != null)
						retval = value.ToString();
				}

				return retval;
			}
			set
			{
				Registry.CurrentUser.CreateSubKey(PathLocator.RegistryPath).SetValue("LastUsedCollection", value);
			}
		}

		/// <summary>
		/// Returns only the folder of the stored path, so C:\Config\master.xml gives C:\Config.
		/// </summary>
		public static string MasterConfigurationPath
		{
			get
			{
				var retval = string.Empty;
				var masterSettings = Registry.CurrentUser.OpenSubKey(PathLocator.MMRegistryPath);

				if (masterSettings != null)
				{
					var value = masterSettings.GetValue("last master configuration update file");
					if (value != null && !string.IsNullOrEmpty(value.ToString()))
						retval = Path.GetDirectoryName(value.ToString());
				}

				return retval;
			}
		}

		public static string DatabaseTimestamp
		{
			get
			{
				var retval = string.Empty;
				var settings = Registry.CurrentUser.OpenSubKey(PathLocator.MMPellenexRegistryPath);

				if (settings != null)
				{
					var value = settings.GetValue("Collections.txt stamp");
					if (value != null && !string.IsNullOrEmpty(value.ToString()))
						retval = value.ToString();
				}

				return retval;
			}
		}

		/// <summary>
		/// Convert.ToBoolean takes a DWORD, where nonzero is true, or the strings True and False in
		/// any case; a string such as 1 throws FormatException.
		/// </summary>
		public static bool DontShowHelperDialog
		{
			get
			{
				var retval = false;
				var helperDialog = Registry.CurrentUser.OpenSubKey(PathLocator.HelperDialogRegistry);

				if (helperDialog != null)
				{
					var value = helperDialog.GetValue("DontShow");
					if (value != null)
						retval = Convert.ToBoolean(value);
				}

				return retval;
			}
		}

		/// <summary>
		/// Lives under the ValvaRo key itself, not its Collections subkey.
		/// </summary>
		public static string NewLocation
		{
			get
			{
				var retval = string.Empty;
				var masterSettings = Registry.CurrentUser.OpenSubKey(PathLocator.MMRegistryPath);

				if (masterSettings != null)
				{
					var value = masterSettings.GetValue("NewLocation");
					if (value != null)
						retval = value.ToString();
				}

				return retval;
			}
			set
			{
				Registry.CurrentUser.CreateSubKey(PathLocator.MMRegistryPath).SetValue("NewLocation", value);
			}
		}

		/// <summary>
		/// Allowed unless the value exists and converts to false.
		/// </summary>
		public static bool AllowNewCollection
		{
			get
			{
				var retval = true;
				var allowNewCollection = Registry.CurrentUser.OpenSubKey(PathLocator.RegistryPath);

				if (allowNewCollection != null)
				{
					var value = allowNewCollection.GetValue("AllowNewCollection");
					if (value != null)
						retval = Convert.ToBoolean(value);
				}

				return retval;
			}
		}
	}
}
