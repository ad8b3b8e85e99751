using System;
using System.ComponentModel;

using ValvaRo.Search;

namespace Pellenex.ValvaRo.Locations
{
	/// <summary>Fast-filing location with optional description</summary>
	/// <remarks>Immutable definition with immutable protocol, path and separator strings</remarks>
	[Serializable]
	public class FilingLocation : Location, INotifyPropertyChanged
	{
		/// <summary>Unique location identifier</summary>
		private readonly string guid;

		/// <summary>Calculated hash code of the specified string</summary>
		private readonly int hash;

		/// <summary>Is a Qeep Archive location</summary>
		private readonly bool qeep;

		/// <summary>Current sequence number</summary>
		private long sequence;

		/// <summary>Description</summary>
		private string description;

		/// <summary>Last used (UTC)</summary>
		private DateTime? lastUsedTime;

		/// <summary>Collection path</summary>
		private string collectionPath;

		/// <summary>Collection protocol</summary>
		private string collectionProtocol;

		/// <summary>Initializes a new instance of the <see cref="FilingLocation"/> class</summary>
		/// <param name="guid">Unique location identifier</param>
		/// <param name="sequence">Current sequence number</param>
		/// <param name="description">Description</param>
		/// <param name="protocol">Protocol</param>
		/// <param name="path">Location path</param>
		/// <param name="folderSeparator">Folder separator at this location</param>
		/// <param name="lastUsedTime">Time when last used</param>
		/// <param name="collectionPath">The collection path</param>
		/// <param name="collectionProtocol">The collection protocol</param>
		public FilingLocation(
			string guid,
			long sequence,
			string collectionPath,
			string description,
			string protocol,
			string path,
			string folderSeparator,
			DateTime? lastUsedTime,
			string collectionProtocol = "")
			: this(
				new Location(protocol, path, folderSeparator),
				guid,
				sequence,
				collectionPath,
				description,
				lastUsedTime,
				collectionProtocol)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="FilingLocation"/> class</summary>
		/// <param name="location">Source location</param>
		public FilingLocation(FilingLocation location)
			: this(
				location,
				location.guid,
				location.sequence,
				location.collectionPath,
				location.description,
				location.lastUsedTime,
				location.collectionProtocol)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="FilingLocation"/> class</summary>
		/// <param name="location">Location</param>
		/// <param name="guid">Unique location identifier</param>
		/// <param name="sequence">Current sequence number</param>
		/// <param name="description">Description</param>
		/// <param name="collectionPath">The collection path</param>
		/// <param name="lastUsedTime">Time when last used</param>
		/// <param name="collectionProtocol">The collection protocol</param>
		public FilingLocation(
			Location location,
			string guid,
			long sequence,
			string collectionPath,
			string description,
			DateTime? lastUsedTime,
			string collectionProtocol = "")
			: base(location)
		{
			// Whitespace-only identifiers are rejected as well as null and empty ones, since
			// equality and store operations depend entirely on the identifier.
			if (string.IsNullOrWhiteSpace(guid))
			{
				throw new ArgumentNullException(nameof(guid));
			}

			// IsFolder is read from the base already built from the location, so this check runs
			// after base construction; a non-folder location is rejected here.
			if (!this.IsFolder)
			{
				throw new ArgumentOutOfRangeException(nameof(location), location, "Location must be a folder");
			}

			// Initialize all read-only members
			this.guid = guid;
			// The hash is fixed at construction from the identifier alone, so equality and hashing
			// stay stable while the mutable members change. This keeps instances usable as
			// dictionary or set keys.
			this.hash = guid.GetHashCode();
			// Worked out once from the identifier, which never changes, so Qeep cannot go stale.
			this.qeep = ValvaRo.StoresDb.Stores.IsQeepGuid(guid);

			// And primary changeable members
			this.sequence = sequence;
			this.description = description;
			this.lastUsedTime = lastUsedTime;
			this.collectionPath = collectionPath;
			this.collectionProtocol = collectionProtocol;
		}

		/// <summary>Gets unique location identifier (guid)</summary>
		public virtual string Guid
		{
			get { return this.guid; }
		}

		/// <summary>Gets a value indicating whether is a Qeep Archive location</summary>
		public virtual bool Qeep
		{
			get { return this.qeep; }
		}

		/// <summary>Gets or sets sequence number</summary>
		public virtual long Sequence
		{
			get
			{
				return this.sequence;
			}

			set
			{
				if (this.sequence != value)
				{
					this.sequence = value;
					this.OnPropertyChanged(nameof(this.Sequence));
				}
			}
		}

		/// <summary>Gets or sets description</summary>
		public virtual string Description
		{
			get
			{
				return this.description;
			}

			set
			{
				if (this.description != value)
				{
					this.description = value;
					this.OnPropertyChanged(nameof(this.Description));
				}
			}
		}

		/// <summary>Gets or sets last use (UTC), if known</summary>
		public virtual DateTime? LastUsedTime
		{
			get
			{
				return this.lastUsedTime;
			}

			set
			{
				if (this.lastUsedTime != value)
				{
					if (value != null)
					{
						// Only UTC values are accepted, so stored times compare consistently; null
						// means never used. The check runs only when the value changes, so
						// assigning the current value again never throws.
						if (value.Value.Kind != DateTimeKind.Utc)
						{
							throw new ArgumentOutOfRangeException(nameof(value), value.Value, "Non-UTC date/time passed");
						}
					}

					this.lastUsedTime = value;
					this.OnPropertyChanged(nameof(this.LastUsedTime));
				}
			}
		}

		/// <summary>Gets a value indicating whether true if the location has a last used time</summary>
		public virtual bool Used
		{
			get { return this.LastUsedTime != null; }
		}

		/// <summary>Gets a value indicating whether true if the location has a not last used time (never used)</summary>
		public virtual bool Unused
		{
			get { return this.LastUsedTime == null; }
		}

		/// <summary>Gets the collection identifier</summary>
		public virtual string Collection
		{
			get
			{
				// Only a path ending in ".mmcollection" (any case) is reduced to a name; otherwise
				// the raw path is returned as the identifier. A null collection path throws here,
				// so the constructors expect a non-null value.
				if (this.collectionPath.EndsWith(".mmcollection", StringComparison.OrdinalIgnoreCase))
				{
					var elements = this.collectionPath.Split(new[] { "/", "\\" }, StringSplitOptions.None);

					// Both separators are split on, so "a\b/Work.mmcollection" gives
					// "Work.mmcollection". A path with no separator yields a single element, the
					// whole path.
					var withExt = elements[elements.Length - 1];

					// LastIndexOf strips only the final extension: "Work.mmcollection" becomes
					// "Work". The match is case-insensitive, matching the EndsWith test above.
					return withExt.Substring(0, withExt.LastIndexOf(".mmcollection", StringComparison.OrdinalIgnoreCase));
				}
				else
				{
					return collectionPath;
				}
			}
		}

		/// <summary>Gets or sets the collection path</summary>
		public virtual string CollectionPath
		{
			get
			{
				return this.collectionPath;
			}

			set
			{
				if (this.collectionPath != value)
				{
					this.collectionPath = value;
					this.OnPropertyChanged(nameof(this.CollectionPath));
				}
			}
		}

		/// <summary>Gets or sets the collection protocol</summary>
		public virtual string CollectionProtocol
		{
			get
			{
				return this.collectionProtocol;
			}

			set
			{
				if (this.collectionProtocol != value)
				{
					this.collectionProtocol = value;
					this.OnPropertyChanged(nameof(this.CollectionProtocol));
				}
			}
		}

		/// <summary>Gets a formatted path</summary>
		public virtual string DisplayPath
		{
			get
			{
				try
				{
					// The path is tried as "protocol:path"; any failure or null result falls back
					// to the raw path, so this getter never throws from the lookup.
					var location = Common.Utilities.JsonLocation.GetLocationFromPath(this.Protocol + ":" + this.Path);

					if (location != null)
					{
						return location.GetFullPath();
					}
				}
				catch (Exception)
				{
				}

				return this.Path;
			}
		}

		/// <summary>Compares two locations</summary>
		/// <param name="left">Left operand</param>
		/// <param name="right">Right operand</param>
		/// <returns>Result of comparison</returns>
		public static int Compare(Location left, Location right)
		{
			if (left == null)
			{
				throw new ArgumentNullException(nameof(left));
			}

			if (right == null)
			{
				throw new ArgumentNullException(nameof(right));
			}

			return left.CompareTo(right);
		}

		/// <summary>Checks whether the left condition is equal to the right</summary>
		/// <param name="left">Left operand</param>
		/// <param name="right">Right operand</param>
		/// <returns>If left is equal to right, true; otherwise, false</returns>
		public static bool operator ==(FilingLocation left, FilingLocation right)
		{
			// Covers both null and the same instance, so the null test below only sees the case
			// where exactly one side is null.
			if (ReferenceEquals(left, right))
			{
				return true;
			}

			if ((left is null) || (right is null))
			{
				return false;
			}

			return left.Equals(right);
		}

		/// <summary>Checks whether the left location is not equal to the right</summary>
		/// <param name="left">Left operand</param>
		/// <param name="right">Right operand</param>
		/// <returns>If left is not equal right, true; otherwise, false</returns>
		public static bool operator !=(FilingLocation left, FilingLocation right)
		{
			return !(left == right);
		}

		/// <summary>Checks whether the left condition is less then the right</summary>
		/// <param name="left">Left operand</param>
		/// <param name="right">Right operand</param>
		/// <returns>If left is less than right, true; otherwise, false</returns>
		public static bool operator <(FilingLocation left, FilingLocation right)
		{
			if (left is null)
			{
				throw new ArgumentNullException(nameof(left));
			}

			if (right is null)
			{
				throw new ArgumentNullException(nameof(right));
			}

			// Ordering uses the inherited CompareTo, which may order differently from equality,
			// since equality uses the identifier alone.
			return left.CompareTo(right) < 0;
		}

		/// <summary>Checks whether the left condition is more than the right</summary>
		/// <param name="left">Left operand</param>
		/// <param name="right">Right operand</param>
		/// <returns>If left is more than right, true; otherwise, false</returns>
		public static bool operator >(FilingLocation left, FilingLocation right)
		{
			if (left is null)
			{
				throw new ArgumentNullException(nameof(left));
			}

			if (right is null)
			{
				throw new ArgumentNullException(nameof(right));
			}

			return left.CompareTo(right) > 0;
		}

		/// <summary>Pin the store</summary>
		public void Pin()
		{
			// Each call opens and disposes its own store database connection, so these methods
			// touch the database directly and never change this instance's fields.
			using (var stores = new ValvaRo.StoresDb.Stores())
			{
				stores.PinStore(this.Guid);
			}
		}

		/// <summary>Unpin the store</summary>
		public void Unpin()
		{
			using (var stores = new ValvaRo.StoresDb.Stores())
			{
				stores.UnpinStore(this.Guid);
			}
		}

		/// <summary>Mark the store as recently used</summary>
		public void Touch()
		{
			using (var stores = new ValvaRo.StoresDb.Stores())
			{
				stores.UpdateStoreUsage(this.Guid);
			}
		}

		/// <summary>Checks whether another location is equal to this</summary>
		/// <param name="other">Location</param>
		/// <returns>If other is this, or not null with a matching unique identifier, return true; otherwise, false</returns>
		public virtual bool Equals(FilingLocation other)
		{
			// Non-null
			if (other is null)
			{
				return false;
			}

			// This
			if (ReferenceEquals(other, this))
			{
				return true;
			}

			// Fast hash code mismatch check
			if (this.hash != other.hash)
			{
				return false;
			}

			// Reached only when the hashes match; the ordinal string comparison settles hash
			// collisions between different identifiers.
			return this.Guid.Equals(other.Guid);
		}

		/// <summary>Checks whether another object is equal to this</summary>
		/// <param name="obj">Object</param>
		/// <returns>If other is not null and not this, and of the same type with matching properties, return true; otherwise, false</returns>
		public override bool Equals(object obj)
		{
			// Non-null
			if (obj is null)
			{
				return false;
			}

			// This
			if (ReferenceEquals(obj, this))
			{
				return true;
			}

			// Same type
			if (this.GetType() != obj.GetType())
			{
				return false;
			}

			return this.Equals((FilingLocation)obj);
		}

		/// <summary>Gets hash code for this instance</summary>
		/// <returns>Hash code for this instance</returns>
		public override int GetHashCode()
		{
			return this.hash;
		}

		/// <summary>Update instance from a source</summary>
		/// <param name="source">Source data</param>
		public void UpdateFrom(FilingLocation source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			// Update inherited
			base.UpdateFrom(source);

			// Sequence, description, last used and collection path
			this.Sequence = source.Sequence;
			this.Description = source.Description;
			this.LastUsedTime = source.LastUsedTime;
			this.CollectionPath = source.CollectionPath;
		}

		/// <summary>Checks to see if the changes from this object to the updated one are major</summary>
		/// <param name="updated">Updated instance</param>
		/// <returns>True if the changes from this object make major changes to the updated one</returns>
		public virtual bool HasMajorChange(FilingLocation updated)
		{
			if (updated is null)
			{
				throw new ArgumentNullException(nameof(updated));
			}

			// Take inherited check into account
			return base.HasMajorChange(updated) || this.Used != updated.Used;
		}

		/// <summary>Checks to see if the changes from this object to the updated one are minor</summary>
		/// <param name="updated">Updated instance</param>
		/// <returns>True if the changes from this object make minor changes to the updated one</returns>
		public virtual bool HasMinorChange(FilingLocation updated)
		{
			if (updated is null)
			{
				throw new ArgumentNullException(nameof(updated));
			}

			// Take inherited check into account
			return base.HasMinorChange((PathInformation)updated) ||
				this.Sequence != updated.Sequence ||
				this.Description != updated.Description ||
				this.LastUsedTime != updated.LastUsedTime ||
				this.CollectionPath != updated.CollectionPath;
		}

		/// <summary>Called when a property changes a notify event needs to be raised</summary>
		/// <param name="propertyName">Name of the property</param>
		protected override void OnPropertyChanged(string propertyName)
		{
			// Notify about base
			base.OnPropertyChanged(propertyName);

			// Raise dependent notifications after the base one: LastUsedTime drives Used and
			// Unused, and CollectionPath drives Collection. The derived names match neither case,
			// so the recursion stops after one level.
			switch (propertyName)
			{
				case nameof(this.LastUsedTime):
					this.OnPropertyChanged(nameof(this.Used));
					this.OnPropertyChanged(nameof(this.Unused));
					break;

				case nameof(this.CollectionPath):
					this.OnPropertyChanged(nameof(this.Collection));
					break;
			}
		}
	}
}
