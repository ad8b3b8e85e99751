/*
 * Declares three exception types at global scope, each with a fixed default message, and a Graph
 * credential manager for the CyredorPDE protocol. The manager adds no methods: its constructor
 * hands the protocol name to the base and assigns the client ID, one requested scope, title,
 * hostname-check flag and authority.
 */
using System;
using System.Net.Http;
// PCA
using Microsoft.Identity.Client;
// Graph
using Microsoft.Graph;

public class OnNameResolutionFailureException : Exception
{
    public OnNameResolutionFailureException() : base("Name resolution failure.") {}
    public OnNameResolutionFailureException(string message) : base(message) {}
    /// <summary>
    /// Keeps the underlying exception as InnerException, so the original cause stays with the
    /// name-resolution error.
    /// </summary>
    public OnNameResolutionFailureException(string message, Exception innerException)
        : base(message, innerException) { }
}

public class OnTenantMismatchException : Exception
{
    public OnTenantMismatchException() : base("Tenant mismatch") { }
    public OnTenantMismatchException(string message) : base(message) { }
}

public class OnDialogCancelException : Exception
{
    public OnDialogCancelException() : base("Dialog Cancelled") { }
}

namespace ValvaRo.Authentication.Credential
{
    /// <summary>
    /// Credential manager registered under the "CyredorPDE" protocol; the constructor only sets
    /// fields that the base class reads.
    /// </summary>
    public class CyredorPDECredentialManager : GraphCredentialManagerBase
    {
        /// <summary>
        /// Static because a constructor initializer such as base(_protocol) cannot reference
        /// instance members.
        /// </summary>
        private static readonly string _protocol = "CyredorPDE";

        public CyredorPDECredentialManager() : base(_protocol)
        {
            this.clientId = "00000000-0000-0000-0000-000000000000";

            this.scopes = new string[]{
                "https://pde.example/api/Favourites.Read"
            };
            this.title = "Project Finder Favourites";
            this.performHostnameCheck = false;
           // The authority path names one tenant ID instead of a multi-tenant endpoint such as
           // common.
           this.authority = "https://login.microsoftonline.com/00000000-0000-0000-0000-000000000000";

        }
    }
}
