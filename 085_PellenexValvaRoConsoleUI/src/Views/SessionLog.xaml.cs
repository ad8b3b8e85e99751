using System.Collections.Specialized;
using System.Windows.Controls;

namespace Pellenex.ValvaRo.ConsoleUI.Views
{
    /// <summary>
    /// Page containing log listbox.
    /// </summary>
    public sealed partial class SessionLog : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SessionLog()
        {
            // The handler can only be attached after InitializeComponent has created loglist.
            InitializeComponent();
            ((INotifyCollectionChanged)loglist.Items).CollectionChanged += Loglist_CollectionChanged;
        }

        /// <summary>
        /// This will automatically scroll to Last entry in session that has been added to this 
        /// Collection, only if Action is add
        /// </summary>
        private void Loglist_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions scroll. Removals, moves and resets leave the view where it is.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Scrolls to the first added item, so a batch of several may not end on the last.
                loglist.ScrollIntoView(e.NewItems[0]);
            }
        }
    }
}
