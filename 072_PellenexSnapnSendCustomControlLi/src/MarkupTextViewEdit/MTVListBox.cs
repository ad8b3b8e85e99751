/*
 * A ListBox that wraps each item not already an MTVListBoxItem in a new one, which carries its own
 * click selection logic, and clears the selection on a left click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pellenex.SnapnSendCustomControlLib.MarkupTextViewEdit
{
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(MTVListBoxItem))]
    public class MTVListBox : ListBox
    {
        //Methods
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MTVListBoxItem();
        }
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MTVListBoxItem;
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The selection is cleared and focus is taken before base handling runs.
            this.UnselectAll();
            this.Focus();
            base.OnMouseLeftButtonDown(e);
        }
    }
}
