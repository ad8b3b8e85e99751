using System.Collections;
using System.IO;
using ValvaRo.LocationsStatus.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  /// Folder watcher
  /// </summary>
  internal class DirectoryWatcher : FileSystemWatcher<EditableFilingLocation>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryWatcher" /> class.
    /// </summary>
    /// <param name="items">Files that need to be watched.</param>
    public DirectoryWatcher(IEnumerable items)
      : base(items)
    {
    }

    /// <summary>
    /// Watches the specified item to find if there is a change.
    /// </summary>
    /// <param name="item">Item that need to be watched in file system.</param>
    protected override void Watch(object item)
    {
      EditableFilingLocation location = (EditableFilingLocation)item;

      // The availability is checked again on every pass, and the event is raised only when it
      // differs from the stored value.
      LocationStatus newStatus = FolderProtocol.Build(location.Path).IsAvailable;
      if (newStatus != location.IsAvailable)
      {
        this.OnChanged(location, newStatus);
      }
    }
  }
}
