using System.Collections.Generic;
using System.Linq;

namespace Pellenex.ValvaRo.Collections.Utilities.Locations
{
	/// <summary>
	/// Removes every location whose path and type an earlier one in the list already has, keeping
	/// the first.
	/// </summary>
	public class DuplicateRemover
	{
		private readonly IList<EditableFilingLocation> items;

		public DuplicateRemover(IList<EditableFilingLocation> items)
		{
			this.items = items;
		}

		public void Start()
		{
			var comparer = new FilingLocationComparer();
			var kept = new List<EditableFilingLocation>();

			foreach (EditableFilingLocation location in this.items.ToList())
			{
				if (kept.Any(other => comparer.Equals(other, location)))
				{
					this.items.Remove(location);
				}
				else
				{
					location.IsDuplicate = false;
					kept.Add(location);
				}
			}
		}
	}
}
