// Stands in for Prism v2's Region and AllActiveRegion (Microsoft.Practices.Composite.Presentation.Regions):
// the views of one named region and which of them are active.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Practices.Composite.Regions;

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    public class ViewsCollection : ObservableCollection<object>, IViewsCollection
    {
    }

    public class Region : IRegion
    {
        private readonly ViewsCollection views = new ViewsCollection();
        private readonly ViewsCollection activeViews = new ViewsCollection();

        public string Name { get; set; }

        public IRegionManager RegionManager { get; set; }

        public IViewsCollection Views
        {
            get { return views; }
        }

        public IViewsCollection ActiveViews
        {
            get { return activeViews; }
        }

        public virtual IRegionManager Add(object view)
        {
            if (views.Contains(view))
            {
                throw new InvalidOperationException("The view is already in region " + Name + ".");
            }
            views.Add(view);
            return RegionManager;
        }

        public virtual void Remove(object view)
        {
            if (!views.Contains(view))
            {
                throw new ArgumentException("The view is not in region " + Name + ".");
            }
            activeViews.Remove(view);
            views.Remove(view);
        }

        public virtual void Activate(object view)
        {
            if (!views.Contains(view))
            {
                throw new ArgumentException("The view is not in region " + Name + ".");
            }
            if (!activeViews.Contains(view))
            {
                activeViews.Add(view);
            }
        }

        public virtual void Deactivate(object view)
        {
            activeViews.Remove(view);
        }
    }

    /// <summary>A region whose views are all active.</summary>
    public class AllActiveRegion : Region
    {
        public override IRegionManager Add(object view)
        {
            IRegionManager manager = base.Add(view);
            Activate(view);
            return manager;
        }
    }

    /// <summary>A region with at most one active view.</summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            foreach (object active in new List<object>(ActiveViews))
            {
                if (active != view)
                {
                    Deactivate(active);
                }
            }
            base.Activate(view);
        }
    }
}
