/*
 * Wraps a filing location with two UI flags, Selected and Visible, plus a description string that
 * is built once and used for text filtering. The first two constructors start with both flags
 * false. The copy constructor copies the flags and the built string. Filter sets Visible by
 * testing every search term against that string.
 */
using System;
using System.Globalization;

using Cyredor.Search;

using Pellenex.ValvaRo.Indexer.Components;
using Pellenex.ValvaRo.Locations;

namespace MmSearch
{
    /// <summary>Represents a protocol location.</summary>
    public sealed class Location : SearchFilingLocation
    {
        /// <summary>
        /// Holds "Description__Collection__Path", for example "Plans__Site A__C:\plans". It is
        /// built in the constructor and is not rebuilt afterwards.
        /// </summary>
        private readonly string joinedDescription;
        private bool selected;
        private bool visible;

        public Location(FilingLocation location)
            : base(location)
        {
            this.selected = false;
            this.visible = false;

            this.joinedDescription = this.BuildJoinedDescription();
        }

        public Location(SearchFilingLocation location)
            : base(location)
        {
            this.selected = false;
            this.visible = false;

            this.joinedDescription = this.BuildJoinedDescription();
        }

        public Location(Location location)
            : base(location)
        {
            this.selected = location.selected;
            this.visible = location.visible;
            this.joinedDescription = location.joinedDescription;
        }

        public bool Selected
        {
            get
            {
                return this.selected;
            }

            set
            {
                this.selected = value;
            }
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                this.visible = value;
            }
        }

        public DateTime? LastUsedTimeLocal
        {
            get
            {
                // A null LastUsedTime stays null; any other value is converted from UTC by
                // Metadata.UtcToLocalTime.
                return this.LastUsedTime == null ? (DateTime?)null : Metadata.UtcToLocalTime(this.LastUsedTime.Value);
            }
        }

        private static char[] FilterSeparators
        {
            get
            {
                // A new array is built on every read.
                return new[]
                    {
                        ' ',
                        '\t'
                    };
            }
        }

        /// <summary>
        /// Visible is set only when every space- or tab-separated term occurs in the joined
        /// description, ignoring case. Against "Plans__Site A__C:\plans", "site plans" gives 2 of 2
        /// matches, so Visible is true, while "site xyz" gives 1 of 2, so it is false. Empty or
        /// blank text yields zero terms, 0 == 0, so Visible is true. A null argument throws when
        /// Split is called.
        /// </summary>
        public void Filter(string filterText)
        {
            string[] filters = filterText.Split(FilterSeparators, StringSplitOptions.RemoveEmptyEntries);
            string description = this.joinedDescription;
            int filterMatches = 0;
            foreach (string filter in filters)
            {
                if (description.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    filterMatches++;
                }
            }

            this.Visible = filterMatches == filters.Length;
        }

        public void UpdateFrom(Location source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // The base class updates its fields first, then this class copies the two flags; the
            // joined description is left unchanged.
            base.UpdateFrom(source);
            this.Selected = source.Selected;
            this.Visible = source.Visible;
        }

        private string BuildJoinedDescription()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}__{1}__{2}",
                this.Description,
                this.Collection,
                this.Path);
        }
    }
}
