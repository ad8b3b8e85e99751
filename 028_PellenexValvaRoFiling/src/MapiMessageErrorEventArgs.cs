/*
 * Event data for a failed message, carrying an error text; the longer constructor also records the
 * file name, source folder and destination path.
 */
namespace Pellenex.ValvaRo.Filing
{
	public class MapiMessageErrorEventArgs : MapiMessageEventArgs
	{
		public MapiMessageErrorEventArgs(string entryId, string message) 
			: base(entryId)
		{
			this.Message = message; 
		}

		public MapiMessageErrorEventArgs(string entryId, string fileName, string sourceFolderName, string destinationFolderPath, string message) 
			: base(entryId, fileName, sourceFolderName)
		{
			this.Message = message;
			this.DestinationFolderPath = destinationFolderPath;
		}

		public string Message { get; private set; }

		public string DestinationFolderPath { get; private set; }
	}
}
