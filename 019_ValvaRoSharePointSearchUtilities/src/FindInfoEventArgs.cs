using ValvaRo.Search;

namespace ValvaRo.SharePoint.SearchUtilities
{
	/// <summary>
	/// Represents <see cref="FindInfo"/> items event arguments.
	/// </summary>
	public class FindInfoEventArgs : ItemEventArgs<FindInfo>
	{
		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="found">Search item.</param>
		public FindInfoEventArgs(FindInfo found)
			: base(found)
		{
		}
	}
}
