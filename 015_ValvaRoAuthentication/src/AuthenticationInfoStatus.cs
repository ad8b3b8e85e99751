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
    }
}
