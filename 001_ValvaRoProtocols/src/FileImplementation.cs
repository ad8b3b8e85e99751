/*
 * Carries out the File protocol's actions on the local file system, as static methods that
 * FileProtocolActions forwards to. Existence checks come in two layers: the PathInformation
 * overloads confirm the path is an item or a folder, then call the string overloads that wrap
 * File.Exists and Directory.Exists. Opening waits at most ten seconds for the file check,
 * cancelling blocked I/O on the worker thread if it runs long, then hands the file to the shell.
 * Copy, delete and linking pass plain path strings on to FileMovement or ItemLinker, and GetItem
 * loads a file as an Outlook MailItem through COM.
 */
using ValvaRo.Common.Native;

using ValvaRo.Search;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Cyredor.DmLib.Clr;

using Common.Utilities;

namespace ValvaRo.Protocols
{
  public class FileImplementation
  {
    private FileImplementation()
    {
    }

    public static MailItem GetItem(PathInformation path)
    {
      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }

      if (!path.IsItem)
      {
        throw new ArgumentOutOfRangeException(nameof(path), path, "Path is not an item");
      }

      // Creates the COM object for the given CLSID and casts it to the Outlook Application
      // interface. Each COM object obtained here is released in a finally block.
      var application = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
      try
      {
        Microsoft.Office.Interop.Outlook.NameSpace? nameSpace = application.GetNamespace("MAPI");
        try
        {
          dynamic outlookItem = nameSpace.OpenSharedItem(path.Path);
          // Only a MailItem is returned, and it is not released, so the caller owns it; the
          // namespace and application are still released by the finally blocks. Any other item
          // type is released here, and the method returns null.
          if (outlookItem is MailItem mailItem)
          {
            return mailItem;
          }

          Marshal.ReleaseComObject(outlookItem);
        }
        finally
        {
          Marshal.ReleaseComObject(nameSpace);
        }
      }
      finally
      {
        Marshal.ReleaseComObject(application);
      }
      return null;
    }

    internal static string GetFileName(PathInformation path)
    {
      return path.ItemName;
    }

    public static void LinkItems(IEnumerable<PathInformation> paths, bool locationsOnly = false)
    {
      if (paths == null)
      {
        throw new ArgumentNullException(nameof(paths));
      }

      Pellenex.ValvaRo.ShellExtension.ItemLinker.FileLink(paths.Select(path => path.Path), locationsOnly);
    }

    internal static bool UploadFile(PathInformation destination, string sourcePath, string fileName)
    {
      // The copy keeps the source file name, so the copied file is then renamed to the requested
      // file name, replacing any file that already has that name; a copy that already has it stays.
      FileMovement.CopyTo(new [] { sourcePath }, destination.Path);
      // Example: sourcePath C:\Temp\tmp1.tmp, destination D:\Docs and fileName offer.msg. The copy
      // lands at D:\Docs\tmp1.tmp and is renamed to D:\Docs\offer.msg.
      string destinationPath = Path.Combine(destination.Path, Path.GetFileName(sourcePath));
      if (File.Exists(destinationPath))
      {
        string renamePath = Path.Combine(destination.Path, fileName);
        if (string.Equals(destinationPath, renamePath, StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }

        if (File.Exists(renamePath))
        {
          File.Delete(renamePath);
        }
        File.Move(destinationPath, renamePath);
        return true;
      }

      // If the copy is not found at the expected path, the upload reports failure, so MoveTo keeps
      // its source and CopyTo throws.
      return false;
    }


    public static bool OpenItem(PathInformation path)
    {
      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }

      if (!path.IsItem)
      {
        throw new ArgumentOutOfRangeException(nameof(path), path, "Path is not an item");
      }

      // Uses the ten-second bounded check, so an unresponsive path cannot block the caller
      // indefinitely. A timed-out check reads as missing, and the method returns false.
      if (ExistsWithTimeout(path.Path))
      {
        ShellExecute("Open", path);
        return true;
      }

      return false;
    }

    public static void ExploreFolder(PathInformation path)
    {
      // An existing file opens Explorer with the item selected. Otherwise the containing folder is
      // explored if it exists, and nothing happens when neither exists.
      if (ItemExists(path))
      {
        // The path passes through ProcessSanitizer before it is quoted into the explorer argument
        // string.
        string? sanitized = ProcessSanitizer.SanitizeFilePath(path.Path, nameof(path));
        Process.Start(new ProcessStartInfo
        {
          FileName = "explorer.exe",
          Arguments = $"/select, \"{sanitized}\"",
          UseShellExecute = false
        });
      }
      else
      {
        // Builds a folder-only PathInformation from FolderName so that FolderExists's IsFolder
        // check accepts it.
        var pathNoItem = new PathInformation(path.FolderName, path.FolderSeparator);
        if (FolderExists(pathNoItem))
        {
          ShellExecute("Explore", pathNoItem);
        }
      }
    }

    public static void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
    {
      if (sources == null)
      {
        throw new ArgumentNullException(nameof(sources));
      }

      // The selection is lazy: paths are read only when FileMovement enumerates them.
      var paths = sources.Select(source => source.Path);
      if (useWinforms)
      {
        FileMovement.Copy_Winforms(paths);
      }
      else
      {
        FileMovement.Copy_MFC(paths);
      }
    }

    public static void Delete(IEnumerable<PathInformation> paths)
    {
      if (paths == null)
      {
        throw new ArgumentNullException(nameof(paths));
      }

      FileMovement.Delete(paths.Select(path => path.Path));
    }

    public static bool FolderExists(PathInformation path)
    {
      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }

      if (!path.IsFolder)
      {
        throw new ArgumentOutOfRangeException(nameof(path), path, "Path is not a folder");
      }

      return FolderExists(path.Path);
    }

    public static bool ItemExists(PathInformation path)
    {
      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }

      if (!path.IsItem)
      {
        throw new ArgumentOutOfRangeException(nameof(path), path, "Path is not an item");
      }

      // The folder is checked first, so a missing folder returns false without testing the file.
      return FolderExists(path.FolderName) && ItemExists(path.Path);
    }

    public static void ShellExecute(string verb, PathInformation path)
    {
      if (string.IsNullOrWhiteSpace(verb))
      {
        throw new ArgumentNullException(nameof(verb));
      }

      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }

      string? sanitized = ProcessSanitizer.SanitizeFilePath(path.Path, nameof(path));
      // With UseShellExecute and a verb, the shell chooses the handler registered for the path.
      // "Open" launches the default application, and "Explore" opens a folder window.
      Process.Start(new ProcessStartInfo(sanitized)
      {
        UseShellExecute = true,
        Verb = verb
      });
    }

    public static bool ExistsWithTimeout(string path)
    {
      return ExistsWithTimeout(path, new TimeSpan(0, 0, 10));
    }

    public static bool ExistsWithTimeout(string path, TimeSpan timeout)
    {
      if (string.IsNullOrWhiteSpace(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      var exists = false;
      try
      {
        var threadId = -1;
        // The check runs on a task so the caller can stop waiting. The worker records its native
        // thread id so that blocked I/O on that thread can be cancelled later.
        using (var task = new Task(() =>
               {
                 threadId = AppDomain.GetCurrentThreadId();
                 exists = ItemExists(path);
               }))
        {
          task.Start();
          if (!task.Wait(timeout))
          {
            // After the timeout, pending synchronous I/O on the worker thread is cancelled, and
            // the task is awaited again so it finishes before disposal. exists stays false unless
            // the check completed.
            Wrappers.CancelSynchronousIo((uint)threadId);
            task.Wait();
          }
        }
      }
      catch (AggregateException)
      {
      }

      // Any AggregateException from the task was swallowed above, so a failed or cancelled check
      // returns false.
      return exists;
    }

    public static bool FolderExists(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      return Directory.Exists(path);
    }

    public static bool ItemExists(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      return File.Exists(path);
    }
  }
}
