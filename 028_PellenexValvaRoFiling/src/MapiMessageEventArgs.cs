/*
 * Event data identifying a message by entry id, optionally with its file name, source folder and
 * retry count. Properties that a constructor does not take stay null or zero.
 */
using System;

namespace Pellenex.ValvaRo.Filing
{
	public class MapiMessageEventArgs : EventArgs
	{
		public MapiMessageEventArgs(string entryId)
		{
			this.EntryId = entryId;
		}

		public MapiMessageEventArgs(string entryId, string fileName, string sourceFolderName)
		{
			this.EntryId = entryId;
			this.FileName = fileName;
			this.SourceFolderName = sourceFolderName;
		}

		public MapiMessageEventArgs(string entryId, string fileName, string sourceFolderName, int retryCount)
		{
			this.EntryId = entryId;
			this.FileName = fileName;
			this.RetryCount = retryCount;
			this.SourceFolderName = sourceFolderName;
		}

		public string EntryId { get; private set; }

		public string FileName { get; private set; }

		public string SourceFolderName { get; private set; }

		public int RetryCount { get; private set; }
	}
}
