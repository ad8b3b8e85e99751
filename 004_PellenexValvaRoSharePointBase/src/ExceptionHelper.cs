using System;
using Pellenex.ValvaRo.SharePoint.Base.Properties;
using System.Web.Services.Protocols;
using PellenexDiag = Pellenex.Diagnostics;
using System.Globalization;
using System.Net;

namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// Helper class that is used to reveal the inner details of SoapException
    /// </summary>
    public class ExceptionHelper
    {
        /// <summary>
        /// Constructor made as private because none of the public available methods use this
        /// and we dont want any outside code call this constructor
        /// </summary>
        private ExceptionHelper()
        {
        }

        /// <summary>
        /// Method that is used to deocde the inner details of SoapException and rethrows a more human readable exception
        /// </summary>
        /// <param name="ex">SoapException to rethrow</param>
        /// <exception cref="PellenexSharePointException">Exception thrown from this method</exception>
        public static void RethrowException(SoapException ex)
        {
            //To avoid too long string in exception message
            string stackTrace = ex.StackTrace.Length > 500 ? ex.StackTrace.Substring(0, 500) + "..." : ex.StackTrace;

            // Every path through this method throws. The message lists the SOAP message, the
            // detail XML, the type name, the source and the stack trace, each under its resource
            // header. The original exception is kept as the inner exception. The stack trace is
            // cut to 500 characters plus "..." to keep the message short.
            throw new PellenexSharePointException
                (
                String.Format
                (
                CultureInfo.CurrentCulture,
                Resources.HEADER_ERRORMESSAGE + ":\n{0}\n\n" +
                Resources.HEADER_ERRORDETAILS + ":\n{1}\n\n" +
                Resources.HEADER_TYPE + ":\n{2}\n\n" +
                Resources.HEADER_SOURCE + "\n{3}\n\n" +
                Resources.HEADER_STACKTRACE + "\n{4}",
                ex.Message,
                ex.Detail.OuterXml,
                ex.GetType().FullName,
                ex.Source,
                stackTrace
                ),
                ex
                );
        }

        /// <summary>
        /// Method that is used to decode the WebException that is thrown, while accessing and returns a more human readable format
        /// </summary>
        /// <param name="documentLibraryUrl">document library url for which exception is decoded</param>
        /// <param name="ex">WebException that had to be decoded</param>
        /// <exception cref="PellenexSharePointException">Exception thrown from this method</exception>
        public static void RethrowException(Uri documentLibraryUrl, WebException ex)
        {
            // Response is null when no HTTP reply arrived, for example on a name lookup failure or
            // a timeout, so those cases get the generic message.
            HttpWebResponse response = ex.Response as HttpWebResponse;

            if (response != null)
            {
                switch (response.StatusCode)
                {
                    // Only 404, 503, 401 and 407 get a specific message, followed by the library
                    // URL as the user typed it. Every other status falls through to the generic
                    // message, which has no URL.
                    case HttpStatusCode.NotFound:

                        throw new PellenexSharePointException(Properties.Resources.SHAREPOINT_HTTPSTATUS_NOTFOUND + "\n" + documentLibraryUrl.OriginalString, ex);
                    case HttpStatusCode.ServiceUnavailable:

                        throw new PellenexSharePointException(Properties.Resources.SHAREPOINT_HTTPSTATUS_SERVICEUNAVAILABLE + "\n" + documentLibraryUrl.OriginalString, ex);
                    // A proxy sign-in failure and a server sign-in failure share the same message.
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.ProxyAuthenticationRequired:

                        throw new PellenexSharePointException(Properties.Resources.SHAREPOINT_HTTPSTATUS_UNAUTHORISED + "\n" + documentLibraryUrl.OriginalString, ex);

                    default:
                        break;
                }
            }

            //Default message
            throw new PellenexSharePointException(Properties.Resources.SHAREPOINT_UNKNOWN_EXCEPTION, ex);
        }
    }
}
