/*
 * Picks the list box item template by runtime type: model images get the image template, other
 * annotations get the annotation template, and anything else, including null, gets null.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using System.Windows;
using System.Windows.Controls;

namespace Pellenex.SnapnSend.Modules.Editor.StyleSelectors
{
    public class MarkupTextViewListBoxItemTemplateSelector : DataTemplateSelector
    {
        
        public DataTemplate AnnotationTemplate
        {
            get;
            set;
        }

        public DataTemplate ImageTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate templateToApply = null;
            // Image is tested first, so an image that is also an Annotation still gets the image
            // template.
            if (item is Pellenex.SnapnSend.Infrastructure.Models.Image)
            {
                templateToApply = ImageTemplate;
            }
            else if (item is Annotation)
            {
                templateToApply = AnnotationTemplate;
            }
            return templateToApply;
        }
    }
}
