// Stands in for the Bentley CONNECT client API (ConnectClientAPI_MSIL): the user signed in on this machine, and the
// delegate security tokens it issues for them (Base64 of a small assertion naming the user and the relying party).
using System;
using System.Security;
using System.Text;

public class ConnectClientAPI_MSIL
{
    public string GetDefaultUsername()
    {
        return Environment.UserName;
    }

    public string GetSerializedDelegateSecurityToken(string relyingParty)
    {
        string assertion = "<Assertion><NameID>" + SecurityElement.Escape(GetDefaultUsername()) + "</NameID><Audience>"
            + SecurityElement.Escape(relyingParty) + "</Audience></Assertion>";
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(assertion));
    }
}
