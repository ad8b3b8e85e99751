using System;
using System.Linq;

namespace ValvaRo.Search
{
	/// <summary>Path of a folder or an item: folder name (ending with the folder separator) and item name</summary>
	/// <remarks>A folder has an empty item name.</remarks>
	[Serializable]
	public class PathInformation
	{
		private string folderName;

		private string itemName;

		private readonly string folderSeparator;

		/// <summary>Normalised path, built on first use and dropped by <see cref="Squash"/></summary>
		[NonSerialized]
		private string normalisedPath;

		/// <summary>Initializes a new instance from a full path; a path ending with the folder separator is a folder</summary>
		/// <param name="path">Full path</param>
		/// <param name="folderSeparator">Folder separator</param>
		public PathInformation(string path, string folderSeparator)
		{
			if (string.IsNullOrEmpty(folderSeparator))
			{
				throw new ArgumentNullException(nameof(folderSeparator));
			}

			this.folderSeparator = folderSeparator;
			this.SetPath(path);
		}

		/// <summary>Initializes a new instance from a folder name and an item name</summary>
		/// <param name="folderName">Folder name, ending with the folder separator</param>
		/// <param name="itemName">Item name, empty for a folder</param>
		/// <param name="folderSeparator">Folder separator</param>
		public PathInformation(string folderName, string itemName, string folderSeparator)
		{
			if (folderName == null)
			{
				throw new ArgumentNullException(nameof(folderName));
			}

			if (string.IsNullOrEmpty(folderSeparator))
			{
				throw new ArgumentNullException(nameof(folderSeparator));
			}

			this.folderName = folderName;
			this.itemName = itemName ?? string.Empty;
			this.folderSeparator = folderSeparator;
		}

		/// <summary>Initializes a new instance as a copy of another</summary>
		/// <param name="path">Source path</param>
		public PathInformation(PathInformation path)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}

			this.folderName = path.folderName;
			this.itemName = path.itemName;
			this.folderSeparator = path.folderSeparator;
		}

		/// <summary>Gets the folder name, ending with the folder separator (empty if the path has no separator)</summary>
		public string FolderName
		{
			get { return this.folderName; }
		}

		/// <summary>Gets the item name (empty for a folder)</summary>
		public string ItemName
		{
			get { return this.itemName; }
		}

		/// <summary>Gets the folder separator</summary>
		public string FolderSeparator
		{
			get { return this.folderSeparator; }
		}

		/// <summary>Gets or sets the full path; a path set is split again into folder and item names</summary>
		public virtual string Path
		{
			get { return this.folderName + this.itemName; }
			set { this.SetPath(value); }
		}

		/// <summary>Gets a value indicating whether the path is an item</summary>
		public bool IsItem
		{
			get { return this.itemName.Length != 0; }
		}

		/// <summary>Gets a value indicating whether the path is a folder</summary>
		public bool IsFolder
		{
			get { return this.itemName.Length == 0; }
		}

		/// <summary>Gets the folder name normalised (see <see cref="NormaliseLocation"/>) followed by the item name</summary>
		public string NormalisedPath
		{
			get
			{
				if (this.normalisedPath == null)
				{
					this.normalisedPath = NormaliseLocation(this.folderName, this.folderSeparator) + this.itemName;
				}

				return this.normalisedPath;
			}
		}

		/// <summary>Removes one trailing folder separator, if there is one</summary>
		public static string TrimFolderSeparator(string location, string folderSeparator)
		{
			return HasTrailingFolderSeparator(location, folderSeparator)
				? location.Substring(0, location.Length - folderSeparator.Length)
				: location;
		}

		/// <summary>Adds a trailing folder separator, unless there is one</summary>
		public static string TrailFolderSeparator(string location, string folderSeparator)
		{
			return HasTrailingFolderSeparator(location, folderSeparator)
				? location
				: location + folderSeparator;
		}

		/// <summary>Checks whether the location ends with the folder separator</summary>
		public static bool HasTrailingFolderSeparator(string location, string folderSeparator)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			return location.EndsWith(folderSeparator, StringComparison.Ordinal);
		}

		/// <summary>Gets the last name of a location: the text after its last folder separator, or the whole location</summary>
		/// <remarks>A location ending with the separator gives an empty name; trim it first to get the folder's own name</remarks>
		public static string GetItemName(string location, string folderSeparator)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			int index = location.LastIndexOf(folderSeparator, StringComparison.Ordinal);
			return index < 0 ? location : location.Substring(index + folderSeparator.Length);
		}

		/// <summary>Builds the location of an item within a folder</summary>
		public static string CombineLocation(string folder, string item, string folderSeparator)
		{
			return TrailFolderSeparator(folder, folderSeparator) + item;
		}

		/// <summary>Builds the location of a sub-folder within a folder (with a trailing separator)</summary>
		public static string CombineFolder(string folder, string subfolder, string folderSeparator)
		{
			return TrailFolderSeparator(CombineLocation(folder, subfolder, folderSeparator), folderSeparator);
		}

		/// <summary>Normalises a folder location: no empty folder names, each name followed by one separator</summary>
		/// <remarks>"\\Mailbox\Inbox" with separator "\" gives "Mailbox\Inbox\"; a location with no names gives ""</remarks>
		public static string NormaliseLocation(string location, string folderSeparator)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			string[] names = location.Split(new[] { folderSeparator }, StringSplitOptions.RemoveEmptyEntries);
			return string.Concat(names.Select(name => name + folderSeparator));
		}

		/// <summary>Drops data that is built again on use, to conserve memory</summary>
		public virtual void Squash()
		{
			this.normalisedPath = null;
		}

		/// <summary>Gets the full path</summary>
		public override string ToString()
		{
			return this.Path;
		}

		/// <summary>Splits a full path into folder and item names at its last folder separator</summary>
		private void SetPath(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}

			int index = path.LastIndexOf(this.folderSeparator, StringComparison.Ordinal);
			int split = index < 0 ? 0 : index + this.folderSeparator.Length;
			this.folderName = path.Substring(0, split);
			this.itemName = path.Substring(split);
			this.normalisedPath = null;
		}
	}
}
