/*
 * Event data for a redirected location: the base class holds the new Location, and OldItem keeps
 * the location it replaced.
 */
using ValvaRo.Search;
namespace Cyredor.Search
{
	public sealed class LocationRedirectedEventArgs : LocationEventArgs
	{
		private Location m_oldItem;
		#region CONSTRUCTORS
		public LocationRedirectedEventArgs(Location oldLocation, Location newLocation) : base(newLocation)
		{
			m_oldItem = oldLocation;
		}
		#endregion
		#region PROPERTIES
		public Location OldItem
		{
			get { return m_oldItem; }
		}
		#endregion
	}
}
