// Stands in for Prism v2's region contracts (Microsoft.Practices.Composite.Regions): a named place in the
// UI holding views, the region manager that owns the regions, the registry of views waiting for a region,
// and the behaviours and adapters that tie a region to a control.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Microsoft.Practices.Composite.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        IRegionManager RegionManager { get; set; }

        IRegionManager Add(object view);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        bool ContainsRegionWithName(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    public class ViewRegisteredEventArgs : EventArgs
    {
        public ViewRegisteredEventArgs(string regionName, Func<object> getViewDelegate)
        {
            RegionName = regionName;
            GetView = getViewDelegate;
        }

        public string RegionName { get; private set; }

        public Func<object> GetView { get; private set; }
    }

    public interface IRegionViewRegistry
    {
        event EventHandler<ViewRegisteredEventArgs> ContentRegistered;

        IEnumerable<object> GetContents(string regionName);

        void RegisterViewWithRegion(string regionName, Type viewType);
    }

    public interface IRegionBehavior
    {
        IRegion Region { get; set; }

        void Attach();
    }

    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);

        IRegionBehavior CreateFromKey(string key);
    }

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }
}
