/*
 * Performs the Quatator protocol's actions against a store reached through QuatatorManager and
 * Uploader, always keyed by the item's folder with any trailing backslash removed. An item name
 * has the form "docNum&fileName": the part before the first '&' identifies the document, and
 * GetFileName returns the rest. Most store calls run on a Task.Factory task and block with Wait,
 * so callers stay synchronous. Copy fetches each Quatator item to a local file and passes the list
 * to FileMovement, and it reports failures in a message box instead of throwing.
 */
#region Using Directives

using ValvaRo.Quatator;

using Pellenex.Wpf.Themes.CustomControls.MessageBox;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Cyredor.DmLib.Clr;

using ValvaRo.Search;

#endregion
namespace ValvaRo.Protocols
{
  /// <summary>
  /// Static helpers for the document management store, wrapped by QuatatorProtocolActions.
  /// </summary>
  public class QuatatorImplementation
  {

    internal static string GetDownloadItem(PathInformation path)
    {
      string downloadedFilePath = string.Empty;

      // Wait blocks until the download task ends. An exception from GetItem surfaces from Wait as
      // an AggregateException.
      Task.Factory.StartNew(() => { downloadedFilePath = GetItem(path); }).Wait();

      return downloadedFilePath;
    }

    internal static string GetItem(PathInformation path)
    {
      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }

      if (!path.IsItem)
      {
        throw new ArgumentOutOfRangeException(nameof(path), path, "Path is not an item");
      }

      string? folderPath = path.FolderName.TrimEnd('\\');
      string? itemKey = path.ItemName;
      // Example: item name "42&offer.msg" gives docNum "42". The folder, the full key and docNum
      // all go to GetEmail, and its result is used as the fetched file's path.
      string? docNum = itemKey.Split('&')[0];
      return new QuatatorManager(path.FolderName.TrimEnd('\\')).GetEmail(folderPath, itemKey, docNum);
    }

    internal static void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
    {
      if (sources == null)
      {
        throw new ArgumentNullException(nameof(sources));
      }

      try
      {
        var tempItemPaths = new List<string>();
        foreach (PathInformation source in sources)
        {
          // Sources of other protocols are skipped, so only Quatator items reach the copy.
          if ((source as Location).Protocol.Equals("Quatator", StringComparison.OrdinalIgnoreCase))
          {
            // Each item is fetched on its own task and awaited before the next one starts, so only
            // one task touches tempItemPaths at a time.
            Task.Factory.StartNew(() => { tempItemPaths.Add(GetItem(source)); }).Wait();
          }
        }

        if (useWinforms)
        {
          FileMovement.Copy_Winforms(tempItemPaths);
        }
        else
        {
          FileMovement.Copy_MFC(tempItemPaths);
        }
      }
      catch (Exception ex)
      {
        // Any failure, including an empty list of paths reaching FileMovement, is shown to the
        // user rather than thrown.
        CustomMessageBox.Show("Unable to copy Quatator item. Error: " + ex.Message, "ValvaRo", MessageBoxIcon.Warning);
      }
    }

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
        string? destination = GetItem(path);

        if (File.Exists(destination))
        {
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

    private static void DeleteSyncro(IEnumerable<PathInformation> paths)
    {
      if (paths == null)
      {
        throw new ArgumentNullException(nameof(paths));
      }

      foreach (PathInformation path in paths)
      {
        string? itemKey = path.ItemName;
        string? docNum = itemKey.Split('&')[0];

        // A manager is created per path for that path's folder, so one call can delete from
        // several folders.
        var quatatorManager = new QuatatorManager(path.FolderName.TrimEnd('\\'));
        quatatorManager.DeleteItem(docNum);
      }
    }

    /// <summary>
    /// Checks the folder's documents for the item: an indexed item is keyed "docNum&amp;fileName", an
    /// item copied in by its file name alone.
    /// </summary>
    internal static bool ItemExists(PathInformation path)
    {
      IList<QuatatorItem> items = null;
      Task.Factory.StartNew(() => { items = new QuatatorManager(path.FolderName.TrimEnd('\\')).GetAllEmails(DateTime.MinValue); }).Wait();
      // GetAllEmails(DateTime.MinValue) loads all of the folder's items for the search. For
      // DocumentId 42 and name "offer.msg", the key "42&offer.msg" matches exactly, and
      // "OFFER.MSG" matches ignoring case.
      return items.Any(item => path.ItemName == item.DocumentId + "&" + item.QuatatorItemName || path.ItemName.Equals(item.QuatatorItemName, StringComparison.OrdinalIgnoreCase));
    }

    internal static void Delete(IEnumerable<PathInformation> paths)
    {
      // Deletion runs on a task, and Wait blocks until every path is processed.
      Task.Factory.StartNew(() => { DeleteSyncro(paths); }).Wait();
    }

    internal static bool UploadFile(PathInformation destination, string temporaryFile, string fileName)
    {
      var result = false;
      // Uploads into the folder under fileName and returns the Uploader's result. A false result
      // lets MoveTo keep its source and makes CopyTo throw.
      Task.Factory.StartNew(() => { result = Uploader.Upload(destination.FolderName.TrimEnd('\\'), temporaryFile, fileName, null); }).Wait();
      return result;
    }

    internal static string GetFileName(PathInformation path)
    {
      int index = path.ItemName.IndexOf('&');
      // Only the first '&' splits: "42&offer.msg" gives "offer.msg", and a name with no '&' is
      // returned whole.
      return index != -1 ? path.ItemName.Substring(index + 1) : path.ItemName;
    }
  }
}
