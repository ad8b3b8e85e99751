using Common.Registry;

namespace SearchUtilities.Utility
{
    /// <summary>
    /// Settings for pre-release diagnostics, read on each call so a change in the registry takes
    /// effect while a program runs.
    /// </summary>
    public static class PrereleaseSettings
    {
        /// <summary>
        /// Whether the programs write their diagnostic trace ("Debug" in the mirrored settings).
        /// </summary>
        public static bool Debug
        {
            get
            {
                try
                {
                    using (var settings = new MirroredSettings())
                    {
                        return settings.ReadBoolean("Debug", false);
                    }
                }
                catch (RegistryPathUnavailableException)
                {
                    return false;
                }
            }
        }
    }
}
