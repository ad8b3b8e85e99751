using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Coordinates one PushLocations round: classify → batch decision → split →
    /// upload → (on full success) advance the baselines. Any exception during
    /// classification or upload returns a failed <see cref="PushResult"/>
    /// without rethrowing.
    /// </summary>
    public sealed class LocationsUploadCoordinator
    {
        /// <summary>
        /// These are the remote file names; changing one writes to a different OneDrive file.
        /// </summary>
        private const string SharePointFileName = "valvaro-desktop-locations.json";
        private const string NonSharePointFileName = "valvaro-desktop-return-locations.json";
        private const string SettingsFileName = "desktopsettings.json";

        private readonly IOneDriveUploader uploader;
        private readonly LocationsRevisionStore store;
        private readonly IUploadDiagnosticsWriter diagnostics;
        private readonly ILocationsSyncLog log;
        private readonly int usageThreshold;

        public LocationsUploadCoordinator(
            IOneDriveUploader uploader,
            LocationsRevisionStore store,
            IUploadDiagnosticsWriter diagnostics,
            ILocationsSyncLog log,
            int usageThreshold)
        {
            this.uploader = uploader;
            this.store = store;
            this.diagnostics = diagnostics;
            this.log = log;
            this.usageThreshold = usageThreshold;
        }

        public async Task<PushResult> PushAsync(string payloadJson)
        {
            // A null payload throws to the caller; every other failure becomes a failed
            // PushResult.
            if (payloadJson == null)
            {
                throw new ArgumentNullException(nameof(payloadJson));
            }

            // Diagnostics (if enabled) captures the incoming payload with sensitive
            // values redacted, before any upload is attempted.
            if (diagnostics.Enabled)
            {
                // This runs outside the try, so an exception from the diagnostics writer reaches
                // the caller instead of a failed result.
                diagnostics.Write(DiagnosticPayloadRedactor.Redact(payloadJson));
            }

            try
            {
                // 1) Classify relative to the stored payload fingerprint.
                var baselineFingerprint = store.GetPayloadFingerprint();
                var pendingUsageCount = store.PendingUsageCount;
                LocationsChangeResult classification =
                    LocationsChangeDetector.Classify(baselineFingerprint, payloadJson);

                // Weak change detection for UsageBatchDecision: compare the usage state
                // fingerprint of this payload with the last one seen. Without a
                // structural change or a usage state change nothing counts as changed.
                var newUsageStateFingerprint =
                    LocationsChangeDetector.UsageStateFingerprint(payloadJson);
                var lastUsageStateFingerprint = store.GetLastUsageFingerprint();
                var usageStateChanged = newUsageStateFingerprint != lastUsageStateFingerprint;
                // A usage-only change whose usage fingerprint matches the last one seen is
                // collapsed to None on every surface, so repeated identical payloads add nothing
                // towards the batch threshold.
                var effectiveClassification = (classification.Settings == SurfaceChangeKind.Structural
                    || classification.SharePointLocations == SurfaceChangeKind.Structural
                    || classification.NonSharePointLocations == SurfaceChangeKind.Structural
                    || usageStateChanged)
                    ? classification
                    : new LocationsChangeResult(
                        SurfaceChangeKind.None,
                        SurfaceChangeKind.None,
                        SurfaceChangeKind.None);

                // 2) Decide which surfaces to upload this round.
                UsageBatchDecision decision = UsageChangeBatcher.Decide(
                    effectiveClassification, pendingUsageCount, usageThreshold);

                // The usage state baseline advances on this no-upload path, and after the
                // uploads succeed, so a usage change whose upload throws is seen again.
                if (!decision.DidUpload)
                {
                    store.SetLastUsageFingerprint(newUsageStateFingerprint);
                    // The pending count is stored only on this no-upload path; the upload path
                    // does not set it here.
                    store.SetPendingUsageCount(decision.NewPendingUsageCount);
                    log.Info("PushLocations: no surface changed enough to upload this cycle");
                    return new PushResult(true, Array.Empty<string>(), null);
                }

                // 3) Split the chosen surfaces.
                LocationsSplitResult split = LocationsSplitter.Split(payloadJson);

                // Uploads run one after another; if a later one throws, earlier files are already
                // on OneDrive, yet the result lists none and the baselines are not recorded, so
                // the next round uploads them again.
                var uploadedFiles = new List<string>();
                if (decision.UploadSharePoint)
                {
                    // ConfigureAwait(false) lets the code after each await run off the caller's
                    // thread.
                    await uploader.UploadAsync(SharePointFileName, split.SharePointLocationsJson).ConfigureAwait(false);
                    uploadedFiles.Add(SharePointFileName);
                }

                if (decision.UploadNonSharePoint)
                {
                    await uploader.UploadAsync(NonSharePointFileName, split.NonSharePointLocationsJson).ConfigureAwait(false);
                    uploadedFiles.Add(NonSharePointFileName);
                }

                // The decision alone is not enough: settings are uploaded only when the split
                // found a settings section.
                if (decision.UploadSettings && split.HasSettings)
                {
                    await uploader.UploadAsync(SettingsFileName, split.SettingsJson).ConfigureAwait(false);
                    uploadedFiles.Add(SettingsFileName);
                }

                // Reached only if every upload was called without throwing.
                store.RecordSuccessfulUpload(payloadJson);
                store.SetLastUsageFingerprint(newUsageStateFingerprint);

                log.Info($"PushLocations: uploaded {uploadedFiles.Count} file(s)");
                return new PushResult(true, uploadedFiles, null);
            }
            catch (Exception ex)
            {
                log.Error("PushLocations upload failed: " + ex.Message, ex);
                return new PushResult(false, Array.Empty<string>(), ex);
            }
        }
    }
}
