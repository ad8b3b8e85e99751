/*
 * Gives each annotation model item in a list box its container style by testing the item's runtime
 * type in a fixed order. The first matching branch wins, so where an item also counts as a type
 * tested later, the earlier branch decides. Images get the cropable rectangular style, irregular
 * shapes get their own style, and any type not listed raises NotSupportedException.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Pellenex.SnapnSend.Modules.Editor.StyleSelectors
{
    public class MGVListBoxItemContainerStyleSelector : StyleSelector
    {
        public Style IrregularAnnotationStyle
        {
            get;
            set;
        }
        public Style RectangularAnchoredAnnotationStyle
        {
            get;
            set;
        }
        public Style RectangularAnchoredCalloutAnnotationStyle
        {
            get;
            set;
        }
        public Style RectangularAnnotationStyle
        {
            get;
            set;
        }
        public Style RectangularCropableAnnotationStyle
        {
            get;
            set;
        }
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style styleToApply;
            if (item is IrregularShapeAnnotation)
            {
                styleToApply = IrregularAnnotationStyle;
            }
            else if (item is CalloutTextAnnotation)
            {
                styleToApply = RectangularAnchoredCalloutAnnotationStyle;
            }
            else if (item is AnchoredAnnotation)
            {
                styleToApply = RectangularAnchoredAnnotationStyle;
            }
            else if (item is Pellenex.SnapnSend.Infrastructure.Models.Image)
            {
                styleToApply = RectangularCropableAnnotationStyle;
            }
            else if (item is HighlightAnnotation || item is BoundedShapeAnnotation)
            {
                styleToApply = RectangularAnnotationStyle;
            }
            else
            {
                // Any item not matched above, including null, throws instead of falling back to a
                // default style.
                throw new NotSupportedException();
            }
            return styleToApply;
        }
    }
}
