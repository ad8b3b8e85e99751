using System;

namespace Pellenex.ValvaRo.Collections.Utilities.Model
{
	/// <summary>
	/// Event data carrying one item, and the status it changed to when a watcher raises it.
	/// Handlers answer through Handled.
	/// </summary>
	public class ItemEventArgs<T> : EventArgs
	{
		public ItemEventArgs(T item)
		{
			this.Item = item;
		}

		public ItemEventArgs(T item, object status)
			: this(item)
		{
			this.Status = status;
		}

		public T Item { get; private set; }

		public object Status { get; private set; }

		public bool Handled { get; set; }
	}
}
