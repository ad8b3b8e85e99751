/*
 * Decides whether a location string is absolute. http and https URLs, with or without a leading
 * "SharePoint:" prefix, count as rooted; everything else goes to Path.IsPathRooted.
 */
namespace ValvaRo.LocationsStatus.Utilities
{
    using System;

    public static class PathRoot
    {
        #region Public Static Methods

        /// <summary>
        /// It check whether the path is rooted or not.
        /// </summary>
        /// <param name="filepath">Absolute path </param>
        /// <returns>True - is an absolute path False - is a relative path</returns>
        public static bool IsPathRooted(string filepath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filepath) && filepath.StartsWith("SharePoint:", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Removes exactly the 11-character prefix; for example, "SharePoint:C:\x"
                    // becomes "C:\x".
                    filepath = filepath.Substring(11);
                }
                Uri webUri;
                bool isWebPath = false;

                bool isValidUri = Uri.TryCreate(filepath, UriKind.Absolute, out webUri);

                if (isValidUri && webUri != null)
                {
                    if (webUri.Scheme == Uri.UriSchemeHttp || webUri.Scheme == Uri.UriSchemeHttps)
                    {
                        isWebPath = true;
                        return isWebPath;
                    }
                }

                // Other URI schemes, such as file, and plain paths are judged by
                // Path.IsPathRooted; null or empty input gives false. An ArgumentException from it
                // is logged and gives false.
                return System.IO.Path.IsPathRooted(filepath);
            }
            catch (ArgumentException)
            {
                LocationStatusLogger.Instance.Log("Path is not rooted", filepath);
                return false;
            }
        }
        #endregion
    }
}
