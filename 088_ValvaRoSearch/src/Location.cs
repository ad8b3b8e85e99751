using System;
using System.ComponentModel;

namespace ValvaRo.Search
{
	/// <summary>Path of a folder or an item within a protocol ("File", "Outlook", "Sharepoint" ...)</summary>
	/// <remarks>Protocols and paths compare without regard to case.</remarks>
	[Serializable]
	public class Location : PathInformation, INotifyPropertyChanged, IComparable<Location>, IEquatable<Location>
	{
		/// <summary>Protocol, interned</summary>
		private string protocol;

		/// <summary>Initializes a new instance from a protocol and a full path</summary>
		public Location(string protocol, string path, string folderSeparator)
			: base(path, folderSeparator)
		{
			this.protocol = Intern(protocol);
		}

		/// <summary>Initializes a new instance from a protocol, folder name and item name</summary>
		public Location(string protocol, string folderName, string itemName, string folderSeparator)
			: base(folderName, itemName, folderSeparator)
		{
			this.protocol = Intern(protocol);
		}

		/// <summary>Initializes a new instance from a protocol and a path</summary>
		public Location(string protocol, PathInformation path)
			: base(path)
		{
			this.protocol = Intern(protocol);
		}

		/// <summary>Initializes a new instance as a copy of another</summary>
		public Location(Location location)
			: base(location)
		{
			this.protocol = location.protocol;
		}

		/// <summary>Occurs when a property value changes</summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Gets or sets the protocol</summary>
		public string Protocol
		{
			get
			{
				return this.protocol;
			}

			set
			{
				if (this.protocol != value)
				{
					this.protocol = Intern(value);
					this.OnPropertyChanged(nameof(this.Protocol));
				}
			}
		}

		/// <summary>Gets or sets the full path</summary>
		public override string Path
		{
			get
			{
				return base.Path;
			}

			set
			{
				if (base.Path != value)
				{
					base.Path = value;
					this.OnPropertyChanged(nameof(this.Path));
				}
			}
		}

		/// <summary>Checks whether the location has the given protocol</summary>
		public bool MatchProtocol(string protocol)
		{
			return string.Equals(this.protocol, protocol, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>As <see cref="MatchProtocol"/>, first checking for the same (interned) string instance</summary>
		public bool MatchProtocolInterned(string protocol)
		{
			return ReferenceEquals(this.protocol, protocol) || this.MatchProtocol(protocol);
		}

		/// <summary>Checks whether another location lies in the same folder of the same protocol</summary>
		public bool FolderEquals(Location other)
		{
			if (other is null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			return this.MatchProtocol(other.protocol) &&
				string.Equals(
					NormaliseLocation(this.FolderName, this.FolderSeparator),
					NormaliseLocation(other.FolderName, other.FolderSeparator),
					StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Orders by protocol, then path</summary>
		public virtual int CompareTo(Location other)
		{
			if (other is null)
			{
				return 1;
			}

			int result = string.Compare(this.protocol, other.protocol, StringComparison.OrdinalIgnoreCase);
			return result != 0 ? result : string.Compare(this.RawPath, other.RawPath, StringComparison.OrdinalIgnoreCase);
		}

		public virtual bool Equals(Location other)
		{
			if (other is null)
			{
				return false;
			}

			return ReferenceEquals(this, other) ||
				(this.MatchProtocol(other.protocol) && string.Equals(this.RawPath, other.RawPath, StringComparison.OrdinalIgnoreCase));
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as Location);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.protocol) ^
				StringComparer.OrdinalIgnoreCase.GetHashCode(this.RawPath);
		}

		/// <summary>Checks whether the updated instance has another protocol or path</summary>
		public virtual bool HasMajorChange(Location updated)
		{
			if (updated is null)
			{
				throw new ArgumentNullException(nameof(updated));
			}

			return !this.MatchProtocol(updated.protocol) ||
				!string.Equals(this.RawPath, updated.RawPath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Checks whether the path of the updated instance differs in case only</summary>
		public virtual bool HasMinorChange(PathInformation updated)
		{
			if (updated is null)
			{
				throw new ArgumentNullException(nameof(updated));
			}

			string updatedPath = updated.FolderName + updated.ItemName;
			return this.RawPath != updatedPath && string.Equals(this.RawPath, updatedPath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Takes the protocol and path of the source</summary>
		public void UpdateFrom(Location source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			this.Protocol = source.protocol;
			this.Path = source.RawPath;
		}

		/// <summary>Gets "protocol:path"</summary>
		public override string ToString()
		{
			return this.protocol + ":" + this.Path;
		}

		/// <summary>Raises <see cref="PropertyChanged"/></summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>Gets the path as held, whatever a derived class shows as <see cref="Path"/></summary>
		private string RawPath
		{
			get { return this.FolderName + this.ItemName; }
		}

		private static string Intern(string protocol)
		{
			if (protocol == null)
			{
				throw new ArgumentNullException(nameof(protocol));
			}

			return string.Intern(protocol);
		}
	}
}
