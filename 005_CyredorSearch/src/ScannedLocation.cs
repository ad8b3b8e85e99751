/*
 * Extends Location with the time an item was last updated, its size and optional identifiers
 * (scanned item id, document id, parent folder id, URL). Every constructor first copies the given
 * Location through the base constructor, stores the extra values and then throws if the location
 * is not an item. Instances order by LastUpdated first and fall back to the Location comparison on
 * a tie. Equality and hash codes come from Location, so two instances that differ only in the
 * added values compare equal.
 */
namespace Cyredor.Search
{
    using ValvaRo.Search;
    using System;

    [Serializable]
    public class ScannedLocation : Location, IComparable<ScannedLocation>, IEquatable<ScannedLocation>
    {
        private DateTime m_lastUpdated;
        private long m_size;
        private Guid m_ScannedItemId;
        private long m_DocumentId;
        private long m_ParentFolderId;
        private string m_Url;

        /// <summary>
        /// The lastUpdated argument goes straight into the field, so the UTC check in the
        /// LastUpdated setter does not apply here.
        /// </summary>
        public ScannedLocation(Location location, DateTime lastUpdated, long size, long documentId, long parentFolderId, string url) : base(location)
        {
            this.m_lastUpdated = lastUpdated;
            this.m_size = size;
            this.m_DocumentId = documentId;
            this.m_ParentFolderId = parentFolderId;
            this.m_Url = url;
            // This check runs only after base(location) has copied the location, because IsItem is
            // read from the base state.
            if (!base.IsItem)
            {
                throw new ArgumentOutOfRangeException("location", location, "Location must be an item");
            }
        }

        public ScannedLocation(Location location, DateTime lastUpdated, long size, long documentId, long parentFolderId) : base(location)
        {
            this.m_lastUpdated = lastUpdated;
            this.m_size = size;
            this.m_DocumentId = documentId;
            this.m_ParentFolderId = parentFolderId;
            if (!base.IsItem)
            {
                throw new ArgumentOutOfRangeException("location", location, "Location must be an item");
            }
        }

        public ScannedLocation(Location location, DateTime lastUpdated, long size, Guid scannedItemId) : base(location)
        {
            this.m_lastUpdated = lastUpdated;
            this.m_size = size;
            this.m_ScannedItemId = scannedItemId;
            if (!base.IsItem)
            {
                throw new ArgumentOutOfRangeException("location", location, "Location must be an item");
            }
        }

        public ScannedLocation(Location location, DateTime lastUpdated, long size) : base(location)
        {
            this.m_lastUpdated = lastUpdated;
            this.m_size = size;
            if (!base.IsItem)
            {
                throw new ArgumentOutOfRangeException("location", location, "Location must be an item");
            }
        }

        /// <summary>
        /// A null argument returns 1, so null sorts before any instance. For example, two items
        /// with equal LastUpdated fall through to base.CompareTo, which orders them by location.
        /// </summary>
        public virtual int CompareTo(ScannedLocation other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return 1;
            }
            if (object.ReferenceEquals(other, this))
            {
                return 0;
            }
            int num = this.LastUpdated.CompareTo(other.LastUpdated);
            if (num == 0)
            {
                num = base.CompareTo(other);
            }
            return num;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public virtual bool Equals(ScannedLocation other)
        {
            return base.Equals(other);
        }

        /// <summary>
        /// If both are null, ReferenceEquals returns true. If only one is null, the result is false
        /// without calling Equals.
        /// </summary>
        public static bool operator ==(ScannedLocation left, ScannedLocation right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }
            if (((object)left != null) && ((object)right != null))
            {
                return left.Equals(right);
            }
            return false;
        }

        public static bool operator !=(ScannedLocation left, ScannedLocation right)
        {
            return !(left == right);
        }

        /// <summary>
        /// This calls left.CompareTo, so left must not be null. A null right is allowed and makes
        /// the result false.
        /// </summary>
        public static bool operator <(ScannedLocation left, ScannedLocation right)
        {
            return (left.CompareTo(right) < 0);
        }

        public static bool operator >(ScannedLocation left, ScannedLocation right)
        {
            return (left.CompareTo(right) > 0);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public DateTime LastUpdated
        {
            get
            {
                return this.m_lastUpdated;
            }
            set
            {
                // Values whose Kind is Local or Unspecified are rejected; only DateTimeKind.Utc is
                // stored.
                if (DateTimeKind.Utc != value.Kind)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Non-UTC date/time passed");
                }
                this.m_lastUpdated = value;
            }
        }

        public long Size
        {
            get
            {
                return this.m_size;
            }
            set
            {
                this.m_size = value;
            }
        }

        /// <summary>
        /// This has no setter and is assigned only by the constructor that takes a Guid.
        /// </summary>
        public Guid ScanItemId
        {
            get
            {
				return this.m_ScannedItemId;                   
            }
        }


        /// <summary>
        /// The first two constructors set this; the others leave it at 0 until the setter is
        /// called.
        /// </summary>
        public long DocumentId
        {
            get => this.m_DocumentId;
            set => this.m_DocumentId = value;
        }

        public long ParentFolderId
        {
            get => this.m_ParentFolderId;
            set => this.m_ParentFolderId = value;
        }

        /// <summary>
        /// Only the six-argument constructor sets this; otherwise it stays null until assigned.
        /// </summary>
        public string Url
        {
            get => this.m_Url;
            set => this.m_Url = value;
        }

        public ValvaRo.CentralMetadataStore.Models.IndexDocument IndexDocument { get; set; }
    }
}
