using Pellenex.ValvaRo.Collections.Utilities.Locations;
using System;
using System.Collections.Generic;

namespace Pellenex.ValvaRo.Collections.Utilities.Locations
{
	/// <summary>
	/// Event data naming the editable filing locations the event concerns, the collection they
	/// belong to and its type. Handlers answer through Handled and ApplytoAll.
	/// </summary>
	public class EditableLocationEventArgs : EventArgs
	{
		public EditableLocationEventArgs(IEnumerable<EditableFilingLocation> item, string collection, CollectionType collectionType)
		{
			this.Item = item;
			this.Collection = collection;
			this.CollectionType = collectionType;
		}

		public IEnumerable<EditableFilingLocation> Item { get; private set; }

		public string Collection { get; private set; }

		public CollectionType CollectionType { get; private set; }

		public bool Handled { get; set; }

		public bool ApplytoAll { get; set; }
	}

	public delegate void FilingLocationsEventHandler(
		object sender,
		EditableLocationEventArgs eve
    );
}
