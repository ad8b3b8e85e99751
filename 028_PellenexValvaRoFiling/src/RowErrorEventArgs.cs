/*
 * Event data for a table row that failed, adding an error text to the row details.
 */
using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Filing
{
	public class RowErrorEventArgs : RowEventArgs
	{
		public RowErrorEventArgs(string storeId, Row row, string message) 
			: base(storeId, row)
		{
			this.Message = message;
		}

		public string Message { get; private set; }
	}
}
