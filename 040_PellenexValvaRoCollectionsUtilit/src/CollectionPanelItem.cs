using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Pellenex.ValvaRo.Collections.Utilities.IO;

namespace Pellenex.ValvaRo.Collections.Utilities
{
	/// <summary>
	/// One collection of the collections panel: a row of the Collections table in mmStores.db.
	/// </summary>
	public class CollectionPanelItem : CollectionItem
	{
		/// <summary>
		/// Stored type names that differ from the member name.
		/// </summary>
		private static readonly Dictionary<string, CollectionType> StoredNames = new Dictionary<string, CollectionType>(StringComparer.OrdinalIgnoreCase)
		{
			{ "endesign", CollectionType.qeep }
		};

		private string type = string.Empty;
		private CollectionType collectionType = CollectionType.Unknown;
		private CollectionStatus isAvailable = CollectionStatus.Unknown;
		private bool isON = true;
		private DateTime lastModifiedTime;

		/// <summary>
		/// The collectionId of its row; 0 until the row is saved.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// The name of the collection's type. A stored name that is no CollectionType is kept as it
		/// is, with CollectionType Unknown.
		/// </summary>
		public string Type
		{
			get { return this.collectionType == CollectionType.Unknown ? this.type : this.collectionType.ToString(); }
			set
			{
				this.type = value ?? string.Empty;
				CollectionType parsed;
				if (!StoredNames.TryGetValue(this.type, out parsed) && !Enum.TryParse(this.type, true, out parsed))
				{
					parsed = CollectionType.Unknown;
				}

				this.collectionType = parsed;
				this.RaisePropertyChanged("Type");
				this.RaisePropertyChanged("CollectionType");
			}
		}

		public CollectionType CollectionType
		{
			get { return this.collectionType; }
		}

		/// <summary>
		/// The type as the Collections table stores it.
		/// </summary>
		internal string StoredType
		{
			get
			{
				switch (this.collectionType)
				{
					case CollectionType.Unknown:
						return this.type;
					case CollectionType.standard:
						return "standard";
					case CollectionType.qeep:
						return "endesign";
					case CollectionType.sharepointcollection:
						return "sharepointcollection";
					case CollectionType.viewpointcollection:
						return "viewpointcollection";
					case CollectionType.autodiscovery:
						return "autodiscovery";
					default:
						return this.collectionType.ToString();
				}
			}
		}

		/// <summary>
		/// The collection's name: its file name without the .mmcollection extension, or the "name"
		/// of a JSON (auto-discovered) path.
		/// </summary>
		public string Collection
		{
			get
			{
				string trimmed = this.Path.Trim();

				if (trimmed.StartsWith("{") && trimmed.EndsWith("}"))
				{
					return JToken.Parse(trimmed)["name"]?.ToString() ?? trimmed;
				}

				string name = trimmed.Substring(trimmed.LastIndexOfAny(new[] { '/', '\\' }) + 1);
				return name.EndsWith(".mmcollection", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - ".mmcollection".Length) : name;
			}
		}

		public CollectionStatus IsAvailable
		{
			get { return this.isAvailable; }
			set
			{
				this.isAvailable = value;
				this.RaisePropertyChanged("IsAvailable");
			}
		}

		/// <summary>
		/// Whether the collection is loaded (its row is not "unloaded").
		/// </summary>
		public bool IsON
		{
			get { return this.isON; }
			set
			{
				this.isON = value;
				this.RaisePropertyChanged("IsON");
				this.RaisePropertyChanged("LoadStatus");
			}
		}

		/// <summary>
		/// "loaded" or "unloaded".
		/// </summary>
		public string LoadStatus
		{
			get { return this.isON ? "loaded" : "unloaded"; }
		}

		/// <summary>
		/// The row's hidden flag, kept as read.
		/// </summary>
		internal bool IsHidden { get; set; }

		/// <summary>
		/// Whether the item was read from the database.
		/// </summary>
		public bool IsDatabaseItem { get; set; }

		/// <summary>
		/// Whether the collections editor can open it: a collection file on a folder, in SharePoint
		/// or in ViewPoint.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return this.collectionType == CollectionType.standard
					|| this.collectionType == CollectionType.sharepointcollection
					|| this.collectionType == CollectionType.viewpointcollection;
			}
		}

		public DateTime LastModifiedTime
		{
			get { return this.lastModifiedTime; }
			set
			{
				this.lastModifiedTime = value;
				this.RaisePropertyChanged("LastModifiedTime");
			}
		}
	}
}
