namespace ValvaRo.SharePointSiteCollections
{
    /// <summary>
    /// The texts the sign-in of this component logs.
    /// </summary>
    internal static class LogMessage
    {
        internal const string UserCredentialOnPremiseLoginInfo = "On Premise login successful";

        internal const string UserCredentialOnlineLoginInfo = "Online login successful using MM credential manager";

        internal const string UserCredentialOnlineLoginWithWindowCredentialLoginInfo = "Online login successful using windows credential manager";

        internal const string SharePointLoginException = "Exception occured during Sharepoint login";

        internal const string SharePointLoginFailure = "Unable to retrieve login information for sharepoint site";
    }
}
