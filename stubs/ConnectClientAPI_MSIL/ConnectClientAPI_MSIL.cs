// Stands in for the Bentley CONNECT client API (ConnectClientAPI_MSIL): the user signed in on this machine.
using System;

public class ConnectClientAPI_MSIL
{
    public string GetDefaultUsername()
    {
        return Environment.UserName;
    }
}
