namespace ValvaRo.Authentication.Credential
{
    using System;
    using Microsoft.IdentityModel.JsonWebTokens;

    /// <summary>
    /// Evaluates whether a cached ID token is still usable.
    /// </summary>
    internal static class NowModeIdToken
    {
        /// <param name="idTokenJwt">ID token from the last interactive sign-in; null or empty when none cached.</param>
        /// <param name="haste">Skew tolerance.</param>
        /// <param name="utcNow">Current UTC time.</param>
        /// <returns>true when no ID token is present, or it is valid past the skew window.</returns>
        internal static bool IsUsable(string idTokenJwt, TimeSpan haste, DateTime utcNow)
        {
            // A missing ID token must not block refresh, so absence counts as usable.
            if (string.IsNullOrEmpty(idTokenJwt))
            {
                return true; // no gate to enforce
            }

            DateTime validTo;
            try
            {
                var token = new JsonWebToken(idTokenJwt);
                validTo = token.ValidTo;
            }
            catch (Exception)
            {
                // Malformed JWT - fail open.
                return true;
            }

            // default(DateTime) is treated as no expiry claim, meaning no limit.
            if (validTo == default(DateTime))
            {
                return true; // no exp claim
            }

            // Strictly more than the skew must remain. With haste 5 min, a token expiring in
            // exactly 5 min is not usable.
            return (validTo - utcNow) > haste;
        }
    }
}
