namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Whether this installation is the company's own (internal) build, as the installation records it.
    /// </summary>
    internal static class BuildDetails
    {
        public static bool IsInternal()
        {
            using (global::Common.Registry.InstallationIdentification installation = new global::Common.Registry.InstallationIdentification())
            {
                return installation.InstallationInternal;
            }
        }
    }
}
