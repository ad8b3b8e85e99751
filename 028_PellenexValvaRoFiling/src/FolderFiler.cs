/*
 * Files a folder tree by plugging filer processors into FolderProcessor's walk. Each row becomes a
 * RowFiler and each message a MapiMessageFiler, both built from the filing request and the current
 * relative subfolder. BeginProcessing prepares the deleted items folder and vault settings for the
 * row filers before any folder is visited, and EndProcessing releases that folder. When both
 * descent types are Deep, the names of the folders on the current path are kept so the output
 * mirrors the source tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Threading;

using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Filing
{
	public class FolderFiler : FolderProcessor
	{
		private FolderFilingRequest filingRequest;
		/// <summary>
		/// Names from the starting folder down to the current one, kept only when input and output
		/// descent are both Deep.
		/// </summary>
		private LinkedList<string> folderJourney;
		/// <summary>
		/// Stays empty unless both descent types are Deep, so the output is then flat under the
		/// root.
		/// </summary>
		private string currentSubfolder;
		private EnterpriseVault.ISettings enterpriseVaultSettings;
		private Folder deletedItemsFolder;

		public FolderFiler(Dispatcher outlookThread, Folder folder, FolderFilingRequest filingRequest)
			: base(outlookThread, folder, filingRequest.InputDescentType)
		{
			if (filingRequest == null)
			{
				throw new ArgumentNullException("filingRequest");
			}
			this.filingRequest = filingRequest;

			this.folderJourney = new LinkedList<string>();
			this.currentSubfolder = string.Empty;
		}

		protected override void BeginProcessing()
		{
			base.BeginProcessing();
			NameSpace session = this.StartingFolder.Session;
			try
			{
				this.deletedItemsFolder = Settings.BuildDeletedItemsFolder(session);
				// The vault settings are built on the Outlook dispatcher thread, and InvokeOutlook blocks
				// until that work finishes.
				InvokeOutlook(this.OutlookThread, new ThreadStart(delegate
					{
						this.enterpriseVaultSettings = Settings.BuildEnterpriseVaultSettings(this.StartingFolder);
					}));
			}
			finally
			{
				// The session is released whether or not building the settings succeeds.
				if (Marshal.IsComObject(session)) Marshal.ReleaseComObject(session);
			}
		}

		protected override void EndProcessing()
		{
			try
			{
				if (Marshal.IsComObject(this.deletedItemsFolder)) Marshal.ReleaseComObject(this.deletedItemsFolder);
			}
			finally
			{
				// Runs in finally so OnEndProcessing is raised even if the release throws.
				base.EndProcessing();
			}
		}

		protected override RowProcessor CreateProcessor(string storeId, Row row)
		{
			return new RowFiler(this.OutlookThread, storeId, row, this.filingRequest, this.currentSubfolder, this.deletedItemsFolder, this.enterpriseVaultSettings);
		}

		protected override MapiMessageProcessor CreateProcessor(string storeId, string folderId, string sourceFolderName, string entryId, int retryCount, string protocol, bool cachedCurrentFolder, bool isSelectedFilingCategory)
		{
			return new MapiMessageFiler(this.OutlookThread, storeId, folderId, sourceFolderName, entryId, retryCount, protocol, this.filingRequest, this.currentSubfolder, cachedCurrentFolder, isSelectedFilingCategory);
		}

		protected override void BeginProcessingFolder(Folder folder)
		{
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}

			base.BeginProcessingFolder(folder);

			if (this.filingRequest.InputDescentType == FolderDescentType.Deep && this.filingRequest.OutputDescentType == FolderDescentType.Deep)
			{
				this.folderJourney.AddLast(folder.Name);
				// Rebuilt from the whole path: visiting Inbox and then Clients gives
				// "Inbox\Clients\" on Windows.
				this.currentSubfolder = this.BuildSubfolder();
			}
		}

		protected override void EndProcessingFolder(Folder folder)
		{
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}

			if (this.filingRequest.InputDescentType == FolderDescentType.Deep && this.filingRequest.OutputDescentType == FolderDescentType.Deep)
			{
				// Pops the name pushed in BeginProcessingFolder, so the list follows the recursion
				// depth.
				this.folderJourney.RemoveLast();
			}

			base.EndProcessingFolder(folder);
		}

		private static string ReplaceInvalidFilenameCharacters(string input)
		{
			// A null or blank folder name throws here, and so does the BeginProcessingFolder call
			// that reached it.
			if (string.IsNullOrWhiteSpace(input))
			{
				throw new ArgumentNullException("input");
			}

			StringBuilder buffer = new StringBuilder(input);
			foreach (char ch in Path.GetInvalidFileNameChars())
			{
				buffer.Replace(ch, '_');
			}
			// Invalid characters become '_' and trailing spaces are trimmed: "Q1: Plans " gives
			// "Q1_ Plans" where ':' is invalid, as on Windows.
			return buffer.ToString().TrimEnd();
		}

		private string BuildSubfolder()
		{
			string subfolder = string.Empty;
			foreach (string name in this.folderJourney)
			{
				string filteredName = ReplaceInvalidFilenameCharacters(name);
				subfolder = subfolder + filteredName + Path.DirectorySeparatorChar;
			}
			return subfolder;
		}
	}
}
