using System;
using System.Collections.Generic;
namespace ValvaRo.Authentication
{
    /// <summary>
    /// Interface Authentication store abstraction using SQLite.
    /// </summary>
    public interface IAuthenticationInfoStore : IDisposable
    {
        /// <summary>
        /// Creates <see cref="IAuthenticationInfo"/> authentication store.
        /// </summary>
        /// <param name="authStoreInfo">Details of the object <see cref="IAuthenticationInfo"/> is passed as Params <see cref="IAuthenticationInfo"/></param>
        /// <returns>
        ///     Either True or False.
        ///     True indicates that with the passed params, the insert operation was succeffull as usual. 
        ///     False indicates otherwise, implying that the insert operation failed
        /// </returns>
        bool CreateAuthenticationInfo(IAuthenticationInfo authStoreInfo);

        /// <summary>
        /// Retrieves a particular instance of <see cref="IAuthenticationInfo"/> based on the provided credential key.
        /// </summary>
        /// <param name="protocol">Essentially the connection type.</param>
        /// <param name="credentialFilter">A <see cref="string"/> that identifies the path of the file system entity or Url of the SharePoint entity.</param>
        /// <returns>
        /// If found, returns an instance that represents the credentials, otherwise returns null.
        /// </returns>
        IAuthenticationInfo GetAuthenticationInfo(string credentialFilter, string protocol);

        /// <summary>
        /// Updates <see cref="IAuthenticationInfo"/> authentication store.
        /// </summary>
        /// <param name="authStoreInfo">An instance of <see cref="IAuthenticationInfo"/> implementation is passed to the method updates the database with the params supplied.
        /// the way it works is <see cref="IAuthenticationInfo"/> instance object is fetched using <see cref="IAuthenticationInfoStore.GetAuthenticationInfo"/> API. Once a valid instance is available, the required attributes can then be modified.
        /// </param>
        /// <returns>
        ///     Either True or False.
        ///     True indicates that with the passed params, the insert operation was successfull as usual. 
        ///     False indicates otherwise, implying that the insert operation failed.
        /// </returns>        
        bool UpdateAuthenticationInfo(IAuthenticationInfo authStoreInfo);
        /// <summary>
        /// Gets a list of all stored <see cref="IAuthenticationInfo" /> in the authentication store.
        /// </summary>
        /// <returns>Returns a list of authentication info which have been successfully created.</returns>
        IList<IAuthenticationInfo> GetAuthenticationInfoList();

        /// <summary>
        /// Matches the protocol case-insensitively and, unlike the parameterless overload, does not
        /// exclude personal or admin SharePoint names.
        /// </summary>
        IList<IAuthenticationInfo> GetAuthenticationInfoList(string protocol);
    }
}
