/*
 * Signals that no MIP token could be obtained, raised during token acquisition or rewrapped by
 * Protection.Unprotect.
 */
using System;

namespace ValvaRo.MIP
{
    public class MIPTokenNotProvidedException : Exception
    {
        public MIPTokenNotProvidedException(string message) : base(message)
        {}

        public MIPTokenNotProvidedException(string message, Exception innerException) : base(message, innerException)
        {}
    }
}
