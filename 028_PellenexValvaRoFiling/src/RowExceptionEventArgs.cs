/*
 * Event data for a table row whose processing threw, carrying the exception it raised.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Filing
{
	public class RowExceptionEventArgs : RowEventArgs
	{
		public RowExceptionEventArgs(string storeId, Row row, System.Exception rowError) 
			: base(storeId, row)
		{
			this.Error = rowError;
		}

		public System.Exception Error { get; private set; }
	}
}
