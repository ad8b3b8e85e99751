/*
 * Exception carrying either a default message about an empty cookie returned from SharePoint or a
 * message given by the caller.
 */
using System;
using System.Linq;

namespace ValvaRo.SharePoint.REST
{
    public class EmptyCookieException : Exception
    {
        public EmptyCookieException()
            : base("Empty cookie is returned from SharePoint")
        {
        }

        public EmptyCookieException(string errorMessage)
            : base(errorMessage)
        {
        }
    }
}
