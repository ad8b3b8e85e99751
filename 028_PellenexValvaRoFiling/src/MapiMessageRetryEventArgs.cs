/*
 * Event data for a retried message; the attempt number is stored in this class's own RetryCount.
 */
namespace Pellenex.ValvaRo.Filing
{
	public class MapiMessageRetryEventArgs : MapiMessageEventArgs
	{
		public MapiMessageRetryEventArgs(string entryId, string fileName, string sourceFolderName, int retryCount) 
			: base(entryId, fileName, sourceFolderName, retryCount)
		{
			this.RetryCount = retryCount; 
		}

		public int RetryCount { get; private set; }
	}
}
