/*
 * Module entry point; on initialization it registers the markup list view type with the region
 * named ListViewRegion.
 */
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;

using Pellenex.SnapnSend.Modules.MarkupsRepository.Views;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository
{
    public class RepositoryModule : IModule
    {
        private readonly IRegionManager _regionManager;

        public RepositoryModule(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            // Only the type is registered here; the view and its view model are built when the
            // region needs them.
            _regionManager.RegisterViewWithRegion("ListViewRegion", typeof(MarkupItemsView));
        }
    }
}
