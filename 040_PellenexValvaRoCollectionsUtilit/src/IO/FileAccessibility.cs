using System;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using ValvaRo.LocationsStatus.Utilities;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  /// Determine the accessiblity of the file
  /// </summary>
  internal static class FileAccessibility
  {
    /// <summary>
    /// Gets the file access mode.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>
    /// <c>CollectionStatus</c> Status of the collection
    /// </returns>
    public static CollectionStatus GetFileAccessMode(string filePath)
    {
      // Try to open the file as readWrite. 
      if (File.Exists(filePath))
      {
        // An existing file is rated only by whether it can be opened, as Denied, ReadOnly or
        // ReadWrite.
        return IsFileWriteable(filePath);
      }
      else
      {
        // Check whether it is missing or Offline file
        try
        {
          CollectionStatus collectionStatus = CollectionStatus.Unknown;
          // A relative path leaves the status as Unknown.
          if (PathRoot.IsPathRooted(filePath))
          {
            DriveType driveType = LocationStatusManager.GetDriveType(filePath);
            bool networkAvailalble = NetworkInterface.GetIsNetworkAvailable();

            if (driveType == DriveType.Fixed)
            {
              collectionStatus = CollectionStatus.Missing;
            }
            else if (driveType == DriveType.Network)
            {
              // A missing file on a network drive counts as Location while a network is up, and as
              // Offline otherwise.
              collectionStatus = networkAvailalble ? CollectionStatus.Location : CollectionStatus.Offline;
            }
            else if (driveType == DriveType.Unknown)
            {
              collectionStatus = CollectionStatus.Offline;
            }
          }

          // Any other drive type, such as removable or CD-ROM, stays Unknown.
          return collectionStatus;
        }
        catch (ArgumentException argEx)
        {
          CollectionLogger.Instance.Log("Getting file access mode", argEx, Pellenex.Diagnostics.ReportLevelType.Info);
          // A malformed path reports the file as Missing.
          return CollectionStatus.Missing;
        }
      }
    }

    /// <summary>
    /// Determines whether [is file writeable] [the specified file path].
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>
    /// <c>CollectionStatus</c>Status of the collection
    /// </returns>
    private static CollectionStatus IsFileWriteable(string filePath)
    {
      bool readable = IsFileReadable(filePath);
      CollectionStatus status = CollectionStatus.Denied;
      if (readable)
      {
        try
        {
          // Opening for ReadWrite with FileShare.ReadWrite tests write permission without locking
          // out other users.
          using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
          {
            status = CollectionStatus.ReadWrite;
          }
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
        {
          // Readable but not writable, or held open by another program that shares it for reading only.
          status = CollectionStatus.ReadOnly;
        }
      }

      return status;
    }

    /// <summary>
    /// Determines whether [is file readable] [the specified file path].
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns><c>True</c>if file is readable else <c>False</c></returns>
    private static bool IsFileReadable(string filePath)
    {
      bool readable = false;

      try
      {
        // A denied open and other IO failures, such as a sharing violation, leave it unreadable.
        using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          readable = true;
        }
      }
      catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
      {
        readable = false;
      }

      return readable;
    }
  }
}
