/*
 * Empty view model holding no state, with only a parameterless constructor.
 */
namespace ValvaRo.SharePointSiteCollections
{
    public  class SubsiteCreationFormViewModel
    {
        #region Constructor
        public SubsiteCreationFormViewModel()
        {

        }
        #endregion
    }
}
