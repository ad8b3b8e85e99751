using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Pellenex.SnapnSendLib
{
    /// <summary>
    /// Point geometry and visual tree walks the custom controls use.
    /// </summary>
    public static class Extensions
    {
        /// <summary>True when the move from the start point to the point is far enough to start a drag.</summary>
        public static bool IsDragGesture(this Point start, Point point)
        {
            return Math.Abs(point.X - start.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                   Math.Abs(point.Y - start.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }

        public static Point GetMidPoint(this Point first, Point second)
        {
            return new Point((first.X + second.X) / 2, (first.Y + second.Y) / 2);
        }

        /// <summary>The UI elements below the element in the visual tree, nearest first.</summary>
        public static IEnumerable<UIElement> GetDescendantUIElements(this DependencyObject element)
        {
            Queue<DependencyObject> pending = new Queue<DependencyObject>();
            pending.Enqueue(element);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    UIElement uiElement = child as UIElement;
                    if (uiElement != null)
                    {
                        yield return uiElement;
                    }
                    pending.Enqueue(child);
                }
            }
        }

        /// <summary>The nearest element of type T above the element in the visual tree, or null.</summary>
        public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            for (DependencyObject parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                T found = parent as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
