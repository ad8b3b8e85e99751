using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Utilities.Model
{
	/// <summary>
	/// The collections of mmStores.db and the current selection among them. The list is read on
	/// first use; from then on a watcher keeps each collection's status up to date. Adding
	/// locations to a collection file (AddTo) does not need the list.
	/// </summary>
	public class CollectionsManager : IDisposable
	{
		private DatabaseManagerSQLite database;
		private FileWatcher watcher;
		private ObservableCollection<CollectionPanelItem> items;
		private bool disposed;

		public CollectionsManager()
		{
		}

		/// <summary>
		/// Raised when the list changed and should be saved.
		/// </summary>
		public event EventHandler OnChanged;

		/// <summary>
		/// Raised with ItemEventArgs&lt;CollectionPanelItem&gt; after a collection was added.
		/// </summary>
		public event EventHandler OnEndItemAdd;

		/// <summary>
		/// Raised with ItemEventArgs&lt;CollectionPanelItem&gt; when a collection already in the
		/// list is added again.
		/// </summary>
		public event EventHandler OnItemDuplicate;

		/// <summary>
		/// Raised with ItemEventArgs&lt;CollectionPanelItem&gt; when the selected collection's status
		/// changed, so that it is read again.
		/// </summary>
		public event EventHandler OnReloadSelectedItem;

		public ObservableCollection<CollectionPanelItem> Items
		{
			get
			{
				if (this.items == null)
				{
					this.Load();
				}

				return this.items;
			}
		}

		public CollectionPanelItem SelectedItem { get; set; }

		/// <summary>
		/// Selects the collection with the given path; an unknown path clears the selection.
		/// </summary>
		public void UpdateSelection(string fileName)
		{
			this.SelectedItem = this.Find(fileName);
		}

		/// <summary>
		/// Adds a collection to the list. A path already there is not added again: without
		/// allowOverWrite OnItemDuplicate is raised; either way the existing item is returned. A
		/// collection of unknown type is taken as a collection file on a folder.
		/// </summary>
		public CollectionPanelItem Add(string fileName, CollectionType collectionType, bool allowOverWrite = false)
		{
			CollectionPanelItem item = this.Find(fileName);

			if (item != null)
			{
				if (!allowOverWrite)
				{
					this.RaiseEvent(this.OnItemDuplicate, item);
					return item;
				}
			}
			else
			{
				item = new CollectionPanelItem
				{
					Path = fileName,
					Type = (collectionType == CollectionType.Unknown ? CollectionType.standard : collectionType).ToString()
				};
				item.LastModifiedTime = FileLocator.GetLastModifiedTime(item.Path, item.Type);
				this.Items.Add(item);
				this.RaiseEvent(this.OnChanged);
			}

			this.RaiseEvent(this.OnEndItemAdd, item);
			return item;
		}

		/// <summary>
		/// Creates an empty collection file.
		/// </summary>
		public void Create(string fileName, CollectionType collectionType)
		{
			CollectionFileManager.BuildCollectionFileManager(fileName, collectionType).Create(fileName);
		}

		public void Remove(string path)
		{
			CollectionPanelItem item = this.Find(path);

			if (item != null)
			{
				this.Items.Remove(item);

				if (this.SelectedItem == item)
				{
					this.SelectedItem = null;
				}

				this.RaiseEvent(this.OnChanged);
			}
		}

		/// <summary>
		/// Loads an unloaded collection or unloads a loaded one.
		/// </summary>
		public void ToggleVisible(CollectionPanelItem item)
		{
			item.IsON = !item.IsON;
			this.RaiseEvent(this.OnChanged);
		}

		/// <summary>
		/// Writes the list to mmStores.db and takes the ids the database gave new collections.
		/// </summary>
		public void Save()
		{
			if (this.items == null)
			{
				return;
			}

			this.database.SetCollections(this.items);
			this.database.UpdateItemIDs(this.items.ToList());
		}

		/// <summary>
		/// Appends locations to a collection file. A location whose path and type the collection
		/// already has throws DuplicateFoundException and nothing is written; a file changed by
		/// someone else while this ran throws CollectionMidAirCollisionException.
		/// </summary>
		public void AddTo(string collection, IEnumerable<EditableFilingLocation> items, CollectionType collectionType)
		{
			CollectionFileManager manager = CollectionFileManager.BuildCollectionFileManager(collection, collectionType);
			string lastWriteTimeOnLoad = FileLocator.GetLastModifiedTime(collection, collectionType.ToString()).ToString();
			List<EditableFilingLocation> locations = manager.GetFilingLocations("store").ToList();
			var comparer = new FilingLocationComparer();

			foreach (EditableFilingLocation location in items)
			{
				if (locations.Contains(location, comparer))
				{
					throw new DuplicateFoundException(string.Format("'{0}' is already in '{1}'.", location.Path, collection));
				}

				locations.Add(location);
			}

			manager.SaveFilingLocations(locations.AsReadOnly(), "store", lastWriteTimeOnLoad);
			CollectionLogger.Instance.Log("Locations added to collection", collection, Pellenex.Diagnostics.ReportLevelType.Detailed);
		}

		public void Dispose()
		{
			if (!this.disposed)
			{
				this.disposed = true;

				if (this.watcher != null)
				{
					this.watcher.Dispose();
				}

				if (this.database != null)
				{
					this.database.Dispose();
				}
			}
		}

		private void Load()
		{
			this.database = new DatabaseManagerSQLite(PathLocator.DatabaseFileSQLite);
			this.items = new ObservableCollection<CollectionPanelItem>(this.database.GetCollections("Collections"));

			foreach (CollectionPanelItem item in this.items)
			{
				item.LastModifiedTime = FileLocator.GetLastModifiedTime(item.Path, item.Type);
			}

			this.watcher = new FileWatcher(this.items);
			this.watcher.ItemChanged += this.Watcher_ItemChanged;
		}

		private void Watcher_ItemChanged(object sender, ItemEventArgs<CollectionPanelItem> e)
		{
			e.Item.IsAvailable = (CollectionStatus)e.Status;

			if (e.Item == this.SelectedItem)
			{
				this.RaiseEvent(this.OnReloadSelectedItem, e.Item);
			}
		}

		private CollectionPanelItem Find(string path)
		{
			return this.Items.FirstOrDefault(item => string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase));
		}

		private void RaiseEvent(EventHandler handler)
		{
			handler?.Invoke(this, EventArgs.Empty);
		}

		private void RaiseEvent(EventHandler handler, CollectionPanelItem item)
		{
			handler?.Invoke(this, new ItemEventArgs<CollectionPanelItem>(item));
		}
	}
}
