/*
 * Event data naming one Outlook table row and the store it came from.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Filing
{
	public class RowEventArgs : EventArgs
	{
		public RowEventArgs(string storeId, Row row)
		{
			this.StoreId = storeId;
			this.Row = row;
		}

		public string StoreId { get; private set; }

		public Row Row { get; private set; }
	}
}
