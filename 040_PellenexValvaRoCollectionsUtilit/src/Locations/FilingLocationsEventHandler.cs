using Pellenex.ValvaRo.Collections.Utilities.Locations;
using System;

namespace Pellenex.ValvaRo.Collections.Utilities.Locations
{
	/// <summary>
	/// Event data naming the editable filing location the event concerns.
	/// </summary>
	public class EditableLocationEventArgs : EventArgs
	{
		public EditableFilingLocation FilingLocation { get; set; }
	}

	public delegate void FilingLocationsEventHandler(
		object sender,
		EditableLocationEventArgs eve
    );
}
