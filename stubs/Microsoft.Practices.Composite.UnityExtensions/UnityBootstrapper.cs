// Stands in for Prism v2's UnityBootstrapper and UnityContainerHelper
// (Microsoft.Practices.Composite.UnityExtensions): starts a composite application on a Unity container:
// registers the Prism services, the region adapters and the module catalog, creates the shell, creates its
// regions and initialises the catalog's modules in order.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Composite.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        private readonly ILoggerFacade loggerFacade = new TraceLogger();

        public IUnityContainer Container { get; private set; }

        protected virtual ILoggerFacade LoggerFacade
        {
            get { return loggerFacade; }
        }

        public void Run()
        {
            ILoggerFacade logger = LoggerFacade;
            logger.Log("Creating Unity container", Category.Debug, Priority.Low);
            Container = CreateContainer();
            logger.Log("Configuring container", Category.Debug, Priority.Low);
            ConfigureContainer();
            logger.Log("Configuring region adapters", Category.Debug, Priority.Low);
            ConfigureRegionAdapterMappings();
            ConfigureDefaultRegionBehaviors();
            logger.Log("Creating shell", Category.Debug, Priority.Low);
            DependencyObject shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
            }
            logger.Log("Initializing modules", Category.Debug, Priority.Low);
            InitializeModules();
            logger.Log("Bootstrapper sequence completed", Category.Debug, Priority.Low);
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        protected virtual void ConfigureContainer()
        {
            IUnityContainer container = Container;
            container.RegisterInstance<ILoggerFacade>(LoggerFacade);
            container.RegisterInstance<IUnityContainer>(container);
            Func<Type, object> resolve = type => container.Resolve(type);
            RegionManager.ServiceResolver = resolve;

            IModuleCatalog catalog = GetModuleCatalog();
            if (catalog != null)
            {
                container.RegisterInstance<IModuleCatalog>(catalog);
            }
            RegisterTypeIfMissing(typeof(RegionAdapterMappings), typeof(RegionAdapterMappings));
            RegisterTypeIfMissing(typeof(IRegionManager), typeof(RegionManager));
            RegisterTypeIfMissing(typeof(IEventAggregator), typeof(EventAggregator));
            if (!container.IsRegistered(typeof(IRegionViewRegistry)))
            {
                container.RegisterInstance<IRegionViewRegistry>(new RegionViewRegistry(resolve));
            }
            if (!container.IsRegistered(typeof(IRegionBehaviorFactory)))
            {
                container.RegisterInstance<IRegionBehaviorFactory>(new RegionBehaviorFactory(resolve));
            }
        }

        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            RegionAdapterMappings regionAdapterMappings = UnityContainerHelper.TryResolve<RegionAdapterMappings>(Container);
            if (regionAdapterMappings != null)
            {
                IRegionBehaviorFactory behaviorFactory = Container.Resolve<IRegionBehaviorFactory>();
                regionAdapterMappings.RegisterMapping(typeof(ItemsControl), new ItemsControlRegionAdapter(behaviorFactory));
                regionAdapterMappings.RegisterMapping(typeof(ContentControl), new ContentControlRegionAdapter(behaviorFactory));
            }
            return regionAdapterMappings;
        }

        protected virtual IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            IRegionBehaviorFactory behaviorFactory = UnityContainerHelper.TryResolve<IRegionBehaviorFactory>(Container);
            if (behaviorFactory != null)
            {
                behaviorFactory.AddIfMissing(AutoPopulateRegionBehavior.BehaviorKey, typeof(AutoPopulateRegionBehavior));
            }
            return behaviorFactory;
        }

        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return null;
        }

        /// <summary>Creates each module of the catalog through the container and initialises it, in catalog order.</summary>
        protected virtual void InitializeModules()
        {
            IModuleCatalog catalog = UnityContainerHelper.TryResolve<IModuleCatalog>(Container);
            if (catalog == null)
            {
                throw new InvalidOperationException("The module catalog has not been set.");
            }
            foreach (ModuleInfo moduleInfo in catalog.Modules)
            {
                Type moduleType = Type.GetType(moduleInfo.ModuleType, true);
                IModule module = (IModule)Container.Resolve(moduleType);
                module.Initialize();
                LoggerFacade.Log("Module " + moduleInfo.ModuleName + " initialized", Category.Debug, Priority.Low);
            }
        }

        protected abstract DependencyObject CreateShell();

        protected void RegisterTypeIfMissing(Type fromType, Type toType)
        {
            if (!Container.IsRegistered(fromType))
            {
                Container.RegisterType(fromType, toType, new ContainerControlledLifetimeManager());
            }
        }
    }

    public static class UnityContainerHelper
    {
        public static T TryResolve<T>(this IUnityContainer container)
        {
            object result = TryResolve(container, typeof(T));
            return result != null ? (T)result : default(T);
        }

        public static object TryResolve(this IUnityContainer container, Type typeToResolve)
        {
            try
            {
                return container.Resolve(typeToResolve);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }
    }
}
