// Stands in for the MIP SDK's AccessDeniedException (Microsoft.InformationProtection.Exceptions): raised when no token
// is had for protected content or the token is not accepted.
using System;

namespace Microsoft.InformationProtection.Exceptions
{
    public class AccessDeniedException : Exception
    {
        public AccessDeniedException(string message) : base(message)
        {
        }
    }
}
