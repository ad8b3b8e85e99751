namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Path constants for files kept in the OneDrive app folder.
    /// </summary>
    public static class OneDriveGraphPaths
    {
        /// <summary>The OneDrive app folder the files live in.</summary>
        public const string AppFolder = "Apps/ValvaRo";

        /// <summary>
        /// The Graph <c>drive/root:/P/file:/content</c> request path for a file directly under
        /// the app folder.
        /// </summary>
        /// <param name="fileName">File name directly under the app folder, e.g. <c>SetupData.json</c>.</param>
        public static string ContentRequestPath(string fileName)
        {
            // Uses Graph's path addressing; the trailing ":/content" targets the file's bytes, not
            // its metadata. For example "SetupData.json" gives
            // "/me/drive/root:/Apps/ValvaRo/SetupData.json:/content".
            return "/me/drive/root:/" + AppFolder + "/" + fileName + ":/content";
        }
    }
}
