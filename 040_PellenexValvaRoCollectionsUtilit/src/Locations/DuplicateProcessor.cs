using System.Collections.Generic;
using System.Linq;

namespace Pellenex.ValvaRo.Collections.Utilities.Locations
{
	/// <summary>
	/// Marks every location that has the same path and type as another one in the list.
	/// </summary>
	public class DuplicateProcessor
	{
		private readonly IList<EditableFilingLocation> items;

		public DuplicateProcessor(IList<EditableFilingLocation> items)
		{
			this.items = items;
		}

		public void Start()
		{
			var comparer = new FilingLocationComparer();
			List<EditableFilingLocation> locations = this.items.ToList();

			foreach (EditableFilingLocation location in locations)
			{
				location.IsDuplicate = locations.Any(other => !ReferenceEquals(other, location) && comparer.Equals(other, location));
			}
		}
	}
}
