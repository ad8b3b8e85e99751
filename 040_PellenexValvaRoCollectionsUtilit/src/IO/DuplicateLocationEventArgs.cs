using System;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  /// event object for Duplicate entries
  /// </summary>
  public class DuplicateLocationEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DuplicateLocationEventArgs" /> class.
    /// </summary>
    /// <param name="filingLocation">
    /// The filing Location.
    /// </param>
    public DuplicateLocationEventArgs(FilingLocation filingLocation)
    {
      this.FilingLocation = filingLocation;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DuplicateLocationEventArgs" /> class.
    /// </summary>
    /// <param name="filingLocation">
    /// The filing Location.
    /// </param>
    /// <param name="isLoading">
    /// The is Loading.
    /// </param>
    /// <param name="duplicatesOnSave">True if duplicates exist on save.</param>
    public DuplicateLocationEventArgs(FilingLocation filingLocation, bool isLoading, bool duplicatesOnSave = false)
      : this(filingLocation)
    {
      // duplicatesOnSave defaults to false, which means the duplicate was found while loading or
      // editing.
      this.IsLoading = isLoading;
      this.DuplicatesOnSave = duplicatesOnSave;
    }

    /// <summary>
    /// Gets the FilingLocation.
    /// </summary>
    public FilingLocation FilingLocation { get; private set; }

    /// <summary>
    /// Gets a value indicating whether IsLoading.
    /// </summary>
    public bool IsLoading { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether Handled.
    /// </summary>
    public bool Handled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether ApplytoAll.
    /// </summary>
    public bool ApplytoAll { get; set; }

    /// <summary>
    /// Gets or sets DuplicatesOnSave.
    /// </summary>
    public bool DuplicatesOnSave { get; set; }
  }
}
