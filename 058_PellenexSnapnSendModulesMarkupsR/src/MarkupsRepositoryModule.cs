/*
 * When the module is initialized, it resolves the region manager from the Unity container it was
 * given. It then registers MarkupsView with the region named MarkupsViewRegion.
 */
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Unity;
using Pellenex.SnapnSend.Modules.MarkupsRepository.Views;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository
{
    public class MarkupsRepositoryModule : IModule
    {
        private readonly IUnityContainer _container;

        public MarkupsRepositoryModule(IUnityContainer container)
        {
            this._container = container;
        }

        /// <summary>
        ///     Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Only the view type is registered here. The region manager creates the view later,
            // when it fills that region.
            _container.Resolve<IRegionManager>().RegisterViewWithRegion("MarkupsViewRegion", typeof(MarkupsView));
        }
    }
}
