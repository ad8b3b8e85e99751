namespace ValvaRo.Search
{
	/// <summary>Event data carrying one location</summary>
	public class LocationEventArgs : ItemEventArgs<Location>
	{
		public LocationEventArgs(Location location)
			: base(location)
		{
		}
	}
}
