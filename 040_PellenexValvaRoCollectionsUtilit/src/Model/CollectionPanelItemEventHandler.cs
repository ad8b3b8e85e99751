/*
 * Event data and delegate for events about one collection panel item, which the arguments hold
 * read-only.
 */
using System;

namespace Pellenex.ValvaRo.Collections.Utilities.Model
{
    public class CollectionEventArgs : EventArgs
    {
        public CollectionEventArgs(CollectionPanelItem item)
        {
            this.Item = item;
        }

        public CollectionPanelItem Item { get; private set; }
    }

    public delegate void CollectionEventHandler(
        object sender,
        CollectionEventArgs eve
    );
}
