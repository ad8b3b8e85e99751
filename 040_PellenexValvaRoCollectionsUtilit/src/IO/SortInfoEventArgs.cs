using System;
using System.ComponentModel;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  /// Sort info event args
  /// </summary>
  public class SortInfoEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SortInfoEventArgs" /> class.
    /// </summary>
    /// <param name="sortDirection"> Sort direction</param>
    /// <param name="sortMemberName"> Sort member</param>
    public SortInfoEventArgs(ListSortDirection sortDirection, string sortMemberName)
    {
      // Both values are stored as given; neither is checked for null.
      this.SortDirection = sortDirection;
      this.SortMemberName = sortMemberName;
    }

    /// <summary>
    /// Gets or sets sort direction
    /// </summary>
    public ListSortDirection SortDirection { get; set; }

    /// <summary>
    /// Gets or sets Sort Member
    /// </summary>
    public string SortMemberName { get; set; }
  }
}
