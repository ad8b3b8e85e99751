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
