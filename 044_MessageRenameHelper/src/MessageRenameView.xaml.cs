/*
 * Code-behind for the rename window's output list. It scrolls each newly added log line into view
 * while the scroll checkbox is checked and visible. It also handles the Copy command on the list
 * by putting the selected lines on the clipboard.
 */
namespace MessageRenameHelper
{
    using System;
    using System.Collections.Specialized;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class MessageRenameView : Window
    {
        public MessageRenameView()
        {
            InitializeComponent();
            ((INotifyCollectionChanged)this.OutPutListView.Items).CollectionChanged += this.ListboxCollectionChanged;
            // Bound on the list view, so Copy is handled only when the command is routed through
            // the list.
            CommandBinding copyCommand = new CommandBinding(ApplicationCommands.Copy, this.CopyCmdExecuted, this.CopyCmdCanExecute);
            this.OutPutListView.CommandBindings.Add(copyCommand);
            ScrollToEnd.IsChecked = true;
        }

        private void CopyCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            var listView = target as ListView;
            StringBuilder sb = new StringBuilder();
            foreach (object item in listView.SelectedItems)
            {
                string s = item as string;
                if (!string.IsNullOrEmpty(s))
                {
                    // Each selected non-empty string becomes one line with a trailing newline,
                    // e.g. "a" and "b" give "a\r\nb\r\n".
                    sb.Append(s + Environment.NewLine);
                }
            }

            // Leaves the clipboard untouched when no text item was selected.
            if (sb.Length > 0)
            {
                Clipboard.SetText(sb.ToString());
            }
        }

        private void CopyCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var listItem = sender as ListBox;
            e.CanExecute = listItem.SelectedItems.Count > 0;
        }

        private void ListboxCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ScrollToEnd.IsChecked.Value && ScrollToEnd.IsVisible && e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first added item is scrolled to; the view model adds log lines one at a
                // time.
                OutPutListView.ScrollIntoView(e.NewItems[0]);
            }
        }
    }
}
