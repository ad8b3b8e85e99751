/*
 * Opens and downloads Huddle items through a HuddleManager created for the item's folder, with any
 * trailing backslash removed. The document identifier is the part of the item name before the
 * first '&', so "123&notes.docx" gives "123". Failures during the download are swallowed: OpenItem
 * returns false, and GetDownloadItem returns an empty string, which MoveTo and CopyTo then reject
 * because no such file exists.
 */
using ValvaRo.Huddle;

using ValvaRo.Search;

using System;
using System.IO;
using System.Linq;

namespace ValvaRo.Protocols
{
  internal class HuddleImplementation
  {
    internal static bool OpenItem(PathInformation path)
    {
      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }

      if (!path.IsItem)
      {
        throw new ArgumentOutOfRangeException(nameof(path), path, "Path is not an item");
      }

      try
      {
        var huddle = new HuddleManager(path.FolderName.TrimEnd('\\'));
        string? identifier = path.ItemName.Split('&').First();
        string? destination = huddle.DownloadDocumentFromId(identifier);

        // Returns false, without an error, when the returned path has no file behind it.
        if (File.Exists(destination))
        {
          // The downloaded file is opened with the "Open" verb through
          // SharePointImplementation.ShellExecute.
          SharePointImplementation.ShellExecute("Open", destination);
          return true;
        }
      }
      catch (Exception)
      {
        return false;
      }
      return false;
    }

    public static string? GetDownloadItem(PathInformation path)
    {
      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }

      if (!path.IsItem)
      {
        throw new ArgumentOutOfRangeException(nameof(path), path, "Path is not an item");
      }

      try
      {
        var huddle = new HuddleManager(path.FolderName.TrimEnd('\\'));
        string? identifier = path.ItemName.Split('&').First();
        string? destination = huddle.DownloadDocumentFromId(identifier);

        return destination;
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }
  }
}
