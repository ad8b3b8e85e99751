namespace ValvaRo.SharePointSiteCollections
{
    /// <summary>
    /// The class SPDocument Library.
    /// </summary>
    internal class SPDocumentLibrary
    {
    }
}
