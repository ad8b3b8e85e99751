/*
 * Exception event data that also carries the item the exception concerns.
 * LocationExceptionEventArgs fixes the item type to a Location and forwards both values unchanged
 * to the generic base.
 */
using System;

namespace Cyredor.Search
{
	public class ItemExceptionEventArgs<T> : ExceptionEventArgs
	{
		private T m_item;
		
		#region PROPERTIES

		public T Item
		{
			get { return m_item; }
		}
		#endregion
		#region CONSTRUCTORS
		public ItemExceptionEventArgs(Exception exception, T item) : base(exception)
		{
			m_item = item;
		}
		#endregion
	}
	
	public sealed class LocationExceptionEventArgs : ItemExceptionEventArgs<ValvaRo.Search.Location>
	{
		#region CONSTRUCTORS
		public LocationExceptionEventArgs(Exception exception, ValvaRo.Search.Location path) : base(exception, path)
		{
		}
		#endregion
	}
}
