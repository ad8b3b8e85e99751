namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Which surfaces one push uploads, and how many usage-only changes then wait.
    /// </summary>
    public sealed class UsageBatchDecision
    {
        public bool DidUpload { get; set; }

        public int NewPendingUsageCount { get; set; }

        public bool UploadSharePoint { get; set; }

        public bool UploadNonSharePoint { get; set; }

        public bool UploadSettings { get; set; }
    }

    /// <summary>
    /// A structural change uploads at once. Usage-only changes wait until they have been seen
    /// <c>threshold</c> times. An upload takes every surface that differs from the last upload, so
    /// the recorded baseline is what was uploaded.
    /// </summary>
    public static class UsageChangeBatcher
    {
        public static UsageBatchDecision Decide(LocationsChangeResult result, int pendingUsageCount, int threshold)
        {
            bool structural = result.Settings == SurfaceChangeKind.Structural
                || result.SharePointLocations == SurfaceChangeKind.Structural
                || result.NonSharePointLocations == SurfaceChangeKind.Structural;
            bool usage = result.SharePointLocations == SurfaceChangeKind.UsageOnly
                || result.NonSharePointLocations == SurfaceChangeKind.UsageOnly
                || result.Settings == SurfaceChangeKind.UsageOnly;
            int pending = usage ? pendingUsageCount + 1 : pendingUsageCount;

            if (!structural && !(usage && pending >= threshold))
            {
                return new UsageBatchDecision { DidUpload = false, NewPendingUsageCount = pending };
            }

            return new UsageBatchDecision
            {
                DidUpload = true,
                NewPendingUsageCount = 0,
                UploadSettings = result.Settings != SurfaceChangeKind.None,
                UploadSharePoint = result.SharePointLocations != SurfaceChangeKind.None,
                UploadNonSharePoint = result.NonSharePointLocations != SurfaceChangeKind.None,
            };
        }
    }
}
