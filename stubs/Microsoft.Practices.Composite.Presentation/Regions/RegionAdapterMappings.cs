// Stands in for Prism v2's RegionAdapterMappings, RegionAdapterBase<T> and the ContentControl and ItemsControl
// adapters (Microsoft.Practices.Composite.Presentation.Regions): which adapter turns a control into a region,
// and how the region's active views are shown in it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Regions;

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (mappings.ContainsKey(controlType))
            {
                throw new InvalidOperationException("A region adapter is already registered for " + controlType + ".");
            }
            mappings.Add(controlType, adapter);
        }

        /// <summary>The adapter of the control's type or of its nearest base type that has one.</summary>
        public IRegionAdapter GetMapping(Type controlType)
        {
            for (Type current = controlType; current != null; current = current.BaseType)
            {
                IRegionAdapter adapter;
                if (mappings.TryGetValue(current, out adapter))
                {
                    return adapter;
                }
            }
            throw new KeyNotFoundException("No region adapter is registered for " + controlType + ".");
        }
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            RegionBehaviorFactory = regionBehaviorFactory;
        }

        public IRegionBehaviorFactory RegionBehaviorFactory { get; set; }

        public IRegion Initialize(T regionTarget, string regionName)
        {
            IRegion region = CreateRegion();
            region.Name = regionName;
            Adapt(region, regionTarget);
            AttachBehaviors(region, regionTarget);
            AttachDefaultBehaviors(region, regionTarget);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName)
        {
            T target = regionTarget as T;
            if (target == null)
            {
                throw new InvalidOperationException("The adapter for " + typeof(T) + " cannot adapt " + regionTarget + ".");
            }
            return Initialize(target, regionName);
        }

        protected virtual void AttachDefaultBehaviors(IRegion region, T regionTarget)
        {
            if (RegionBehaviorFactory == null)
            {
                return;
            }
            foreach (string key in RegionBehaviorFactory)
            {
                IRegionBehavior behavior = RegionBehaviorFactory.CreateFromKey(key);
                behavior.Region = region;
                behavior.Attach();
            }
        }

        protected virtual void AttachBehaviors(IRegion region, T regionTarget)
        {
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    /// <summary>Shows the region's one active view as the control's content.</summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            region.ActiveViews.CollectionChanged += (sender, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                {
                    region.Activate(e.NewItems[0]);
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }

    /// <summary>Shows all the region's views as the control's items.</summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            regionTarget.ItemsSource = region.Views;
        }

        protected override IRegion CreateRegion()
        {
            return new AllActiveRegion();
        }
    }
}
