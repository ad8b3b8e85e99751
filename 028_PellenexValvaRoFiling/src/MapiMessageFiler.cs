/*
 * Files one Outlook message by entry id: saves it to a temp file, uploads it through the cache
 * filer, then updates the Outlook message and, for a Move request, removes the original.
 * ProcessMessage runs ProcessMailItem and afterwards always clears the cached message and raises
 * EndProcessing. ProcessMailItem repeats SaveMailItem, which returns true for success, null for a
 * skip and false for a failure, raising retry events as it goes. The final result then leads to an
 * update, an error event or a deletion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Threading;

using Common.Registry;
using Common.Statistics;

namespace Pellenex.ValvaRo.Filing
{
	public class MapiMessageFiler : MapiMessageProcessor
	{
		/// <summary>
		/// Root without any "protocol:" prefix unless the protocol is File, always ending in a
		/// directory separator; it is also the starting destination path.
		/// </summary>
		private readonly string _rootFolder;
		private readonly string _sourceFolderName;
		private readonly bool _cacheFolder;
		private readonly Pellenex.Mapi.OutlookItems _mapiOutlookItems;
		private readonly FolderDescentType _inputDescentType;
		private readonly FolderDescentType _outputDescentType;
		private readonly FolderFilingType _folderFilingType;
		private readonly RowDeleteType _rowDeleteType;
		private readonly bool _isSelectedFilingCategory;
		/// <summary>
		/// Key from GetTempFilePath; empty until the first successful lookup and reported in every
		/// event.
		/// </summary>
		private string _fileName = string.Empty;
		private string _destinationFolderPath = string.Empty;
		/// <summary>
		/// Relative subfolder from FolderFiler; SaveMailItem may rewrite it with forward slashes.
		/// </summary>
		private string _subfolder = string.Empty;
		/// <summary>
		/// Set only when Upload throws an ArgumentException, so a Move leaves the original in
		/// place.
		/// </summary>
		private bool _skippedOnArgumentError;

		public MapiMessageFiler(Dispatcher outlookThread, string storeId, string folderId, string sourceFolderName, string entryId, int retryCount, string protocol, FolderFilingRequest filingRequest, string subfolder, bool cacheFolder, bool isSelectedFilingCategory)
			: base(outlookThread, storeId, folderId, sourceFolderName, entryId, retryCount, protocol, cacheFolder)
		{
			if (outlookThread == null)
			{
				throw new ArgumentNullException("outlookThread");
			}
			if (string.IsNullOrWhiteSpace(entryId))
			{
				throw new ArgumentNullException("entryId");
			}
			if (filingRequest == null)
			{
				throw new ArgumentNullException("filingRequest");
			}

			// For any other protocol every "protocol:" occurrence is removed: protocol "sp" with
			// root "sp:Team\Docs" gives "Team\Docs".
			if (string.Equals(this.Protocol, "File", StringComparison.OrdinalIgnoreCase))
			{
				_rootFolder = filingRequest.RootDirectory;
			}
			else
			{
				_rootFolder = filingRequest.RootDirectory.Replace(protocol + ":", "");
			}

			// Ensures a trailing separator: "C:\Mail" becomes "C:\Mail\" on Windows, and
			// "C:\Mail\" is left as it is.
			if (!_rootFolder.EndsWith(new string(Path.DirectorySeparatorChar, 1), StringComparison.OrdinalIgnoreCase))
			{
				_rootFolder = _rootFolder + Path.DirectorySeparatorChar;
			}

			this._mapiOutlookItems = new Pellenex.Mapi.OutlookItems();
			this._inputDescentType = filingRequest.InputDescentType;
			this._outputDescentType = filingRequest.OutputDescentType;
			this._folderFilingType = filingRequest.FilingType;
			this._rowDeleteType = filingRequest.RowDeleteType;
			this._subfolder = subfolder;
			_cacheFolder = cacheFolder;
			_sourceFolderName = sourceFolderName;
			_isSelectedFilingCategory = isSelectedFilingCategory;
			_destinationFolderPath = _rootFolder;
		}

		protected override void ProcessMessage()
		{
			try
			{
				this.ProcessMailItem();
			}
			finally
			{
				// Runs even when ProcessMailItem throws; EndProcessing gets the last known file
				// name, or an empty one if none was obtained.
				_mapiOutlookItems.ClearCachedMessage();
				EndProcessing(_fileName, _sourceFolderName);
			}
		}

		private void ProcessMailItem()
		{
			Common.Statistics.ValvaRo.Logger.AddFeatureUsage("FiledEmail::BatchFiler");

			try
			{
				bool? saveResult = false;
				int retryCount = 0;
				// Counts attempts, not extra retries: one when PST filing on error is allowed,
				// else three.
				int numberOfSaveRetries = UserSettings.AllowPstFilingOnError ? 1 : 3;
				string error = string.Empty;
				do
				{
					saveResult = SaveMailItem(retryCount, ref error);
					retryCount++;

					if (saveResult == false)
					{
						// The wait grows by a second per attempt, so three failed attempts wait 1
						// s, 2 s and 3 s.
						Thread.Sleep(1000 * retryCount);
					}

				} while ((saveResult == false) && (retryCount < numberOfSaveRetries));

				// A null result ends the loop and gets neither the update nor an error event.
				if (saveResult == true)
				{
					ModifyOutlookMessage();
				}
				else if (saveResult == false)
				{
					// Only the error text of the last failed attempt is reported.
					HandleMessageError(_fileName, _sourceFolderName, _destinationFolderPath, error);
				}

				// A message skipped because it is already there (null) is still deleted under Move;
				// a false save, or a skip after an argument error (nothing uploaded), keeps the
				// original.
				if (saveResult != false && !_skippedOnArgumentError && this._folderFilingType == FolderFilingType.Move)
				{
					this.DeleteOriginal();
				}
			}
			catch (Exception messageError)
			{
				// Catches failures outside SaveMailItem's own handlers, such as the update, the
				// FilePath or Key lookups or the deletion path, and reports them as a message
				// exception.
				HandleMessageException(_fileName, _sourceFolderName, _destinationFolderPath, messageError);
			}
		}

		/// <summary>
		/// Makes one attempt. Every false return sets errorMessage and raises a retry event
		/// numbered retryCount + 1, so the first attempt reports 1; the increment changes only the
		/// local copy.
		/// </summary>
		private bool? SaveMailItem(int retryCount, ref string errorMessage)
		{
			var processor = new Pellenex.ValvaRo.CacheFiler.Processor();
			var filepathDetails = new Dictionary<string, string>();
			try
			{
				filepathDetails = _mapiOutlookItems.GetTempFilePath(StoreId, EntryId, Path.GetTempPath());
			}
			catch (Exception e)
			{
				HandleMessageRetry(_fileName, _sourceFolderName, ++retryCount);
				errorMessage = e.Message;
				return false;
			}
			// These lookups sit outside the try blocks, so a missing key ends all attempts through
			// ProcessMailItem's catch.
			var tempFullPathFilename = filepathDetails["FilePath"];
			_fileName = filepathDetails["Key"];

			try
			{
				if (_mapiOutlookItems.SaveToTempFolder(StoreId, EntryId, tempFullPathFilename) != true)
				{
					HandleMessageRetry(_fileName, _sourceFolderName, ++retryCount);
					errorMessage = "Failed to save message to temp folder";
					return false;
				}
			}
			catch (Exception e)
			{
				HandleMessageRetry(_fileName, _sourceFolderName, ++retryCount);
				errorMessage = e.Message;
				return false;
			}

			try
			{
				// Deep-to-deep filing over a non-File, non-empty protocol uses forward slashes and
				// no trailing slash: "Inbox\Clients\" becomes "Inbox/Clients". Repeating this on a
				// retry leaves it unchanged.
				if (_inputDescentType == FolderDescentType.Deep && _outputDescentType == FolderDescentType.Deep && !string.Equals(this.Protocol, "File", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(this.Protocol))
				{
					_subfolder = _subfolder.Replace("\\", "/").TrimEnd(new[] { '/' });
				}
				object uploaded = processor.Upload(tempFullPathFilename, _destinationFolderPath, _fileName, this.Protocol, _cacheFolder, _subfolder);
				// Upload gives null when the file is already there, else true/false or the new item's address.
				bool? uploadResult = uploaded == null ? (bool?)null : !(uploaded is bool b) || b;
				if (uploadResult == null)
				{
					HandleSkipMessage(_fileName, _sourceFolderName);
					return null;
				}
				if (uploadResult == false)
				{
					HandleMessageRetry(_fileName, _sourceFolderName, ++retryCount);
					errorMessage = "Failed to upload message to target destination.";
					return false;
				}

				return uploadResult;
			}
			catch (ArgumentException)
			{
				// ArgumentNullException also lands here, being derived from ArgumentException;
				// returning null means no retry follows.
				HandleSkipMessage(_fileName, _sourceFolderName);
				_skippedOnArgumentError = true;
				return null;
			}
			catch (PathTooLongException pathTooLong)
			{
				// PathTooLongException derives from IOException, not ArgumentException, so it is
				// retried like other failures.
				HandleMessageRetry(_fileName, _sourceFolderName, ++retryCount);
				errorMessage = "Failed to upload message to target destination: " + pathTooLong.Message;
				return false;
			}
			catch (Exception e)
			{
				HandleMessageRetry(_fileName, _sourceFolderName, ++retryCount);
				errorMessage = "Failed to upload message to target destination: " + e.Message;
				return false;
			}
			finally
			{
				// The temp file is removed whatever Upload did; File.Delete does nothing when the
				// file is missing.
				File.Delete(tempFullPathFilename);
			}
		}

		private void ModifyOutlookMessage()
		{
			// Passes the run's category flag; it is called only after a true save.
			_mapiOutlookItems.UpdateOutlookMessage(StoreId, EntryId, _isSelectedFilingCategory);
		}

		private void DeleteOriginal()
		{
			try
			{
				// Any delete type other than MoveToDeletedItems deletes the message permanently.
				if (this._rowDeleteType == RowDeleteType.MoveToDeletedItems)
				{
					this._mapiOutlookItems.MoveToDeletedItemsFolder(this.StoreId, this.FolderId, this.EntryId);
				}
				else
				{
					this._mapiOutlookItems.PermanentlyDeleteMessage(this.StoreId, this.FolderId, this.EntryId);
				}
			}
			catch (Exception ex)
			{
				// A failed delete is reported as an update failure and as an error, but it is not
				// rethrown.
				this.MessageUpdateFailure();
				this.HandleMessageError(_fileName, _sourceFolderName, _destinationFolderPath, ex.Message);
			}
		}
	}
}
