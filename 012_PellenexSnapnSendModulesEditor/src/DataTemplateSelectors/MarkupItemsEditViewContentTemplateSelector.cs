/*
 * Chooses a content template for each item: the new-item placeholder that a WPF collection view
 * inserts gets the custom button template, and every other item gets the markup edit item
 * template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pellenex.SnapnSend.Modules.Editor.DataTemplateSelectors
{
    public class MarkupItemsEditViewContentTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CustomButtonContentTemplate
        {
            get;
            set;
        }
        public DataTemplate MarkupEditItemContentTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // This compares by reference against the single static placeholder object, so a null
            // item falls to the else branch.
            if (item == System.Windows.Data.CollectionView.NewItemPlaceholder)
            {
                return CustomButtonContentTemplate;
            }
            else
            {
                return MarkupEditItemContentTemplate;
            }
        }
    }
}
