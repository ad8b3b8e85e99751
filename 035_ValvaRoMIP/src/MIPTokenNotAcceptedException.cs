/*
 * Signals that the MIP service denied access even though a token was supplied.
 */
using System;

namespace ValvaRo.MIP
{
    public class MIPTokenNotAcceptedException : Exception
    {
        public MIPTokenNotAcceptedException(string message, Exception innerException) : base(message, innerException)
        {}
    }
}
