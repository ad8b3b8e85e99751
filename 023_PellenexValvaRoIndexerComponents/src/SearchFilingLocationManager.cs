using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Common.Registry;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;

namespace Pellenex.ValvaRo.Indexer.Components
{
	/// <summary>
	/// Adds a stored "used locations only" preference on top of the base manager and reports when
	/// the number of indexed locations changes.
	/// </summary>
	public class SearchFilingLocationManager<T> : FilingLocationManager<T> where T : SearchFilingLocation
	{
		public SearchFilingLocationManager(IDictionary<string, string> folderSeparators)
			: base(folderSeparators, false)
		{ }

		public event EventHandler<EventArgs> UsedLocationsOnlyChanged;

		public ReadOnlyCollection<T> IndexedLocations
		{
			get
			{
				//if enabled (default), return only used locations
				return this.UsedLocationsOnly ? this.UsedLocations : this.AllLocations;
			}
		}

		public bool UsedLocationsOnly
		{
			get { return this.usedLocationsOnly; }
			set { this.usedLocationsOnly = value; }
		}

		public override void Refresh()
		{
			base.Refresh();
			//check whether some other process has changed the flag since
			this.UpdateUsedLocationsOnlyFlag();
		}

		public override void RefreshFrom(ReadOnlyCollection<T> freshLocations)
		{
			base.RefreshFrom(freshLocations);
			//check whether some other process has changed the flag since
			this.UpdateUsedLocationsOnlyFlag();
		}

		protected void OnUsedLocationsOnlyChanged()
		{
			this.OnAnnounce(new Report(this, "Used locations only flag changed"));
			var local = this.UsedLocationsOnlyChanged;
			if (local != null) local(this, EventArgs.Empty);
		}

		protected override void OnRefreshStarting()
		{
			base.OnRefreshStarting();

			//set the scene for determining whether the number of indexed locations has changed
			this.previousIndexedLocationsCount = this.IndexedLocations.Count;
		}

		protected override void OnRefreshFinished()
		{
			try
			{
				//before the indexed locations are updated, check whether they have changed
				if (this.IndexedLocations.Count != this.previousIndexedLocationsCount) this.OnIndexedLocationsCountChanged();
			}
			finally
			{
				//base.OnRefreshFinished() follows the event
				base.OnRefreshFinished();
			}
		}

		protected void OnIndexedLocationsCountChanged()
		{
			this.OnAnnounce(new Report(this, "Number of indexed filing locations has changed"));
			var local = this.IndexedLocationsCountChanged;
			if (local != null) local(this, EventArgs.Empty);
		}

		public event EventHandler<EventArgs> IndexedLocationsCountChanged;

		/// <summary>
		/// The preference is read from settings each refresh, defaulting to true when absent.
		/// </summary>
		private static bool RebuildUsedLocationPreference()
		{
			using (var registry = new MirroredSettings())
			{
				return registry.ReadBoolean("SearchOnlyUsedLocations", true);
			}
		}

		private void UpdateUsedLocationsOnlyFlag()
		{
			bool old = this.UsedLocationsOnly;
			bool @new = SearchFilingLocationManager<T>.RebuildUsedLocationPreference();
			this.UsedLocationsOnly = @new;
			// Raised only on a real change, so repeated refreshes with the same setting stay
			// silent.
			if (@new != old) this.OnUsedLocationsOnlyChanged();
		}

		int previousIndexedLocationsCount;
		bool usedLocationsOnly;
	}
}
