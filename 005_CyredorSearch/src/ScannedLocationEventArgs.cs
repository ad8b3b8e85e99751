/*
 * Event data carrying one ScannedLocation, passed unchanged to the ItemEventArgs base.
 */
using ValvaRo.Search;
namespace Cyredor.Search
{
	public class ScannedLocationEventArgs : ItemEventArgs<ScannedLocation>
	{
		#region CONSTRUCTORS
		public ScannedLocationEventArgs(ScannedLocation location) : base(location)
		{
		}
		#endregion
	}
}
