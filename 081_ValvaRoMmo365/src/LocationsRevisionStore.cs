using System;
using System.Globalization;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// What the last push left behind for one account: the fingerprint of the last uploaded
    /// payload, the last usage state seen, the usage changes waiting to be uploaded and the expiry
    /// of the licence last uploaded.
    /// </summary>
    public sealed class LocationsRevisionStore
    {
        private const string PayloadFingerprintKey = "payloadFingerprint";
        private const string UsageFingerprintKey = "usageFingerprint";
        private const string PendingUsageCountKey = "pendingUsageCount";
        private const string LicenseExpiryKey = "licenseExpiryUtc";

        private readonly IKeyValueStore store;

        public LocationsRevisionStore(IKeyValueStore store)
        {
            this.store = store;
        }

        public int PendingUsageCount => int.TryParse(store.Get(PendingUsageCountKey), out int count) ? count : 0;

        public DateTime? LicenseExpiryUtc =>
            DateTime.TryParse(store.Get(LicenseExpiryKey), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime expiry)
                ? expiry
                : (DateTime?)null;

        public string GetPayloadFingerprint()
        {
            return NullIfEmpty(store.Get(PayloadFingerprintKey));
        }

        public string GetLastUsageFingerprint()
        {
            return NullIfEmpty(store.Get(UsageFingerprintKey));
        }

        public void SetLastUsageFingerprint(string fingerprint)
        {
            store.Set(UsageFingerprintKey, fingerprint);
        }

        public void SetPendingUsageCount(int count)
        {
            store.Set(PendingUsageCountKey, count.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The uploaded payload becomes the baseline, and the usage changes it carried are no
        /// longer pending.
        /// </summary>
        public void RecordSuccessfulUpload(string payloadJson)
        {
            store.Set(PayloadFingerprintKey, LocationsChangeDetector.PayloadFingerprint(payloadJson));
            SetPendingUsageCount(0);
        }

        public void SetLicenseExpiryUtc(DateTime expiryUtc)
        {
            store.Set(LicenseExpiryKey, expiryUtc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
