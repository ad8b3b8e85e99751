/*
 * Defines the base for per-protocol actions on PathInformation items. Each operation is a virtual
 * method: subclasses override the ones their protocol supports, and the rest throw
 * NotImplementedException. OpenItems, MoveTo and both CopyTo overloads are built here from the
 * other members, so they work for any protocol whose subclass supplies the pieces they call.
 * MoveTo and CopyTo treat "File" as local. A local source is used by its own path, while any other
 * source is first downloaded to a temporary file by its protocol's handler in
 * ProtocolHandlers.ProtocolActions, and that file is deleted afterwards.
 */
#region Using Directives

using Microsoft.Office.Interop.Outlook;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Cyredor.DmLib.Clr;

using ValvaRo.Search;

#endregion
namespace ValvaRo.Protocols
{
  /// <summary>
  ///   Implementing class for <see cref="T:ValvaRo.Protocols.IProtocolActions" />
  /// </summary>
  public class AbstractProtocolActions : IProtocolActions
  {
    public virtual MailItem GetItem(PathInformation path)
    {
      throw new NotImplementedException();
    }

    public virtual void LinkItems(IEnumerable<PathInformation> paths)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Opens each path in order through the virtual OpenItem, so a subclass that overrides only
    /// OpenItem also gets batch opening. OpenItem's bool result is ignored, and an exception from
    /// one path stops the remaining ones.
    /// </summary>
    public virtual void OpenItems(IEnumerable<PathInformation> paths)
    {
      if (paths == null)
      {
        throw new ArgumentNullException(nameof(paths));
      }

      foreach (PathInformation path in paths)
      {
        OpenItem(path);
      }
    }

    public virtual bool OpenItem(PathInformation path)
    {
      throw new NotImplementedException();
    }

    public virtual string GetFileName(PathInformation path)
    {
      throw new NotImplementedException();
    }

    public virtual string GetDownloadItem(PathInformation path)
    {
      throw new NotImplementedException();
    }

    public virtual bool UploadFile(PathInformation destination, string tempItem, string fileName)
    {
      throw new NotImplementedException();
    }

    public virtual void ExploreFolder(PathInformation path)
    {
      throw new NotImplementedException();
    }

    public virtual void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
    {
      throw new NotImplementedException();
    }

    public virtual void MoveTo(IEnumerable<PathInformation> sources, PathInformation destination)
    {
      // Comparing folder names ignoring case blocks a move into the same folder; every source is
      // checked before any is moved, so a refused move leaves all of them in place.
      if (sources.Any(source => source.FolderName.Equals(destination.FolderName, StringComparison.OrdinalIgnoreCase)))
      {
        throw new System.Exception("Source and destination are the same: " + destination.FolderName);
      }

      // Sources are handled one at a time. An exception for one source leaves earlier sources
      // moved and later ones untouched, after that source's temporary file has been cleaned up.
      foreach (PathInformation source in sources)
      {
        Location? sourceLocation = source as Location;

        // removeTemp is set only when the file was downloaded, so the finally block never deletes
        // a caller's own local file.
        bool removeTemp = false;
        string downloadPath = string.Empty;

        try
        {
          if (sourceLocation.Protocol.Equals("File", StringComparison.OrdinalIgnoreCase))
          {
            downloadPath = sourceLocation.Path;
          }
          else
          {
            // The source protocol's handler fetches the item and returns the path of the temporary
            // file it wrote.
            downloadPath = ProtocolHandlers.ProtocolActions[sourceLocation.Protocol].GetDownloadItem(source);
            removeTemp = true;
          }

          // Catches a download that returned an empty or missing path, as
          // HuddleImplementation.GetDownloadItem returns string.Empty on failure. It also catches
          // a local source that no longer exists.
          if (!File.Exists(downloadPath))
          {
            throw new System.Exception("Unable to retrieve source " + sourceLocation.Protocol + " item");
          }

          var destinationLocation = destination as Location;
          // Only a File-to-File move uses FileMovement directly. A mixed pair, such as File to
          // Quatator or Quatator to File, goes through the destination's UploadFile; for File,
          // that is FileImplementation.UploadFile, which copies and then renames.
          if (destinationLocation.Protocol.Equals("File", StringComparison.OrdinalIgnoreCase) && sourceLocation.Protocol.Equals("File", StringComparison.OrdinalIgnoreCase))
          {
            // If the destination folder does not exist, the local move is skipped without an
            // exception.
            if (Directory.Exists(destination.FolderName))
            {
              FileMovement.MoveTo(new List<string> { downloadPath }, destination.Path);
            }
          }
          else
          {
            // The name for the uploaded copy comes from the source protocol. For example, a
            // Quatator key "42&offer.msg" yields "offer.msg", while a File item keeps its item
            // name.
            string? fileName = ProtocolHandlers.ProtocolActions[sourceLocation.Protocol].GetFileName(source);
            // The source is deleted only after the upload reports success. A false result leaves
            // it in place without any exception, unlike CopyTo, which throws.
            if (ProtocolHandlers.ProtocolActions[destinationLocation.Protocol].UploadFile(destination, downloadPath, fileName))
            {
              ProtocolHandlers.ProtocolActions[sourceLocation.Protocol].Delete(new List<PathInformation> { source });
            }
          }
        }
        finally
        {
          // Runs whether the transfer succeeded or threw, so downloaded temporary copies are
          // removed in both cases.
          if (removeTemp && File.Exists(downloadPath))
          {
            File.Delete(downloadPath);
          }
        }
      }
    }

    /// <summary>
    /// Same flow as MoveTo without deleting the source; an upload that fails throws, as a source
    /// that cannot be retrieved does.
    /// </summary>
    public virtual void CopyTo(IEnumerable<PathInformation> sources, PathInformation destination)
    {
      // Unlike MoveTo, the same-folder check runs per source inside the loop, so sources before a
      // match are already copied when it throws.
      foreach (PathInformation source in sources)
      {
        if (source.FolderName.Equals(destination.FolderName, StringComparison.OrdinalIgnoreCase))
        {
          throw new System.Exception("Source and destination are the same: " + destination.FolderName);
        }

        Location? sourceLocation = source as Location;

        bool removeTemp = false;
        string downloadPath = string.Empty;

        try
        {
          if (sourceLocation.Protocol.Equals("File", StringComparison.OrdinalIgnoreCase))
          {
            downloadPath = sourceLocation.Path;
          }
          else
          {
            downloadPath = ProtocolHandlers.ProtocolActions[sourceLocation.Protocol].GetDownloadItem(source);
            removeTemp = true;
          }

          if (!File.Exists(downloadPath))
          {
            throw new System.Exception("Unable to retrieve source " + sourceLocation.Protocol + " item");
          }

          var destinationLocation = destination as Location;
          if (destinationLocation.Protocol.Equals("File", StringComparison.OrdinalIgnoreCase) && sourceLocation.Protocol.Equals("File", StringComparison.OrdinalIgnoreCase))
          {
            // As in MoveTo, a missing destination folder skips the local copy without error.
            if (Directory.Exists(destination.FolderName))
            {
              FileMovement.CopyTo(new List<string> { downloadPath }, destination.Path);
            }
          }
          else
          {
            string? fileName = ProtocolHandlers.ProtocolActions[sourceLocation.Protocol].GetFileName(source);
            if (!ProtocolHandlers.ProtocolActions[destinationLocation.Protocol].UploadFile(destination, downloadPath, fileName))
            {
              throw new System.Exception("Unable to copy " + sourceLocation.Protocol + " item to " + destination.FolderName);
            }
          }
        }
        finally
        {
          if (removeTemp && File.Exists(downloadPath))
          {
            File.Delete(downloadPath);
          }
        }
      }
    }

    /// <summary>
    /// Copies every source to each destination in turn; the sources are read once, so each
    /// destination gets all of them.
    /// </summary>
    public virtual void CopyTo(IEnumerable<PathInformation> sources, IEnumerable<PathInformation> destinations)
    {
      if (destinations == null)
      {
        throw new ArgumentNullException(nameof(destinations));
      }

      // A null sources makes the List constructor throw ArgumentNullException before any
      // destination is touched.
      var sourceList = new List<PathInformation>(sources);
      foreach (PathInformation destination in destinations)
      {
        // Destinations are processed in order, and an exception from one stops the rest. Earlier
        // destinations are then fully copied, and the current one only partly.
        CopyTo(sourceList, destination);
      }
    }

    public virtual void Delete(IEnumerable<PathInformation> paths)
    {
      throw new NotImplementedException();
    }

    public virtual bool FolderExists(PathInformation path)
    {
      throw new NotImplementedException();
    }

    public virtual bool ItemExists(PathInformation path)
    {
      throw new NotImplementedException();
    }
  }
}
