/*
 * Builds a ProjectWise login token for a datasource. It asks the native client library for the
 * server's relying-party identifier, then requests a delegated security token for that party and
 * returns it as text.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IdentityModel.Tokens;
using System.Runtime.InteropServices;
using Pellenex.Diagnostics;

namespace Pellenex.ProjectWise
{
    public class ConnectionClientToken
    {
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern Boolean aaApi_GetRelyingPartyIdentifier(string serverName, ref string relyingPartyIdentifier);

        public static string GetLoginToken(string _datasourceName)
        {
            string relyingParty = "";
            // Takes the segment after the first colon, so "abc:\\def" becomes "\\def" and then
            // "def" once the leading slashes are trimmed; a name with no colon throws here, before
            // the try below.
            string serverName = _datasourceName.Split(':')[1];
            serverName = serverName.TrimStart(new char[] { '\\', '/' });
            aaApi_GetRelyingPartyIdentifier(serverName, ref relyingParty);            
            ProjectWiseLogger.Instance.Log("Relying party for" + serverName, relyingParty, ReportLevelType.PathActions);

            try
            {
                ConnectClientAPI_MSIL securitytoken = new ConnectClientAPI_MSIL();
                // The token arrives as Base64 text; its decoded bytes are read as UTF-8 to give
                // the returned string.
                byte[] tokenBytes = Convert.FromBase64String(securitytoken.GetSerializedDelegateSecurityToken(relyingParty));
                return Encoding.UTF8.GetString(tokenBytes);
            }
            catch (Exception e)
            {
                ProjectWiseLogger.Instance.Log("Unable to get login token", e, ReportLevelType.ErrorsOnly);
            }
            // Reached only when the token call throws, so callers get an empty string rather than
            // an exception.
            return string.Empty;
        }
    }
}
