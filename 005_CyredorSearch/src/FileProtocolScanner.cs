/*
 * Scans the local file system for the "File" protocol. ScanProtocolFolder lists one folder through
 * FileFinder and reports every file in it. It then registers each subdirectory with AddSubfolder
 * and passes it to ScanFolder. RescanPath reports a single file again. Each file becomes a
 * ScannedLocation that carries its last-write UTC time and size, and is raised through OnItemScan.
 * The Finish flag is polled between stages and between entries, so a stop request ends the walk at
 * the next check rather than partway through an entry.
 */
using Cyredor.Mail.Search.Unmanaged;
using ValvaRo.Search;
using System;
using System.Collections.Generic;
using System.IO;

namespace Cyredor.Search {
   public class FileProtocolScanner : AbstractScanner {
      public FileProtocolScanner(String folderSeparator) : base("File", folderSeparator) {
      }

      public override void RescanPath(PathInformation path) {
         // BuildInformation returns an entry only when the path's last part matches exactly one
         // entry. A path that matches several entries is therefore skipped as well.
         FindInfo info = FileFinder.BuildInformation(path.Path);

         // Nothing is done for directories, or for a path that is not found, which makes info
         // null.
         if (info != null && !info.Directory) {
            ScanFile(info);
         }
      }

      protected override void ScanProtocolFolder(String folder) {
         if (String.IsNullOrEmpty(folder)) {
            throw new ArgumentNullException("folder");
         }
         // FileFinder joins folder and pattern with no separator. For example, "C:\Mail" plus
         // "*.*" would search "C:\" for names beginning with "Mail", so the trailing separator
         // must already be present.
         if (!folder.EndsWith(this.FolderSeparator, StringComparison.Ordinal)) {
            throw new ArgumentOutOfRangeException("folder", folder, "Folder must end wih a trailing separator");
         }

         // All files are reported before any subdirectory is entered. Finish is rechecked before
         // each stage, so a stop skips the stages that remain.
         if (!this.Finish) {
            FileFinder finder = new FileFinder(folder, "*.*");

            if (!this.Finish) {
               this.ScanFiles(finder.EnumerateFiles());
            }
            if (!this.Finish) {
               this.ScanDirectories(finder.EnumerateDirectories());
            }
         }

         GC.KeepAlive(this);
      }

      protected virtual ScannedLocation CreateScannedLocation(String path) {
         Location location = this.CreateLocation(path);
         ScannedLocation result = this.CreateScannedLocation(location);
         return result;
      }

      protected virtual ScannedLocation CreateScannedLocation(Location location) {
         // The path must name exactly one existing entry, because this constructor copies the
         // single match that FileFinder.BuildInformation returns.
         FindInfo info = new FindInfo(location.Path);
         GC.KeepAlive(this);
         return this.CreateScannedLocation(location, info);
      }

      protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size) {
         ScannedLocation result = new ScannedLocation(location, lastWriteTime, size);
         return result;
      }

      protected ScannedLocation CreateScannedLocation(Location location, FindInfo info) {
         if (info == null) {
            throw new ArgumentNullException("info");
         }

         DateTime time = info.LastWriteTimeUtc;
         long size = info.Length;
         GC.KeepAlive(this);
         return this.CreateScannedLocation(location, time, size);
      }

      protected ScannedLocation CreateScannedLocation(FindInfo info) {
         if (info == null) {
            throw new ArgumentNullException("info");
         }

         Location location = this.CreateLocation(info.FullName);
         GC.KeepAlive(this);
         return this.CreateScannedLocation(location, info);
      }

      protected virtual void ScanDirectory(FindInfo directory) {
         if (directory == null) {
            throw new ArgumentNullException("directory");
         }

         // A directory's FullName already ends with Path.DirectorySeparatorChar, so the location
         // passed on keeps the trailing separator.
         this.AddSubfolder(this.CreatePathInformation(directory.ParentFullName), directory.Name);
         this.ScanFolder(this.CreateLocation(directory.FullName));
         GC.KeepAlive(this);
      }

      protected virtual void ScanDirectories(IEnumerable<FindInfo> directories) {
         if (directories == null) {
            throw new ArgumentNullException("directories");
         }

         foreach (FindInfo directory in directories) {
            if (this.Finish) {
               break;
            }
            this.ScanDirectory(directory);
         }

         GC.KeepAlive(this);
      }

      protected virtual void ScanFiles(IEnumerable<FindInfo> files) {
         if (files == null) {
            throw new ArgumentNullException("files");
         }

         // Finish is polled before each file, so a stop takes effect between entries and not
         // partway through one.
         foreach (FindInfo file in files) {
            if (this.Finish) {
               break;
            }
            this.ScanFile(file);
         }

         GC.KeepAlive(this);
      }

      protected virtual void ScanFile(FindInfo file) {
         if (file == null) {
            throw new ArgumentNullException("file");
         }

         ScannedLocation location = this.CreateScannedLocation(file);
         this.OnItemScan(location);
      }
   }
}
