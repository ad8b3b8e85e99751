/*
 * Static helpers that search the WPF visual tree with VisualTreeHelper, either upward for the
 * nearest ancestor of a type, or downward for the first match or for all matches.
 * FindParentControl serves both the ComboBox template selector and the DataGrid rollback check.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Pellenex.ValvaRo.FilingUI.Behaviours
{
    public static class VisualTreeFinder
    {
        /// <summary>
        /// Find Parent for a control with the passed type
        /// </summary>
        public static T FindParentControl<T>(DependencyObject dependencyObject)
            where T : DependencyObject
        {
            // The start object is never tested itself; the search begins at its parent, so a root
            // or detached element yields null.
            var parent = VisualTreeHelper.GetParent(dependencyObject);

            if (parent is null)
            {
                return null;
            }

            do
            {
                if (parent is T expectedControl)
                {
                    return expectedControl;
                }

                var nextParent = VisualTreeHelper.GetParent(parent);
                parent = nextParent;
            }
            while (parent is not null);

            return null;
        }

        /// <summary>
        /// Find child controls for a control with the passed type
        /// </summary>
        public static ReadOnlyCollection<T> FindChildControl<T>(DependencyObject obj)
            where T : DependencyObject
        {
            var childControls = new List<T>();

            var childAmount = VisualTreeHelper.GetChildrenCount(obj);

            // Searches depth-first; a direct child of type T ends the search at this level and
            // returns only that child, so matches already gathered from earlier siblings' subtrees
            // are not included. Example: if child A's subtree holds a T and the next child B is
            // itself a T, the result is just B.
            for (var i = 0; i < childAmount; i++)
            {
                var currentChildDependencyObject = VisualTreeHelper.GetChild(obj, i);

                if (currentChildDependencyObject is null)
                {
                    return null;
                }

                if (currentChildDependencyObject is T expectedControl)
                {
                    var expectedControls = new List<T>();
                    expectedControls.Add(expectedControl);
                    return expectedControls.AsReadOnly();
                }

                childControls.AddRange(FindChildControl<T>(currentChildDependencyObject));
            }

            return childControls.AsReadOnly();
        }

        /// <summary>
        /// Find child for a control with the passed type
        /// </summary>
        public static T GetVisualChild<T>(DependencyObject parent)
            where T : DependencyObject
        {
            var child = default(T);

            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            // Searches in pre-order, depth-first: each child is tested before its subtree, and the
            // first hit ends the search. When nothing matches, default(T), which is null, is
            // returned.
            for (var i = 0; i < numVisuals; i++)
            {
                var v = VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child is null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child is not null)
                {
                    break;
                }
            }

            return child;
        }

        /// <summary>
        /// Get all the children of a control with a passed type
        /// </summary>
        public static List<T> GetDescendants<T>(this DependencyObject parent)
            where T : UIElement
        {
            var result = new List<T>();

            // Collects every match at any depth, in pre-order, including matches nested inside
            // other matches; an element with no children returns an empty list. Each child is cast
            // to UIElement, so a child that is not a UIElement throws InvalidCastException.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = (UIElement)VisualTreeHelper.GetChild(parent, i);

                    if (child is T)
                    {
                        result.Add((T)child);
                    }
                    result.AddRange(GetDescendants<T>(child));
                }
                return result;
            }
            return new List<T>();
        }
    }
}
