namespace Common.Utilities
{
    /// <summary>
    /// The kind of store a <see cref="JsonLocation"/> describes. The JSON written for a location
    /// names no protocol, so every location reads back as the default: a SharePoint location
    /// described in JSON, which callers name Json, SharePoint or Sharepoint.
    /// </summary>
    public enum Protocol
    {
        SharePoint,
        Sharepoint = SharePoint,
        Json = SharePoint
    }
}
