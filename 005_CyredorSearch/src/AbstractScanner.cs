using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using ValvaRo.Search;

using Pellenex.Diagnostics;

namespace Cyredor.Search
{
	/// -----------------------------------------------------------------------
	/// <summary>
	/// Base scanner that scans the folders of a protocol, keeps track of the
	/// sub folders and item modification dates found, and notifies
	/// subscribers of folder and item activity.
	/// </summary>
	/// -----------------------------------------------------------------------
	public abstract class AbstractScanner : AbstractControllable, IScanner
	{
		private Dictionary<string, List<string>> m_foundSubfolders;
		private ProtocolDictionary m_modificationDates;
		private string m_protocol;
		private string m_folderSeparator;



		/// <seealso cref="IScanner.Initialise" />
		public virtual void Initialise()
		{
			OnAnnounce(new Report(this, "Initialising"));
		}

		/// <seealso cref="IScanner.Terminate" />
		public virtual void Terminate()
		{
			OnAnnounce(new Report(this, "Terminating"));
		}

		/// <seealso cref="IScanner.ScanFolder" />
		public virtual void ScanFolder(Location folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			OnFolderScan(folder);
		}

		/// <seealso cref="IScanner.AddFolder" />
		public virtual void AddFolder(Location folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			lock (m_foundSubfolders)
				m_foundSubfolders.Add(folder.Path, new List<string>());

			// This keeps the instance reachable until the locked update has finished.
			GC.KeepAlive(this);
		}

		/// <seealso cref="IScanner.RemoveFolder" />
		public virtual void RemoveFolder(Location folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			// Each collection is locked separately. Dates go first, then sub folders, so no call
			// ever holds both locks at once.
			lock (ModificationDates)
				ModificationDates.RemoveFolder(folder);

			lock (m_foundSubfolders)
				m_foundSubfolders.Remove(folder.Path);

			GC.KeepAlive(this);
		}

		/// <seealso cref="IScanner.Protocol" />
		public virtual string Protocol
		{
			get { return m_protocol; }
		}

		/// <seealso cref="IScanner.FolderSeparator" />
		public virtual string FolderSeparator
		{
			get { return m_folderSeparator; }
		}

		/// <seealso cref="IScanner.RenamePath" />
		public virtual void RenamePath(PathInformation from, PathInformation to)
		{
			if (from == null)
				throw new ArgumentNullException("from");

			// Only item paths are accepted. Folder renames are not reported through this event.
			if (!from.IsItem)
			{
				string message = "From path is not an item";

				throw new ArgumentOutOfRangeException(
					"from",
					from,
					message
					);
			}

			if (to == null)
				throw new ArgumentNullException("to");

			if (!to.IsItem)
			{
				string message = "To path is not an item";

				throw new ArgumentOutOfRangeException(
					"to",
					to,
					message
					);
			}

			Location fromLocation;
			Location toLocation;
			
			fromLocation =CreateLocationBasedOnProtocol(from);
			toLocation =CreateLocationBasedOnProtocol(to);
			
			OnItemRenamed(fromLocation, toLocation);
			
		}

		/// <seealso cref="IScanner.CopyPath" />
		public virtual void CopyPath(PathInformation from, PathInformation to)
		{
			if (from == null)
				throw new ArgumentNullException("from");

			if (!from.IsItem)
			{
				string message = "From path is not an item";

				throw new ArgumentOutOfRangeException(
					"from",
					from,
					message
					);
			}

			if (to == null)
				throw new ArgumentNullException("to");

			if (!to.IsItem)
			{
				string message = "To path is not an item";

				throw new ArgumentOutOfRangeException(
					"to",
					to,
					message
					);
			}

			Location fromLocation;
			Location toLocation;
			
			fromLocation =CreateLocationBasedOnProtocol(from);
			toLocation =CreateLocationBasedOnProtocol(to);
			
			OnItemCopied(fromLocation, toLocation);
		}

		/// <seealso cref="IScanner.DeletePath" />
		public virtual void DeletePath(PathInformation path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			if (!path.IsItem)
			{
				string message = "Path is not an item";

				throw new ArgumentOutOfRangeException(
					"path",
					path,
					message
					);
			}

			// Unlike rename and copy, a delete always uses this scanner's Protocol and does not
			// pick one from the path prefix.
			OnItemDeleted(CreateLocation(path));
		}

		/// <seealso cref="IScanner.Error" />
		public virtual event EventHandler<LocationExceptionEventArgs> Error;

		/// <seealso cref="IScanner.BeginScanningFolder" />
		public virtual event EventHandler<LocationEventArgs> BeginScanningFolder;

		/// <seealso cref="IScanner.EndScanningFolder" />
		public virtual event EventHandler<FolderEventArgs> EndScanningFolder;

		/// <seealso cref="IScanner.FolderScan" />
		public virtual event EventHandler<LocationEventArgs> FolderScan;

		/// <seealso cref="IScanner.BeginScanningItem" />
		public virtual event EventHandler<ScannedLocationEventArgs> BeginScanningItem;

		/// <seealso cref="IScanner.EndScanningItem" />
		public virtual event EventHandler<ScannedLocationEventArgs> EndScanningItem;

		/// <seealso cref="IScanner.ItemScan" />
		public virtual event EventHandler<ScannedLocationEventArgs> ItemScan;

		/// <seealso cref="IScanner.ItemDeleted" />
		public virtual event EventHandler<LocationEventArgs> ItemDeleted;

		/// <seealso cref="IScanner.ItemChanged" />
		public virtual event EventHandler<ScannedLocationEventArgs> ItemChanged;

		/// <seealso cref="IScanner.ItemRenamed" />
		public virtual event EventHandler<LocationRedirectedEventArgs> ItemRenamed;

		/// <seealso cref="IScanner.ItemCopied" />
		public virtual event EventHandler<LocationRedirectedEventArgs> ItemCopied;

		public virtual Location CreateLocationBasedOnProtocol(PathInformation pathInfo) { 		

			Location currentLocation;
			const string sharepoint="sharepoint";
			const string https="https";
			const string viewpoint = "viewpoint"; 
			const string file = "File";
			const string pw = "pw";
			const char locationSeperator ='/';
			// The protocol is chosen from the path's text prefix. The check is case-insensitive
			// except for "File", which must match exactly. When no prefix matches, the scanner's
			// own Protocol is used.
			if ((pathInfo.ToString().ToLower().StartsWith(sharepoint))||(pathInfo.ToString().ToLower().StartsWith(https)))
			{			
				// Sharepoint item names are given a leading '/', so "doc.txt" becomes "/doc.txt".
				if (!pathInfo.ItemName.StartsWith(locationSeperator.ToString()))
				{
					currentLocation = new Location("Sharepoint", pathInfo.FolderName, "/"+ pathInfo.ItemName, pathInfo.FolderSeparator);
				}
				else
				{
					currentLocation = new Location("Sharepoint", pathInfo.FolderName, pathInfo.ItemName, pathInfo.FolderSeparator);
				}
			}
			else if(pathInfo.ToString().ToLower().StartsWith(viewpoint))
			{			
				currentLocation =new Location("Viewpoint",pathInfo);
				
			}
			else if(pathInfo.ToString().StartsWith(file))
			{			
				currentLocation =new Location("File",pathInfo);
				
			}
			else if (pathInfo.ToString().ToLower().StartsWith(pw))
			{
				currentLocation =new Location("Pw",pathInfo);
			}
			else
			{			
				currentLocation = new Location(this.Protocol, pathInfo);		
			}
			return currentLocation;
		
		} 

		//----------------------------------------------------------------------------------
		//	implementation
		//----------------------------------------------------------------------------------
		/// <summary>
		/// Constructs an instance.
		/// </summary>
		/// <param name="protocol"><see cref="Protocol" />.</param>
		/// <param name="folderSeparator">
		/// <see cref="FolderSeparator" />.
		/// </param>
		protected AbstractScanner(string protocol, string folderSeparator)
			: base(false)
		{
			// Both collections are created once and never replaced, so they can safely be used as
			// lock objects.
			m_foundSubfolders = new Dictionary<string, List<string>>();
			m_modificationDates = new ProtocolDictionary();
			m_protocol = protocol;
			m_folderSeparator = folderSeparator;
		}

		/// <summary>
		/// Called to start the scanning of a specific folder thats is receptive
		/// for this scanner.
		/// </summary>
		/// <param name="folder">The folder that is being scanned.</param>
		protected abstract void ScanProtocolFolder(string folder);

		/// <seealso cref="IScanner.RescanPath" />
		public abstract void RescanPath(PathInformation path);

		/// <summary>
		/// Provides a snapshot of the sub folders.<para/>
		/// If no sub folders were located a <see langword="null" /> value
				/// is returned.
		/// </summary>
		/// <param name="folder">The folder to get sub folders of.</param>
		/// <returns>
		/// A snapshot of the current sub folders for the folder specified in
		/// the argument.
		/// </returns>
		protected IEnumerable<string> Subfolders(PathInformation folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			if (!folder.IsFolder)
			{
				string message = "Folder must end wih a trailing separator";

				throw new ArgumentOutOfRangeException(
					"folder",
					folder,
					message
					);
			}

			List<string> subfolders = null;

			lock (m_foundSubfolders)
				m_foundSubfolders.TryGetValue(folder.Path, out subfolders);

			GC.KeepAlive(this);

			// This returns the live list rather than a copy, and it is null when the folder is not
			// being tracked.
			return subfolders;
		}

		/// <summary>
		/// Adds a subfolder to a <see cref="Subfolders"/> set.
		/// </summary>
		/// <param name="folder">The folder to add a sub folder to.</param>
		/// <param name="subfolder">The sub folder to add.</param>
		protected void AddSubfolder(PathInformation folder, string subfolder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			if (!folder.IsFolder)
			{
				string message = "Folder must end wih a trailing separator";

				throw new ArgumentOutOfRangeException(
					"folder",
					folder,
					message
					);
			}

			if (string.IsNullOrEmpty(subfolder))
				throw new ArgumentNullException("subfolder");

			lock (m_foundSubfolders)
				m_foundSubfolders[folder.Path].Add(subfolder);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Creates a locations.
		/// </summary>
		/// <param name="path">The string to use to create the location.</param>
		/// <returns>A locations.</returns>
		protected virtual PathInformation CreatePathInformation(string path)
		{
			return new PathInformation(path, FolderSeparator);
		}

		/// <summary>
		/// Creates a locations.
		/// </summary>
		/// <param name="path">The path to use to create the location.</param>
		/// <returns>A locations.</returns>
		protected virtual Location CreateLocation(PathInformation path)
		{
			return new Location(Protocol, path);
		}

		/// <summary>
		/// Creates a locations.
		/// </summary>
		/// <param name="path">The string to use to create the location.</param>
		/// <returns>A locations.</returns>
		protected virtual Location CreateLocation(string path)
		{
			return new Location(Protocol, path, FolderSeparator);
		}

		/// <summary>
		/// Notifies <see cref="Error" /> subscribers that an exception has
		/// occured when trying to do something on a particular location.
		/// </summary>
		/// <param name="location">The location being processed.</param>
		/// <param name="exception">
		/// The exception that has been raised.
		/// </param>
		protected virtual void OnError(Location location, Exception exception)
		{
			if (location == null)
				throw new ArgumentNullException("location");

			if (exception == null)
				throw new ArgumentNullException("exception");

			Error?.Invoke(this, new LocationExceptionEventArgs(exception, location));
		}

		/// <summary>
		/// Notifies <see cref="BeginScanningFolder" /> subscribers that a folder
		/// has been identified for scanning.<para/>
		/// This method is internally called as the first event when any
		/// folder is auto discovered or manually called via the
		/// <see cref="ScanFolder"/> method.
		/// </summary>
		/// <param name="folder">The folder that identified itself.</param>
		protected virtual void OnBeginScanningFolder(Location folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			BeginScanningFolder?.Invoke(this, new LocationEventArgs(folder));
		}

		/// <summary>
		/// Notifies <see cref="EndScanningFolder" /> subscribers that a folder
		/// has completed scanning.<para/>
		/// This method is internally as the last event when any
		/// folder is auto discovered or manually called via the
		/// <see cref="ScanFolder"/> method.
		/// </summary>
		/// <param name="folder">The folder that identified itself.</param>
		protected virtual void OnEndScanningFolder(Location folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			try
			{
				// Subfolders and this[folder] are read before the finally block, so subscribers
				// see the folder's sub folders and item dates before RemoveFolder clears them. If
				// a handler throws, the folder is still removed.
				EndScanningFolder?.Invoke
					(
						this,
						new FolderEventArgs(folder, Subfolders(folder), this[folder])
					);
			}
			finally
			{
				// Every scanned folder has its tracking state dropped here, whether the scan
				// succeeded or failed, so nothing from one scan carries into the next.
				RemoveFolder(folder);
			}
		}

		/// <summary>
		/// Notifies <see cref="FolderScan" /> subscribers that a subscribable
		/// folder has been identified.
		/// </summary>
		/// <param name="folder">The matching folder that has been identifed.</param>
		protected virtual void OnFolderScan(Location folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			string path = folder.Path;

			OnAnnounce
				(
					new Report
						(
							ReportLevelType.Information,
							this,
							"Scanning folder",
							folder.ToString()
							)
					);

			// BeginScanningFolder fires outside the try block. If its handler throws, neither the
			// end event nor the cleanup happens.
			OnBeginScanningFolder(folder);

			bool added = false;

			try
			{
				FolderScan?.Invoke(this, new LocationEventArgs(folder));

				// The folder is registered before ScanProtocolFolder runs, so AddSubfolder can
				// find its list. AddFolder uses Dictionary.Add, so scanning the same path again
				// before it ends throws ArgumentException.
				AddFolder(folder);
				added = true;

				try
				{
					ScanProtocolFolder(path);
				}
				catch (Exception exception)
				{
					// This clears the partial state straight away when the protocol scan fails.
					// OnEndScanningFolder still runs and removes the folder again, so the removal
					// has to accept a path that is already gone.
					RemoveFolder(folder);

					OnError(folder, exception);
				}
			}
			finally
			{
				// This always runs, even when a FolderScan handler or AddFolder throws, so
				// EndScanningFolder always pairs with the earlier BeginScanningFolder. The
				// tracked state is only dropped when this call registered the folder.
				if (added)
					OnEndScanningFolder(folder);
				else
					EndScanningFolder?.Invoke(this, new FolderEventArgs(folder, null, null));
			}
		}

		/// <summary>
		/// Notifies <see cref="BeginScanningItem" /> subscribers that a scanned
		/// item has been identified.
		/// </summary>
		/// <param name="item">
		/// The item value that needs comparing to the <see cref="ModificationDates" />.
		/// </param>
		protected virtual void OnBeginScanningItem(ScannedLocation item)
		{
			if (item == null)
				throw new ArgumentNullException("location");

			// The date is stored before BeginScanningItem fires, so handlers already see it in the
			// folder's item set.
			lock (ModificationDates)
				ModificationDates[item] = item.LastUpdated;

			BeginScanningItem?.Invoke(this, new ScannedLocationEventArgs(item));
		}

		/// <summary>
		/// Notifies <see cref="EndScanningItem" /> subscribers that a scanned
		/// item has completed.
		/// </summary>
		/// <param name="item">
		/// The item value that needs comparing to the <see cref="ModificationDates" />.
		/// </param>
		protected virtual void OnEndScanningItem(ScannedLocation item)
		{
			if (item == null)
				throw new ArgumentNullException("location");

			EndScanningItem?.Invoke(this, new ScannedLocationEventArgs(item));
		}

		/// <summary>
		/// Notifies <see cref="ItemScan" /> subscribers that a scanned
		/// item has been identified.<para/>
		/// It is expected that this method is called in scanning sub classes
		/// when files are located regardless as to whether they are new or not.
		/// </summary>
		/// <param name="item">
		/// The item value that needs comparing to the <see cref="ModificationDates" />.
		/// </param>
		protected virtual void OnItemScan(ScannedLocation item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			// The begin and end item events always come as a pair. EndScanningItem runs even when
			// an ItemScan handler throws.
			OnBeginScanningItem(item);

			try
			{
				ItemScan?.Invoke(this, new ScannedLocationEventArgs(item));
			}
			finally
			{
				OnEndScanningItem(item);
			}
		}

		/// <summary>
		/// Notifies <see cref="ItemDeleted" /> subscribers that the location
		/// has been deleted.
		/// </summary>
		/// <param name="item">
		/// The item value that is being removed.
		/// </param>
		protected virtual void OnItemDeleted(Location item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			ItemDeleted?.Invoke(this, new LocationEventArgs(item));
		}

		/// <summary>
		/// Notifies <see cref="ItemChanged" /> subscribers that the itemscan
		/// has changed.
		/// </summary>
		/// <param name="item">
		/// The new item value that is being updated.
		/// </param>
		protected virtual void OnItemChanged(ScannedLocation item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			ItemChanged?.Invoke(this, new ScannedLocationEventArgs(item));
		}

		/// <summary>
		/// Notifies <see cref="ItemRenamed" /> subscribers that the itemscan
		/// has been renamed.
		/// </summary>
		/// <param name="oldItem">
		/// The original item before it is renamed.
		/// </param>
		/// <param name="newItem">
		/// This item after it has been renamed.
		/// </param>
		protected virtual void OnItemRenamed(Location oldItem, Location newItem)
		{
			if (oldItem == null)
				throw new ArgumentNullException("oldItem");

			if (newItem == null)
				throw new ArgumentNullException("newItem");

			ItemRenamed?.Invoke(this, new LocationRedirectedEventArgs(oldItem, newItem));
		}

		/// <summary>
		/// Notifies <see cref="ItemCopied" /> subscribers that the itemscan
		/// has been copied.
		/// </summary>
		/// <param name="oldItem">
		/// The original item before it is copied.
		/// </param>
		/// <param name="newItem">
		/// This item after it has been copied.
		/// </param>
		protected virtual void OnItemCopied(Location oldItem, Location newItem)
		{
			if (oldItem == null)
				throw new ArgumentNullException("oldItem");

			if (newItem == null)
				throw new ArgumentNullException("newItem");

			ItemCopied?.Invoke(this, new LocationRedirectedEventArgs(oldItem, newItem));
		}

		/// <summary>
		/// Accesses the sets in the <see cref="ModificationDates" />.
		/// </summary>
		/// <param name="folder">Folder to search for.</param>
		/// <returns>The items of the folder, if it was located.</returns>
		[IndexerName("FolderSet")]
		private ItemDictionary this[Location folder]
		{
			get
			{
				ItemDictionary value = null;

				// The value stays null when the folder has no recorded items, so FolderEventArgs
				// can receive null.
				lock (ModificationDates)
					ModificationDates.TryGetFolderItems(folder, ref value);

				GC.KeepAlive(this);

				return value;
			}
		}

		/// <summary>
		/// Gets the modification dates, to determine if a newly detected
		/// location is actually a modified file.
		/// </summary>
		/// <value>The modification dates.</value>
		private ProtocolDictionary ModificationDates
		{
			get { return m_modificationDates; }
		}
	}
}
