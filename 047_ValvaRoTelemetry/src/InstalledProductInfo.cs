namespace ValvaRo.Telemetry
{
    // Product version, name and code of this installation.
    public struct InstalledProductInfo
    {
        /// <summary>
        /// "unknown" when the MSI lookup finds nothing.
        /// </summary>
        public string Version;
        public string Product;
        public string ProductCode;
    }
}
