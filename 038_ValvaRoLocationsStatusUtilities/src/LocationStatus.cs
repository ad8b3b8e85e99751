/*
 * Enumerates location statuses, and the aliases at the end reuse existing values, so an alias such
 * as LocationAvailable equals ReadWrite when compared.
 */
namespace ValvaRo.LocationsStatus.Utilities
{
    /// <summary>
    /// Indicates the status of the location.
    /// </summary>
    public enum LocationStatus
    {
        /// <summary>
        /// Values are implicit, from 0 (AccessDenied) to 21 (RemoteLocationNoAccessCheck), so
        /// inserting or reordering a member shifts every later value and the aliases.
        /// </summary>
        AccessDenied,
        Missing,
        NotSupported,
        Offline,
        ReadOnly,
        Unknown,
        ReadWrite,
        NoStatus,
        Sharepoint,
        ProjectWise,
        Viewpoint,
        Quatator,
        Synergy,
        FileSystem,
        Teams,
        Huddle,
        OneDrive,
        Procore,
        Qeep,
        Unavailable,
        Incomplete,
        RemoteLocationNoAccessCheck,

        // Earlier names of the same statuses.
        LocationAvailable = ReadWrite,
        LocationReadOnly = ReadOnly,
        LocationUnavailable = Missing,
        LocationIncomplete = Incomplete,
        Accessible = FileSystem,
        Enabled = RemoteLocationNoAccessCheck,
        Unidentifiable = NoStatus
    }
}
