/*
 * Event data for a message whose filing threw, carrying the exception and destination path beside
 * the base message details.
 */
using System;

namespace Pellenex.ValvaRo.Filing
{
	public class MapiMessageExceptionEventArgs : MapiMessageEventArgs
	{
		public MapiMessageExceptionEventArgs(string entryId, string fileName, string sourceFolderName, string destinationFolderPath, Exception messageError)
			: base(entryId, fileName, sourceFolderName)
		{
			this.Error = messageError;
			this.DestinationFolderPath = destinationFolderPath;
		}

		public Exception Error { get; private set; }

		public string DestinationFolderPath { get; private set; }
	}
}
