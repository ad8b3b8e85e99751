/*
 * A list item that applies selection itself on a mouse press inside a ListBox in Extended mode.
 * Ctrl toggles the item, Shift selects a range of generated containers, and a plain click selects
 * only this item. In other modes it passes the event to the base left-button preview handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Pellenex.SnapnSendCustomControlLib.MarkupTextViewEdit
{
    public class MTVListBoxItem : ListBoxItem
    {
        /// <summary>
        /// Null when the item is not a container generated by a ListBox, in which case the mouse
        /// press is ignored.
        /// </summary>
        protected ListBox ParentListBox
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as ListBox; }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (ParentListBox != null)
            {
                if (ParentListBox.SelectionMode != SelectionMode.Extended)
                {
                    base.OnPreviewMouseLeftButtonDown(e);
                }
                else
                {
                    // Marking the event handled keeps later handlers from processing this press.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        Selector.SetIsSelected(this, !Selector.GetIsSelected(this));
                        e.Handled = true;
                    }
                    else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // The anchor is SelectedIndex, or this item if nothing is selected;
                        // afterwards max holds the lower index and min the upper. With
                        // SelectedIndex 4 and a click on item 1, max is 1 and min is 4, so items 1
                        // to 4 become selected.
                        int itemIndex = ParentListBox.ItemContainerGenerator.IndexFromContainer(this);

                        int min = ParentListBox.SelectedIndex == -1 ? itemIndex : ParentListBox.SelectedIndex;
                        int max = itemIndex <= min ? itemIndex : min;
                        min = itemIndex <= min ? min : itemIndex;

                        for (int i = 0; i < ParentListBox.Items.Count; i++)
                        {
                            // Items with no generated container are skipped and keep their
                            // selection state.
                            if (ParentListBox.ItemContainerGenerator.ContainerFromIndex(i) == null) continue;
                            if (i < max) Selector.SetIsSelected(ParentListBox.ItemContainerGenerator.ContainerFromIndex(i), false);
                            else if (i <= min) Selector.SetIsSelected(ParentListBox.ItemContainerGenerator.ContainerFromIndex(i), true);
                            else Selector.SetIsSelected(ParentListBox.ItemContainerGenerator.ContainerFromIndex(i), false);
                        }
                    }
                    else
                    {
                        // Deselects every other generated container, then selects this one; the
                        // event is left unhandled.
                        int itemIndex = ParentListBox.ItemContainerGenerator.IndexFromContainer(this);
                        for (int i = 0; i < ParentListBox.Items.Count; i++)
                        {
                            if (ParentListBox.ItemContainerGenerator.ContainerFromIndex(i) == null) continue;
                            if (i != itemIndex) Selector.SetIsSelected(ParentListBox.ItemContainerGenerator.ContainerFromIndex(i), false);
                        }
                        Selector.SetIsSelected(this, true);
                    }
                }
            }
        }
    }
}
