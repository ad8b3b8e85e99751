/*
 * Builds the file and registry paths the collection tools share. Registry paths are relative, and
 * RegistryLocator opens them under the current user's hive: collection settings sit below the
 * brineLix key, while the Pellenex key holds the database stamp. File paths hang off the
 * installation folder, the temp folder or the per-user ValvaRo folder.
 */
using System.IO;
using Pellenex.ValvaRo.StoresDb;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	public static class PathLocator
	{
		public static string MMAppDataPath 
		{
			get
		    {
		        // Per-user ValvaRo folder. It is also the last fallback for dialog start
		        // folders.
		        return Common.Locations.Locator.UserbrineLixValvaRoDirectory;
		    }
		}

		public static string DatabaseFileSQLite
		{
			get
			{
				return Stores.DatabasePath;
			}
		}

		public static string ErrorLogFile
		{
            get
            {
                // For example: %TEMP%\ValvaRo Diagnostics\ValvaRo.Collections.exe.log.
                return Path.Combine(Path.GetTempPath(), "ValvaRo Diagnostics", "ValvaRo.Collections.exe.log");
	        }
		}

		/// <summary>
		/// XSD that XmlValidator loads on every validation.
		/// </summary>
		public static string SchemaFile
		{
			get
			{
				return Path.Combine(InstallationDirectory, "MMSharedFiling.xsd");
			}
		}

		public static string MMRegistryPath
		{
			get
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture,
								  @"Software\brineLix\ValvaRo");
			}
		}

        public static string MMPellenexRegistryPath
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                  @"Software\Pellenex\ValvaRo");
            }
        }

        /// <summary>
        /// Gives Software\brineLix\ValvaRo\Collections; the format calls have no placeholders, so
        /// they return the text unchanged.
        /// </summary>
        public static string RegistryPath
        {
			get
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture,
									  MMRegistryPath + @"\Collections");
			}
		}

		/// <summary>
		/// A key, not a value: RegistryLocator reads a value also named DontShow inside it.
		/// </summary>
		public static string HelperDialogRegistry
		{
			get
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture,
								  RegistryPath + @"\HelperDialog\DontShow");
			}
		}

		public static string MainWindowSizeRegistry
		{
			get
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture,
									  RegistryPath + @"\MainWindow\Size");
			}
		}

		public static string LocationsExePath
		{
			get
			{
				return Path.Combine(InstallationDirectory, @"x86", @"ValvaRo.Collections.exe");
			}
		}

		private static string InstallationDirectory
		{
			get
			{
				return Common.Locations.Locator.InstallationDirectory;
			}
		}
	}
}
