/*
 * Hooks the editor into the composite application. The constructor stores the Unity container and
 * the region manager. Initialize then registers MarkupItemsEditViewModel and ties
 * MarkupItemsEditView to the region named EditViewRegion, so the view can receive its view model
 * through its constructor.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Unity;
using Unity.Lifetime;

using Pellenex.SnapnSend.Modules.Editor.Views;
using Pellenex.SnapnSend.Modules.Editor.ViewModels;


namespace Pellenex.SnapnSend.Modules.Editor;

public class EditorModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly ITypeLifetimeManager _lifetimeManager;
        private readonly IRegionManager _regionManager;
        

        public EditorModule(IUnityContainer container, IRegionManager regionManager)
        {
            // Under this lifetime manager the container keeps only a weak reference to the view
            // model it creates and does not dispose it.
            _lifetimeManager = new ExternallyControlledLifetimeManager();

            _regionManager = regionManager;
            _container = container;
        }

        public void Initialize()
        {
            _container.RegisterType<MarkupItemsEditViewModel>(_lifetimeManager);
            _regionManager.RegisterViewWithRegion("EditViewRegion", typeof(MarkupItemsEditView));
        }
    }
