/*
 * Walks an Outlook folder tree and hands each item to a per-item processor that a subclass
 * creates, re-raising that processor's events as its own with itself as sender. Process reads each
 * folder's Table and creates a RowProcessor per row; NewProcess instead takes message entry ids
 * grouped by folder EntryID and creates a MapiMessageProcessor per id. Both wrap the walk in
 * BeginProcessing and EndProcessing and bracket each folder with BeginProcessingFolder and
 * EndProcessingFolder. Subfolders are visited only for a Deep descent type, and the Stop flag is
 * polled between units of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Filing
{
	public abstract class FolderProcessor
	{
		/// <summary>
		/// Dispatcher of the Outlook thread; it is passed on to every processor the subclasses
		/// create and used by InvokeOutlook.
		/// </summary>
		private Dispatcher outlookThread;
		private Folder startingFolder;
		/// <summary>
		/// Only Deep makes ProcessEx and Process(Folder) visit subfolders.
		/// </summary>
		private FolderDescentType descentType;
		/// <summary>
		/// Read only between units of work: before each message in ProcessEx, before each subfolder
		/// and before each table row. An item already in progress runs to the end.
		/// </summary>
		private bool stop;
		private Pellenex.Mapi.OutlookItems mapiOutlookItems;
		/// <summary>
		/// Set by NewProcess and passed unchanged to every message processor of that run.
		/// </summary>
		private bool _isSelectedFilingCategory;

		/// <summary>
		/// A null dispatcher or starting folder throws at once; the starting folder is the root of
		/// every walk.
		/// </summary>
		protected FolderProcessor(Dispatcher outlookThread, Folder startingFolder, FolderDescentType descentType)
		{
			this.outlookThread = outlookThread ?? throw new ArgumentNullException("outlookThread");
			this.startingFolder = startingFolder ?? throw new ArgumentNullException("startingFolder");
			this.descentType = descentType;
		}

		public event EventHandler<EventArgs> OnBeginProcessing;

		public event EventHandler<EventArgs> OnEndProcessing;

		public event EventHandler<FolderEventArgs> OnBeginProcessingFolder;

		public event EventHandler<FolderEventArgs> OnEndProcessingFolder;

		public event EventHandler<RowEventArgs> OnBeginProcessingRow;

		public event EventHandler<RowEventArgs> OnEndProcessingRow;

		public event EventHandler<FolderExceptionEventArgs> OnFolderException;

		public event EventHandler<RowExceptionEventArgs> OnRowException;

		public event EventHandler<RowErrorEventArgs> OnRowError;

		public event EventHandler<RowEventArgs> OnInvalidRow;

		public event EventHandler<MapiMessageEventArgs> OnBeginProcessingMessage;

		public event EventHandler<MapiMessageEventArgs> OnEndProcessingMessage;

		public event EventHandler<MapiMessageExceptionEventArgs> OnMessageException;

		public event EventHandler<MapiMessageRetryEventArgs> OnMessageRetry;

		public event EventHandler<MapiMessageErrorEventArgs> OnMessageError;

		public event EventHandler<MapiMessageEventArgs> OnInvalidMessage;

		public event EventHandler<MapiMessageEventArgs> OnMessageUpdateFailure;

		/// <summary>
		/// Created on the first read; later reads return the same instance.
		/// </summary>
		public Pellenex.Mapi.OutlookItems MapiOutlookItems
		{
			get
			{
				if(mapiOutlookItems == null)
				{
					mapiOutlookItems = new Pellenex.Mapi.OutlookItems();
				}

				return mapiOutlookItems;
			}
		}

		public bool Stop
		{
			get { return this.stop; }
			set { this.stop = value; }
		}

		public Dispatcher OutlookThread
		{
			get { return this.outlookThread; }
		}

		/// <summary>
		/// Runs the work on the Outlook thread and waits for it, rethrowing its failure on the
		/// calling thread, as Dispatcher.Invoke does. Mono's dispatcher has no blocking Invoke, so
		/// the work is queued and waited for.
		/// </summary>
		public static void InvokeOutlook(Dispatcher outlookThread, ThreadStart work)
		{
			// On the Outlook thread itself the work runs inline, because queuing it and then
			// waiting would block the very thread that must run it.
			if (outlookThread.CheckAccess())
			{
				work();
				return;
			}

			// Written by the queued delegate and read only after done is signalled, so it holds
			// the work's exception or stays null.
			Exception exception = null;
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				// Send is the highest dispatcher priority, so the work runs ahead of other queued
				// operations.
				outlookThread.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
					{
						try
						{
							work();
						}
						catch (Exception ex)
						{
							exception = ex;
						}
						finally
						{
							done.Set();
						}
					}));
				done.WaitOne();
			}

			if (exception != null)
			{
				throw exception;
			}
		}

		public Folder StartingFolder
		{
			get { return this.startingFolder; }
		}

		/// <summary>
		/// Protocol handed to each message processor; it stays empty until NewProcess sets it.
		/// </summary>
		private string protocol = string.Empty;

		/// <summary>
		/// Stores the run's category flag and protocol, then walks the tree from the starting
		/// folder. EndProcessing runs even when the walk throws.
		/// </summary>
		public void NewProcess(string protocol, Dictionary<string, List<string>>
			folderMessageEntryIds, bool isSelectedFilingCategory)
		{
			_isSelectedFilingCategory = isSelectedFilingCategory;
			this.protocol = protocol;
			this.BeginProcessing();
			try
			{
				this.ProcessEx(this.startingFolder, folderMessageEntryIds);
			}
			finally
			{
				this.EndProcessing();
			}

		}
		/// <summary>
		/// Table-based walk; EndProcessing runs in finally even when the walk throws.
		/// </summary>
		public void Process()
		{
			this.BeginProcessing();
			try
			{
				this.Process(this.startingFolder);
			}
			finally
			{
				this.EndProcessing();
			}
		}

		/// <summary>
		/// Once the dictionary has any entry, every visited folder's EntryID must be a key.
		/// Otherwise the lookup throws, the catch below reports a folder exception and that
		/// folder's subfolders are skipped. An empty dictionary processes no messages but still
		/// walks the folders.
		/// </summary>
		protected void ProcessEx(Folder folder, Dictionary<string, List<string>> folderMessageEntryIds)
		{
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}

			// A failure here is reported but does not stop this folder, and EndProcessingFolder
			// still runs in the finally below.
			try
			{
				this.BeginProcessingFolder(folder);
			}
			catch (System.Exception folderError)
			{
				this.HandleFolderException(this, new FolderExceptionEventArgs(folder, folderError));
			}

			try
			{
				if (folderMessageEntryIds.Any())
				{
					// False only for the first message of this folder: three ids give their
					// processors false, true, true.
					bool cachedCurentFolder = false;

					foreach (string messageEntryId in folderMessageEntryIds[folder.EntryID])
					{
						if (this.Stop)
						{
							break;
						}
						// Every message starts with a retry count of 0.
						this.ProcessMessage(folder.StoreID, folder.EntryID, folder.Name, messageEntryId, 0, cachedCurentFolder, _isSelectedFilingCategory);
						cachedCurentFolder = true;
					}

				}


				if (this.descentType == FolderDescentType.Deep)
				{
					// Each subfolder is released after its subtree, as in Process(Folders).
					foreach (Folder subfolder in folder.Folders)
					{
						try
						{
							if (this.Stop)
							{
								break;
							}

							this.ProcessEx(subfolder, folderMessageEntryIds);
						}
						finally
						{
							if (Marshal.IsComObject(subfolder)) Marshal.ReleaseComObject(subfolder);
						}
					}
				}

			}
			catch (System.Exception folderError)
			{
				this.HandleFolderException(this, new FolderExceptionEventArgs(folder, folderError));
			}
			finally
			{
				this.EndProcessingFolder(folder);
			}

		}

		protected void ProcessMessage(string storeId, string folderId, string sourceFolderName, string entryId, int retryCount, bool cachedCurrentFolder, bool isSelectedFilingCategory)
		{

			MapiMessageProcessor messageProcessor = this.CreateProcessor(storeId, folderId, sourceFolderName, entryId, retryCount, this.protocol, cachedCurrentFolder, isSelectedFilingCategory);
			messageProcessor.OnBeginProcessing += new EventHandler<MapiMessageEventArgs>(this.BeginProcessingMessage);
			messageProcessor.OnEndProcessing += new EventHandler<MapiMessageEventArgs>(this.EndProcessingMessage);
			messageProcessor.OnMessageException += new EventHandler<MapiMessageExceptionEventArgs>(this.HandleMessageException);
			messageProcessor.OnMessageRetry += new EventHandler<MapiMessageRetryEventArgs>(this.HandleMessageRetry);
			messageProcessor.OnMessageError += new EventHandler<MapiMessageErrorEventArgs>(this.HandleMessageError);
			messageProcessor.OnSkipMessage += new EventHandler<MapiMessageEventArgs>(this.HandleInvalidMessage);
			messageProcessor.OnMessageUpdateFailure += new EventHandler<MapiMessageEventArgs>(this.MessageUpdateFailure);
			messageProcessor.Process();

		}
		/// <summary>
		/// Unlike in ProcessEx, a failure in BeginProcessingFolder is outside the try here. It is
		/// not reported for this folder, EndProcessingFolder does not run, and the exception goes
		/// to the caller.
		/// </summary>
		protected void Process(Folder folder)
		{
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}

			this.BeginProcessingFolder(folder);
			try
			{
				Table table = folder.GetTable();
				try
				{
					this.Process(table, folder.StoreID);
				}
				finally
				{
					// The table is released before the descent, so at most one table is held at
					// any time during the walk.
					if (Marshal.IsComObject(table)) Marshal.ReleaseComObject(table);
				}

				if (this.descentType == FolderDescentType.Deep)
				{
					this.Process(folder.Folders);
				}

			}
			catch (System.Exception folderError)
			{
				this.HandleFolderException(this, new FolderExceptionEventArgs(folder, folderError));
			}
			finally
			{
				this.EndProcessingFolder(folder);
			}

		}

		protected void Process(Folders folders)
		{
			if (folders == null)
			{
				throw new ArgumentNullException("folders");
			}

			// Each subfolder COM object is released in finally, also when Stop breaks the loop or
			// the subtree throws.
			foreach (Folder subfolder in folders)
			{
				try
				{
					if (this.Stop)
					{
						break;
					}

					this.Process(subfolder);
				}
				finally
				{
					if (Marshal.IsComObject(subfolder)) Marshal.ReleaseComObject(subfolder);
				}
			}
		}

		protected void Process(Table table, string storeId)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (string.IsNullOrWhiteSpace(storeId))
			{
				throw new ArgumentNullException("storeId");
			}

			// Row processors see only these four columns, whatever the table held before.
			table.Columns.RemoveAll();
			table.Columns.Add("EntryID");
			table.Columns.Add("MessageClass");
			table.Columns.Add("Subject");
			table.Columns.Add("Size");

			// Rewinds to the first row; the loop ends at the end of the table or as soon as Stop
			// is set.
			table.MoveToStart();
			while (!table.EndOfTable && !this.Stop)
			{
				Row currentRow = table.GetNextRow();

				this.Process(storeId, currentRow);
			}
		}

		protected void Process(string storeId, Row row)
		{
			if (string.IsNullOrWhiteSpace(storeId))
			{
				throw new ArgumentNullException("storeId");
			}
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}

			// A new processor is made for each row. Its events are routed into this object's
			// handlers, which re-raise them before Process runs.
			RowProcessor rowProcessor = this.CreateProcessor(storeId, row);
			rowProcessor.OnBeginProcessing += new EventHandler<RowEventArgs>(this.BeginProcessingRow);
			rowProcessor.OnEndProcessing += new EventHandler<RowEventArgs>(this.EndProcessingRow);
			rowProcessor.OnRowException += new EventHandler<RowExceptionEventArgs>(this.HandleRowException);
			rowProcessor.OnRowError += new EventHandler<RowErrorEventArgs>(this.HandleRowError);
			rowProcessor.OnInvalidRow += new EventHandler<RowEventArgs>(this.HandleInvalidRow);
			rowProcessor.Process();

		}

		/// <summary>
		/// Each raiser below does nothing when no handler is subscribed. It passes this object as
		/// sender in place of the item processor, so subscribers attach to the folder processor
		/// only.
		/// </summary>
		protected virtual void BeginProcessing()
		{
			if (this.OnBeginProcessing != null)
			{
				this.OnBeginProcessing(this, new EventArgs());
			}
		}

		protected virtual void EndProcessing()
		{
			if (this.OnEndProcessing != null)
			{
				this.OnEndProcessing(this, new EventArgs());
			}
		}

		protected virtual void BeginProcessingFolder(Folder folder)
		{
			if (this.OnBeginProcessingFolder != null)
			{
				this.OnBeginProcessingFolder(this, new FolderEventArgs(folder));
			}
		}

		protected virtual void EndProcessingFolder(Folder folder)
		{
			if (this.OnEndProcessingFolder != null)
			{
				this.OnEndProcessingFolder(this, new FolderEventArgs(folder));
			}
		}

		protected virtual void BeginProcessingRow(object sender, RowEventArgs e)
		{
			if (this.OnBeginProcessingRow != null)
			{
				this.OnBeginProcessingRow(this, e);
			}
		}

		protected virtual void EndProcessingRow(object sender, RowEventArgs e)
		{
			if (this.OnEndProcessingRow != null)
			{
				this.OnEndProcessingRow(this, e);
			}
		}

		protected virtual void BeginProcessingMessage(object sender, MapiMessageEventArgs e)
		{
			if (this.OnBeginProcessingMessage != null)
			{
				this.OnBeginProcessingMessage(this, e);
			}
		}

		protected virtual void EndProcessingMessage(object sender, MapiMessageEventArgs e)
		{
			if (this.OnEndProcessingMessage != null)
			{
				this.OnEndProcessingMessage(this, e);
			}
		}

		protected virtual void HandleFolderException(object sender, FolderExceptionEventArgs e)
		{
			if (this.OnFolderException != null)
			{
				this.OnFolderException(this, e);
			}
		}

		protected virtual void HandleRowException(object sender, RowExceptionEventArgs e)
		{
			if (this.OnRowException != null)
			{
				this.OnRowException(this, e);
			}
		}

		protected virtual void HandleMessageException(object sender, MapiMessageExceptionEventArgs e)
		{
			if (this.OnMessageException != null)
			{
				this.OnMessageException(this, e);
			}
		}

		protected virtual void HandleRowError(object sender, RowErrorEventArgs e)
		{
			if (this.OnRowError != null)
			{
				this.OnRowError(this, e);
			}
		}

		protected virtual void HandleMessageRetry(object sender, MapiMessageRetryEventArgs e)
		{
			if (this.OnMessageRetry != null)
			{
				this.OnMessageRetry(this, e);
			}
		}

		protected virtual void HandleMessageError(object sender, MapiMessageErrorEventArgs e)
		{
			if (this.OnMessageError != null)
			{
				this.OnMessageError(this, e);
			}
		}

		protected virtual void HandleInvalidRow(object sender, RowEventArgs e)
		{
			if (this.OnInvalidRow != null)
			{
				this.OnInvalidRow(this, e);
			}
		}

		protected virtual void HandleInvalidMessage(object sender, MapiMessageEventArgs e)
		{
			if (this.OnInvalidMessage != null)
			{
				this.OnInvalidMessage(this, e);
			}
		}

		protected virtual void MessageUpdateFailure(object sender, MapiMessageEventArgs e)
		{
			if (this.OnMessageUpdateFailure != null)
			{
				this.OnMessageUpdateFailure(this, e);
			}
		}

		/// <summary>
		/// Lets subclasses report an invalid row without building the event arguments themselves.
		/// </summary>
		protected virtual void HandleInvalidRow(string storeId, Row row)
		{
			this.HandleInvalidRow(this, new RowEventArgs(storeId, row));
		}

		/// <summary>
		/// The subclass decides what processing means: FolderFiler creates filers and FolderScanner
		/// creates scanners.
		/// </summary>
		protected abstract RowProcessor CreateProcessor(string storeId, Row row);

		protected abstract MapiMessageProcessor CreateProcessor(string storeId, string folderId, string sourceFolderName, string entryId, int retryCount, string protocol, bool cachedCurrentFolder, bool isSelectedFilingCategory);
	}
}
