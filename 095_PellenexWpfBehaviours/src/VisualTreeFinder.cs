using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Pellenex.Wpf.Behaviours
{
    /// <summary>
    /// Searches over the WPF visual tree.
    /// </summary>
    public static class VisualTreeFinder
    {
        /// <summary>
        /// Returns the nearest ancestor of type T, starting at the parent (never the element itself),
        /// or null when no ancestor matches.
        /// </summary>
        public static T FindParentControl<T>(DependencyObject dependencyObject)
            where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(dependencyObject);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }

        /// <summary>
        /// Collects the children of type T below the element. A direct child that matches is
        /// returned alone, and everything collected so far is dropped.
        /// </summary>
        public static ReadOnlyCollection<T> FindChildControl<T>(DependencyObject obj)
            where T : DependencyObject
        {
            var childControls = new List<T>();

            var childAmount = VisualTreeHelper.GetChildrenCount(obj);
            for (var i = 0; i < childAmount; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T expectedControl)
                {
                    return new List<T> { expectedControl }.AsReadOnly();
                }

                childControls.AddRange(FindChildControl<T>(child));
            }

            return childControls.AsReadOnly();
        }

        /// <summary>
        /// All elements of type T below the parent, depth first.
        /// </summary>
        public static List<T> GetDescendants<T>(this DependencyObject parent)
            where T : UIElement
        {
            var result = new List<T>();

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T element)
                {
                    result.Add(element);
                }

                result.AddRange(GetDescendants<T>(child));
            }

            return result;
        }

        /// <summary>
        /// Depth-first search that returns the first child of type T below the parent, excluding
        /// the parent itself, or null when there is none.
        /// </summary>
        public static T GetVisualChild<T>(DependencyObject parent)
            where T : DependencyObject
        {
            var child = default(T);

            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < numVisuals; i++)
            {
                var v = VisualTreeHelper.GetChild(parent, i);
                child = v as T ?? GetVisualChild<T>(v);
                if (child != null)
                {
                    break;
                }
            }

            return child;
        }
    }
}
