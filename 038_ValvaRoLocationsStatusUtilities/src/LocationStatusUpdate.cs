namespace ValvaRo.LocationsStatus.Utilities
{
    /// <summary>
    /// Indicates the status update state of the location's status.
    /// </summary>
    public enum LocationStatusUpdate
    {
        /// <summary>
        /// Values are positional; inserting members changes the numbers any stored state relies on.
        /// </summary>
        None,
        UpdateInDB,
        UpdatedInDB,
        Status = UpdateInDB,
        UpdatedInDatabase = UpdatedInDB,
        TimerEvent
    }
}
