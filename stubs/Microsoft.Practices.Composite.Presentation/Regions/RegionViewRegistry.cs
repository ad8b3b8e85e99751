// Stands in for Prism v2's RegionViewRegistry, RegionBehaviorFactory and AutoPopulateRegionBehavior
// (Microsoft.Practices.Composite.Presentation.Regions): the views registered for each region name, and the
// behaviour that puts them into a region when it is created and whenever one is registered later.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Regions;

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    public class RegionViewRegistry : IRegionViewRegistry
    {
        private readonly Func<Type, object> createView;
        private readonly List<KeyValuePair<string, Func<object>>> registrations = new List<KeyValuePair<string, Func<object>>>();

        public RegionViewRegistry(Func<Type, object> createView)
        {
            this.createView = createView;
        }

        public event EventHandler<ViewRegisteredEventArgs> ContentRegistered;

        public IEnumerable<object> GetContents(string regionName)
        {
            List<object> views = new List<object>();
            foreach (KeyValuePair<string, Func<object>> registration in registrations)
            {
                if (registration.Key == regionName)
                {
                    views.Add(registration.Value());
                }
            }
            return views;
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            Func<object> getView = () => createView(viewType);
            registrations.Add(new KeyValuePair<string, Func<object>>(regionName, getView));
            EventHandler<ViewRegisteredEventArgs> handler = ContentRegistered;
            if (handler != null)
            {
                handler(this, new ViewRegisteredEventArgs(regionName, getView));
            }
        }
    }

    public class AutoPopulateRegionBehavior : IRegionBehavior
    {
        public const string BehaviorKey = "AutoPopulate";

        private readonly IRegionViewRegistry regionViewRegistry;

        public AutoPopulateRegionBehavior(IRegionViewRegistry regionViewRegistry)
        {
            this.regionViewRegistry = regionViewRegistry;
        }

        public IRegion Region { get; set; }

        public void Attach()
        {
            foreach (object view in regionViewRegistry.GetContents(Region.Name))
            {
                Region.Add(view);
            }
            regionViewRegistry.ContentRegistered += OnViewRegistered;
        }

        private void OnViewRegistered(object sender, ViewRegisteredEventArgs e)
        {
            if (e.RegionName == Region.Name)
            {
                Region.Add(e.GetView());
            }
        }
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly Func<Type, object> createBehavior;
        private readonly Dictionary<string, Type> behaviors = new Dictionary<string, Type>();
        private readonly List<string> keys = new List<string>();

        public RegionBehaviorFactory(Func<Type, object> createBehavior)
        {
            this.createBehavior = createBehavior;
        }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!behaviors.ContainsKey(behaviorKey))
            {
                behaviors.Add(behaviorKey, behaviorType);
                keys.Add(behaviorKey);
            }
        }

        public IRegionBehavior CreateFromKey(string key)
        {
            return (IRegionBehavior)createBehavior(behaviors[key]);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
