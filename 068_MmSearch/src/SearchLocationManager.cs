/*
 * Keeps the searchable locations of the base manager and tracks which of them are selected and
 * visible, with sorting, text filtering and selection helpers for the UI. The selection methods
 * raise SelectionChanged through OnIndexedLocationChanged, which marks SelectionChanging while
 * handlers run. Around each base refresh, the starting handler records whether all indexed
 * locations were selected or visible. The finished handler then reapplies that state to every
 * indexed location, so locations present after the refresh join an all-selected or all-visible
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Pellenex.ValvaRo.Indexer.Components;

namespace MmSearch
{
  public sealed class SearchLocationManager : SearchFilingLocationManager<Location>
  {
    public SearchLocationManager(IDictionary<string, string> folderSeparators)
      : base(folderSeparators)
    {
      RefreshStarting += SearchLocationManager_RefreshStarting;
      RefreshFinished += SearchLocationManager_RefreshFinished;
    }

    public event EventHandler<EventArgs> SelectionChanged;

    /// <summary>
    /// These are lazy queries: each enumeration rereads Selected or Visible, so the results follow
    /// later changes.
    /// </summary>
    public IEnumerable<Location> SelectedIndexedLocations
    {
      get { return IndexedLocations.Where(location => location.Selected); }
    }

    public IEnumerable<Location> VisibleIndexedLocations
    {
      get { return IndexedLocations.Where(location => location.Visible); }
    }

    public IEnumerable<Location> VisibleAllLocations
    {
      get { return AllLocations.Where(location => location.Visible); }
    }

    /// <summary>
    /// Each location applies the filter text to itself; the manager keeps no filter state of its
    /// own.
    /// </summary>
    public static void FilterWith(string filterText, IEnumerable<Location> locations)
    {
      foreach (Location location in locations ) location.Filter(filterText);
    }

    public Location GetFilingLocation(Cyredor.Search.Metadata email)
    {
      return GetFilingLocation(email.Protocol, email.FolderName);
    }

    public void Sort(string propertyName, SortOrder order)
    {
      var sorter = new PropertySort<Location>(propertyName, order);
      var sortedLocations = sorter.Sort(AllLocations).ToList();
      ReplaceLocations(sortedLocations);
    }

    /// <summary>
    /// Sorting by the same property again toggles the order, while a new property starts ascending;
    /// Sort(Name), Sort(Name), Sort(Size) gives ascending, then descending, then ascending.
    /// </summary>
    public void Sort(string propertyName)
    {
      if (SortPropertyName != propertyName)
      {
        SortPropertyName = propertyName;
        CurrentSortOrder = SortOrder.Ascending;
      }
      else if (CurrentSortOrder == SortOrder.Ascending)
      {
        CurrentSortOrder = SortOrder.Descending;
      }
      else
      {
        CurrentSortOrder = SortOrder.Ascending;
      }
      Sort(SortPropertyName, CurrentSortOrder);
    }
    
    public void FilterIndexedWith(string filterText)
    {
      FilterWith(filterText, IndexedLocations);
    }

    public void FilterAllWith(string filterText)
    {
      FilterWith(filterText, AllLocations);
    }

    public void FilterProjectWiseLocationsIfDisabled()
    {
      //F042814 Remove Pw locations if Pw indexing is disabled
      if (!Common.Registry.UserSettings.AllowProjectWiseIndexing)
      {
        foreach (Location location in AllLocations)
        {
          if (location.Protocol.ToLower() == "pw")
          {
            location.Visible = false;
          }
        }
      }
    }

    /// <summary>
    /// Locations not in the set are deselected, so this replaces the whole selection; the set's own
    /// equality decides membership.
    /// </summary>
    public void SelectIndexedLocations(ISet<Location> selected)
    {
      if (selected == null) throw new ArgumentNullException("selected");
      foreach (Location item in IndexedLocations) item.Selected = selected.Contains(item);
      OnIndexedLocationChanged();
    }

    public void SelectIndexedLocation(string guid)
    {
      if (guid == null) throw new ArgumentNullException("selected");

      // Guids compare case-insensitively, and only the first match is selected; when nothing
      // matches, the selection is unchanged and the user gets a warning.
      var matches = IndexedLocations.Where(item => guid.Equals(item.Guid, StringComparison.OrdinalIgnoreCase));

      if (matches.Count() > 0)
      {
        var location = matches.First();
        var matchList = new HashSet<Location> { location };
        SelectIndexedLocations(matchList);
      }
      else
      {
        //There can be cases , when the selected location that is stored in registry becomes invalid eg : Removed from datamanager
        //This message (not so elegant) is shown to inform the user about that situation
        Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show(
          "Location could not be selected as it is invalid", "ValvaRo",
          Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Warning);
      }
    }

    public void SelectIndexedLocation(Location selected)
    {
      if (selected == null) throw new ArgumentNullException("selected");
      var matchList = new HashSet<Location> {selected};
      SelectIndexedLocations(matchList);
    }

    public void SelectAllVisibleIndexedLocations()
    {
      var selected = new HashSet<Location>(VisibleIndexedLocations);
      SelectIndexedLocations(selected);
    }

    public void SelectAllIndexedLocations()
    {
      // All is used only to visit every item: the assignment yields true, so it never stops early.
      IndexedLocations.All(location => location.Selected = true);
      OnIndexedLocationChanged();
    }

    public void OnIndexedLocationChanged()
    {
      var selectionChanged = SelectionChanged;
      if (selectionChanged != null)
      {
        // The flag stays set for the whole run of the handlers and is cleared in finally even if
        // one of them throws; it is set only when there is a subscriber.
        selectionChanging = true;
        try
        {
          selectionChanged(this, EventArgs.Empty);
        }
        finally
        {
          selectionChanging = false;
        }
      }
    }

    private void SearchLocationManager_RefreshStarting(object sender, EventArgs e)
    {
      int numLocations = IndexedLocations.Count;
      // With no indexed locations, the all-selected test is trivially true, so it is used only
      // when AllSelectedInitially asks for everything to start selected; otherwise the earlier
      // value, false at first, is kept.
      bool alwaysDecide = (numLocations == 0);

      if ((alwaysDecide && AllSelectedInitially) || (!alwaysDecide))
      {
        allSelected = SelectedIndexedLocations.Count() == numLocations;
      }

      if ((alwaysDecide && allVisibleInitially) || (!alwaysDecide))
      {
        allVisible = VisibleIndexedLocations.Count() == numLocations;
      }
    }

    private void SearchLocationManager_RefreshFinished(object sender, EventArgs e)
    {
      // Only locations that differ are changed, and a false flag changes nothing.
      foreach (Location location in IndexedLocations)
      {
        if (allVisible && (!location.Visible)) location.Visible = true;
        if (allSelected && (!location.Selected)) location.Selected = true;
      }
    }

    private string sortPropertyName;

    public string SortPropertyName
    {
      get { return sortPropertyName; }
      set { sortPropertyName = value; }
    }

    private SortOrder currentSortOrder;
    
    public SortOrder CurrentSortOrder
    {
      get { return currentSortOrder; }
      set { currentSortOrder = value; }
    }

    private bool selectionChanging;

    public bool SelectionChanging
    {
      get { return selectionChanging; }
    }

    /// <summary>
    /// A snapshot taken by the refresh-start handler and used by the refresh-finished handler.
    /// </summary>
    bool allSelected;
    bool allVisible;

    private bool allSelectedInitially;

    public bool AllSelectedInitially
    {
      get { return allSelectedInitially; }
      set { allSelectedInitially = value; }
    }

    private bool allVisibleInitially;
  }
}
