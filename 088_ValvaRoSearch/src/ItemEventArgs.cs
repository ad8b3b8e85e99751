using System;

namespace ValvaRo.Search
{
	/// <summary>Event data carrying one item</summary>
	/// <typeparam name="T">Item type</typeparam>
	public class ItemEventArgs<T> : EventArgs
	{
		private readonly T item;

		public ItemEventArgs(T item)
		{
			this.item = item;
		}

		/// <summary>Gets the item the event refers to</summary>
		public T Item
		{
			get { return this.item; }
		}
	}
}
