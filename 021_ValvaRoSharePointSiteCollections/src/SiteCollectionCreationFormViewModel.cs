namespace ValvaRo.SharePointSiteCollections
{
    /// <summary>
    /// The class Site Collection Creation Form ViewModel.
    /// </summary>
    public class SiteCollectionCreationFormViewModel
    {
    }
}
