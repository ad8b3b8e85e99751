/*
 * Scans rather than files, using the same FolderProcessor walk. Each row becomes a RowScanner and
 * each message a MapiMessageScanner, which receive no filing settings or category flag; of the
 * request only the input descent type is used.
 */
using System.Windows.Threading;

using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Filing
{
	public class FolderScanner : FolderProcessor
	{
		public FolderScanner(Dispatcher outlookThread, Folder folder, FolderFilingRequest filingRequest)
			: base(outlookThread, folder, filingRequest.InputDescentType)
		{ }

		protected override RowProcessor CreateProcessor(string storeId, Row row)
		{
			return new RowScanner(this.OutlookThread, storeId, row);
		}

		protected override MapiMessageProcessor CreateProcessor(string storeId, string folderId, string sourceFolderName, string entryId, int retryCount, string protocol, bool cacheFolder, bool isSelectedFilingCategory)
		{
			return new MapiMessageScanner(this.OutlookThread, storeId, folderId, sourceFolderName, entryId, retryCount, protocol, cacheFolder);
		}
	}
}
