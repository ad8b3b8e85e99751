/*
 * Builds per-user folder paths by appending fixed subfolder names to the roaming and local
 * application-data folders, and reads the installation directory through an identification object.
 * Each path is recomputed on every access, and nothing is cached or created on disk. The ValvaRo
 * properties are built from their parent properties, so changing a parent changes its child too.
 */
namespace Common.Locations
{
    public static class Locator
    {
        [System.Obsolete("Should this use a brineLix folder?")]
        public static string UserPellenexDataDirectory
        {
            get
            {
                return System.IO.Path.Combine(ApplicationDataDirectory, "Pellenex");
            }
        }

        [System.Obsolete("Should this use a brineLix folder?")]
        public static string UserPellenexValvaRoDataDirectory
        {
            get
            {
                return System.IO.Path.Combine(UserPellenexDataDirectory, "ValvaRo");
            }
        }

        [System.Obsolete("Should this use a brineLix folder?")]
        public static string UserLocalPellenexDataDirectory
        {
            get
            {
                // Unlike UserPellenexDataDirectory, this uses the local, non-roaming
                // application-data folder.
                return System.IO.Path.Combine(LocalApplicationDataDirectory, "Pellenex");
            }
        }

        [System.Obsolete("Should this use a brineLix folder?")]
        public static string UserLocalPellenexValvaRoDataDirectory
        {
            get
            {
                return System.IO.Path.Combine(UserLocalPellenexDataDirectory, "ValvaRo");
            }
        }

        public static string UserbrineLixDataDirectory
        {
            get
            {
                // This sits beside the Pellenex folder under the same roaming root, so ValvaRo
                // data exists in two separate trees.
                return System.IO.Path.Combine(ApplicationDataDirectory, "brineLix");
            }
        }

        public static string UserbrineLixValvaRoDirectory
        {
            get
            {
                return System.IO.Path.Combine(UserbrineLixDataDirectory, "ValvaRo");
            }
        }

        public static string InstallationDirectory
        {
            get
            {
                // A new identification object is made on each access, and the using block disposes
                // it once Directory has been read for the return.
                using (var identification = new Common.Registry.InstallationIdentification())
                {
                    return identification.Directory;
                }
            }
        }

        private static string ApplicationDataDirectory
        {
            get
            {
                // GetFolderPath returns an empty string when the folder is unavailable, and
                // Path.Combine then yields a relative path such as "Pellenex".
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            }
        }

        private static string LocalApplicationDataDirectory
        {
            get
            {
                // As with ApplicationDataDirectory, an unavailable folder gives an empty string.
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            }
        }
    }
}
