namespace ValvaRo.BatchPstFiling
{
    /// <summary>
    /// The protocols of the locations a destination can name as "Protocol:path"; a plain folder is
    /// File. They are the protocol names the filing locations carry.
    /// </summary>
    public enum FilingProtocolTypes
    {
        Sharepoint,
        Outlook,
        Pw,
        Viewpoint,
        Synergy,
        Quatator,
        Procore,
        Json,
        Huddle,
        File
    }
}
