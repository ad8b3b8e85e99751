/*
 * Chooses the ComboBox item template: content inside a dropdown ComboBoxItem gets no template from
 * this selector, while the closed box's selected-item display gets SelectedTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Pellenex.ValvaRo.FilingUI.Behaviours;

namespace Pellenex.ValvaRo.FilingUI.AttachedProperties
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets and sets the selected data template
        /// </summary>
        public DataTemplate SelectedTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var parent = VisualTreeFinder.FindParentControl<ComboBoxItem>(container);

            // Returning null hands the dropdown items back to WPF's default template lookup.
            if (parent is not null)
            {
                return null;
            }

            return SelectedTemplate;
        }
    }
}
