using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;

namespace Pellenex.SnapnSendLib
{
    /// <summary>
    /// Makes a window a region whose views each show in a window of their own, owned by it: a view that is a
    /// window shows as itself, any other view in a new window with the given style. Closing such a window
    /// takes its view out of the region, and taking the view out closes its window.
    /// </summary>
    public class WindowRegionAdapter : RegionAdapterBase<Window>
    {
        private readonly Style _windowStyle;
        private readonly bool _forceSoftwareRendering;

        public WindowRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory, Style windowStyle, bool forceSoftwareRendering)
            : base(regionBehaviorFactory)
        {
            _windowStyle = windowStyle;
            _forceSoftwareRendering = forceSoftwareRendering;
        }

        protected override void Adapt(IRegion region, Window regionTarget)
        {
        }

        protected override void AttachBehaviors(IRegion region, Window regionTarget)
        {
            base.AttachBehaviors(region, regionTarget);
            Dictionary<object, Window> windows = new Dictionary<object, Window>();
            region.ActiveViews.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (object view in e.NewItems)
                    {
                        Window window = view as Window ?? new Window { Content = view, Style = _windowStyle };
                        if (window != regionTarget)
                        {
                            window.Owner = regionTarget;
                        }
                        if (_forceSoftwareRendering)
                        {
                            window.SourceInitialized += (s, a) => ((HwndSource)PresentationSource.FromVisual(window)).CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                        }
                        window.Closed += (s, a) =>
                        {
                            windows.Remove(view);
                            if (region.Views.Contains(view))
                            {
                                region.Remove(view);
                            }
                        };
                        windows[view] = window;
                        window.Show();
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (object view in e.OldItems)
                    {
                        Window window;
                        if (windows.TryGetValue(view, out window))
                        {
                            windows.Remove(view);
                            window.Close();
                        }
                    }
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            return new AllActiveRegion();
        }
    }
}
