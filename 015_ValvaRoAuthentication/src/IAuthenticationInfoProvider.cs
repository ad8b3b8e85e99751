using System.Collections.Generic;

namespace ValvaRo.Authentication
{
    /// <summary>
    /// Unlike the store, lookups here create missing records and reset expired ones.
    /// </summary>
    public interface IAuthenticationInfoProvider
    {
        /// <summary>
        /// Authentication info is returned if it is found in the database; otherwise it is created first.
        /// </summary>
        /// <param name="locationPath"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        IAuthenticationInfo GetAuthenticationInfo(string locationPath, string protocol);

        /// <summary>
        /// Each returned record has already been checked for expiry and reset if needed.
        /// </summary>
        IList<IAuthenticationInfo> GetAuthenticationInfoList(string protocol);

        /// <summary>
        /// Always marks the record Unavailable and returns it as stored afterwards.
        /// </summary>
        IAuthenticationInfo ForceResetAuthenticationInfo(string locationPath, string protocol);
    }
}
