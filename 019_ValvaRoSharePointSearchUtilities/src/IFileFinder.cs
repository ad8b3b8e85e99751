namespace ValvaRo.SharePoint.SearchUtilities
{
  using System;
  using System.Collections.Generic;
  using Pellenex.ValvaRo.SharePoint.Base;

  /// <summary>
  /// The interface for file finder.
  /// </summary>
  internal interface IFileFinder
  {
    /// <summary>
    /// Processes this instance.
    /// </summary>
    void Process();

    /// <summary>
    /// The scanner reads Files and Directories only after Process returns. It casts every ItemFound
    /// sender to IStoppable.
    /// </summary>
    void ProcessRescan();
    /// <summary>
    /// Gets the deleted items.
    /// </summary>
    /// <returns>It will return the list of Sharepoint Items.</returns>
    IList<SharepointListItem> GetDeletedItems();

    /// <summary>
    /// Gets the directories.
    /// </summary>
    /// <value>
    /// The directories.
    /// </value>
    IEnumerable<FindInfo> Directories { get; }

    /// <summary>
    /// Gets the files.
    /// </summary>
    /// <value>
    /// The files.
    /// </value>
    IEnumerable<FindInfo> Files { get; }

    /// <summary>
    /// Occurs when [item found].
    /// </summary>
    event EventHandler<FindInfoEventArgs> ItemFound;
  }
}
