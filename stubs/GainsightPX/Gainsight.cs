// Stands in for the entry point of the Gainsight PX analytics SDK (GainsightPX.Gainsight): one client per
// process, made by Initialize and released by Dispose. It sends nothing anywhere.
using System;

namespace GainsightPX
{
    public static class Gainsight
    {
        private static readonly object sync = new object();

        public static PXClient Client { get; private set; }

        /// <summary>
        /// Makes the process client for the product key. A missing key is reported through onError
        /// with the client that was refused, and no client is kept.
        /// </summary>
        public static void Initialize(string productKey, Config config, Action<PXClient, Exception> onError)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            lock (sync)
            {
                var client = new PXClient(productKey, config);
                if (string.IsNullOrWhiteSpace(productKey))
                {
                    Client = null;
                    onError?.Invoke(client, new ArgumentException("A product key is required", nameof(productKey)));
                    return;
                }
                Client = client;
            }
        }

        public static void Dispose()
        {
            lock (sync)
            {
                Client = null;
            }
        }
    }
}
