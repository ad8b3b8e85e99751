// Stands in for Prism v2's RegionManager (Microsoft.Practices.Composite.Presentation.Regions): the regions of
// an application, and the RegionName/RegionManager attached properties through which XAML declares them.
// A control named as a region becomes one once a region manager is found above it, on UpdateRegions or
// when the control loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Composite.Regions;

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        private static readonly List<DependencyObject> pendingTargets = new List<DependencyObject>();

        /// <summary>Resolves the services the regions use (set by the bootstrapper from its container).</summary>
        internal static Func<Type, object> ServiceResolver;

        private readonly RegionCollection regions;

        public RegionManager()
        {
            regions = new RegionCollection(this);
        }

        public IRegionCollection Regions
        {
            get { return regions; }
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            target.SetValue(RegionManagerProperty, value);
        }

        /// <summary>Creates the regions declared so far whose region manager can be found.</summary>
        public static void UpdateRegions()
        {
            foreach (DependencyObject target in new List<DependencyObject>(pendingTargets))
            {
                TryCreateRegion(target);
            }
        }

        private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (!pendingTargets.Contains(target))
            {
                pendingTargets.Add(target);
            }
            FrameworkElement element = target as FrameworkElement;
            if (element != null)
            {
                element.Loaded += (sender, args) => TryCreateRegion(target);
            }
        }

        private static void TryCreateRegion(DependencyObject target)
        {
            if (!pendingTargets.Contains(target) || ServiceResolver == null)
            {
                return;
            }
            IRegionManager regionManager = FindRegionManager(target);
            if (regionManager == null)
            {
                return;
            }
            pendingTargets.Remove(target);
            RegionAdapterMappings mappings = (RegionAdapterMappings)ServiceResolver(typeof(RegionAdapterMappings));
            IRegion region = mappings.GetMapping(target.GetType()).Initialize(target, GetRegionName(target));
            regionManager.Regions.Add(region);
        }

        private static IRegionManager FindRegionManager(DependencyObject target)
        {
            for (DependencyObject current = target; current != null; )
            {
                IRegionManager found = GetRegionManager(current);
                if (found != null)
                {
                    return found;
                }
                DependencyObject parent = LogicalTreeHelper.GetParent(current);
                if (parent == null && (current is Visual || current is System.Windows.Media.Media3D.Visual3D))
                {
                    parent = VisualTreeHelper.GetParent(current);
                }
                current = parent;
            }
            return null;
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly IRegionManager owner;
            private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

            public RegionCollection(IRegionManager owner)
            {
                this.owner = owner;
            }

            public IRegion this[string regionName]
            {
                get
                {
                    IRegion region;
                    if (!regions.TryGetValue(regionName, out region))
                    {
                        throw new KeyNotFoundException("The region manager does not contain the " + regionName + " region.");
                    }
                    return region;
                }
            }

            public void Add(IRegion region)
            {
                if (region.Name == null)
                {
                    throw new InvalidOperationException("A region must have a name to be added.");
                }
                if (regions.ContainsKey(region.Name))
                {
                    throw new ArgumentException("Region " + region.Name + " is already registered.");
                }
                regions.Add(region.Name, region);
                region.RegionManager = owner;
            }

            public bool ContainsRegionWithName(string regionName)
            {
                return regions.ContainsKey(regionName);
            }

            public IEnumerator<IRegion> GetEnumerator()
            {
                return regions.Values.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Regions
{
    using Microsoft.Practices.Composite.Presentation.Regions;

    public static class RegionManagerExtensions
    {
        /// <summary>
        /// Registers a view type for a region: the view is created and added when the region is created,
        /// or at once when the region already exists.
        /// </summary>
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Type viewType)
        {
            IRegionViewRegistry registry = (IRegionViewRegistry)RegionManager.ServiceResolver(typeof(IRegionViewRegistry));
            registry.RegisterViewWithRegion(regionName, viewType);
            return regionManager;
        }
    }
}
