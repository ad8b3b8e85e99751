/*
 * Contract for one stored credential record, keyed by source name and protocol, with a protected
 * token, status and optional expiry.
 */
using System;

namespace ValvaRo.Authentication
{

    public interface IAuthenticationInfo
    {
        int Id { get; set; }
        string Protocol { get; set; }
        string CredentialSourceName { get; set; }
        byte[] AuthenticationToken { get; set; }
        AuthenticationInfoStatus Status { get; set; }
        string AuthenticationTokenAsString { get; }
        byte[] Token { get; set; }
        DateTime? ExpiresOn { get; set; }
    }
}
