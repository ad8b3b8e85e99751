using System;

namespace Common.Registry
{
    /// <summary>
    /// Thrown when a settings key exists but cannot be opened, for example when access is denied.
    /// </summary>
    [Serializable]
    public class RegistryPathUnavailableException : Exception
    {
        public RegistryPathUnavailableException(string path, Exception innerException)
            : base("Registry path unavailable: " + path, innerException)
        {
            this.Path = path;
        }

        public string Path { get; }
    }
}
