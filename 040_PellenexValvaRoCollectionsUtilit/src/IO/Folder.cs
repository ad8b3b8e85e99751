using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  /// A static class that operates on Folders i.e for opening folders and directories.
  /// </summary>
  public static class Folder
  {
    /// <summary>
    /// Opens the directory.
    /// </summary>
    /// <param name="path">The path that has to be opened.</param>
    /// <exception cref="PathTooLongException">Thrown when opening a directory fails because the file path is too long</exception>
    /// <exception cref="Exception">Thrown for unhandled exceptions that could come while opening a directory</exception>
    public static void OpenDirectory(string path)
    {
      try
      {
        if (path.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase))
        {
          // Open sharepoint collection or folder
          path = path.Substring("SharePoint:".Length); // Remove protocol

          // Need to open the containing folder if it's a document link
          string subSite = null;
          string fileDirLeafName = null;
          string root = null;
          // Splits the SharePoint path into site root, subsite and item path.
          global::ValvaRo.SharePoint.REST.Utilities.RetrieveSharePointFolderDetails(path, out root, out subSite, out fileDirLeafName);
          global::ValvaRo.SharePoint.REST.Utilities.TryCorrectFolderDetailsForCrossSitePersonalShare(ref root, ref subSite, ref fileDirLeafName);

          // If there's stuff left on the end of our path, that means it was a document link.
          if (!string.IsNullOrEmpty(fileDirLeafName))
          {
            // We need to chop off the document / file name if it's a document library link. If it's just a site 
            // then we leave it since we'll want to just open that direct.
            // This isn't actually needed at the moment.
            string[] splitFile = fileDirLeafName.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries);
            // For a document link, the item is reduced to its containing folder path. For "a/b/c",
            // the code keeps "a/b".
            if (splitFile.Length > 1)
            {
              fileDirLeafName = string.Join("/", splitFile, 0, splitFile.Length - 1);
            }
            else if (splitFile.Length == 1)
            {
              // A file at the top level opens the library root.
              fileDirLeafName = string.Empty; // If it's a top level document, just use the root
            }
          }
          else
          {
            // With no item left, the subsite is dropped and the root is opened.
            subSite = string.Empty;
          }

          SafeShellOpen(Path.Combine(new string[] { root, subSite, fileDirLeafName }));
        }
        else
        {
          // target can be file or directory
          if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri != null &&
              (uri.Scheme == Uri.UriSchemeHttp ||
               uri.Scheme == Uri.UriSchemeHttps))
          {
            // Keeps everything up to the last '/', so a web address opens its parent folder.
            SafeShellOpen(path.Remove(path.LastIndexOf('/') + 1));
          }
          else
          {
            // For a local path, the containing directory is opened.
            SafeShellOpen(Path.GetDirectoryName(path));
          }

        }

      }
      catch (PathTooLongException ptlEx)
      {
        CollectionLogger.Instance.Log("Open Directory for collection", ptlEx, Pellenex.Diagnostics.ReportLevelType.Warning);

        MessageBox.Show(
                "Path is too long. Windows cannot find \"" + path + "\". Please check the path.",
                "Collections",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
      }
      catch (Exception allEx)
      {
        CollectionLogger.Instance.Log("Unhandled exception on opening directory", allEx, Pellenex.Diagnostics.ReportLevelType.Warning);

        MessageBox.Show(
                "Unhandled exception on opening directory ",
                "Collections",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Opens the directory for the current collection
    /// </summary>
    /// <param name="path">path to be opened</param>
    public static void OpenFolder(string path)
    {
      if (path.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase))
      {
        // Open sharepoint collection or folder
        path = path.Substring("SharePoint:".Length); // Remove protocol
        // No folder trimming here; the SharePoint address is opened as given.
        SafeShellOpen(path);
      }
      else if (path.StartsWith("Json:", StringComparison.OrdinalIgnoreCase))
      {
        var location = Common.Utilities.JsonLocation.GetLocationFromPath(path);
        if (location != null)
        {
          SafeShellOpen(location.GetFullPath());
        }
      }
      else
      {
        // A missing local folder is skipped without any message.
        if (Directory.Exists(path))
        {
          SafeShellOpen(path);
        }
      }
    }

    /// <summary>
    /// Opens the directory from background thread
    /// </summary>
    /// <param name="stateinfo">state info</param>
    private static void OpenDirectory(object stateinfo)
    {
      string path = stateinfo as string;
      if (!string.IsNullOrWhiteSpace(path))
      {
        SafeShellOpen(path);
      }
    }

    /// <summary>
    /// One boundary for Process.Start. Validates scheme/path before launching.
    /// </summary>
    /// <param name="target">Path or URL to open. Must not be null or empty.</param>
    private static void SafeShellOpen(string target)
    {
      if (string.IsNullOrWhiteSpace(target))
        throw new ArgumentException("Path or URL must not be empty.", nameof(target));

      // Absolute URIs, which include rooted file paths, are validated as URLs; anything else goes
      // through the file path sanitizer.
      if (Uri.TryCreate(target, UriKind.Absolute, out _))
      {
        target = Common.Utilities.UriValidator.ValidateUrl(target, nameof(target));
      }
      else
      {
        target = Common.Utilities.ProcessSanitizer.SanitizeFilePath(target, nameof(target));
      }

      Process.Start(new ProcessStartInfo
      {
        FileName = target,
        UseShellExecute = true
      });
    }
  }
}
