namespace ValvaRo.Authentication
{
    /// <summary>
    /// Availability of the credentials held by an <see cref="IAuthenticationInfo"/>.
    /// </summary>
    public enum AuthenticationInfoStatus
    {
        /// <summary>
        /// Stored as an integer in the Status column, so these numeric values must not change once
        /// records exist.
        /// </summary>
        Unavailable = 0,
        Available = 1,

        // Other names the callers use for the same two states.
        StatusTokenInvalidated = Unavailable,
        Cancelled = Unavailable,
        Valid = Available,
        Success = Available,
        Successful = Available,
        OK = Available,
        Ok = Available,
        READY = Available,
        Ready = Available,
        Found = Available,
        Acquired = Available,
        Authenticated = Available,
        AuthenticationValid = Available,
        HaveInformation = Available,
        ValidAccessToken = Available,
        ValidAuthenticationInfo = Available,
        ValidCachedTokenStatus = Available,
    }
}
