/*
 * Chooses a header template for each item: the new-item placeholder from a WPF collection view
 * gets the custom button header, and every other item gets the markup edit item header.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pellenex.SnapnSend.Modules.Editor.DataTemplateSelectors
{
    public class MarkupItemsEditViewHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CustomButtonHeaderTemplate
        {
            get;
            set;
        }
        public DataTemplate MarkupEditItemHeaderTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // If the matching property was never set, null is returned for that item.
            if (item == System.Windows.Data.CollectionView.NewItemPlaceholder)
            {
                return CustomButtonHeaderTemplate;
            }
            else
            {
                return MarkupEditItemHeaderTemplate;
            }
        }
    }
}
