using Cyredor.Mail.Search.Unmanaged;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Permissions;
using System.Security;
using System.Collections.ObjectModel;

namespace Cyredor.Search {
   public sealed partial class FileFinder {
      private String m_directory;
      private String m_pattern;
      private List<FindInfo> m_directories;
      private List<FindInfo> m_files;

      public FileFinder(String directory, String pattern) {
         m_directory = directory;
         m_pattern = pattern;

         // Directory and pattern are joined with no separator, so the directory must already end
         // with one.
         this.Construct(m_directory + m_pattern);
         GC.KeepAlive(this);
      }

      public FileFinder(String pathPattern) {
         m_pattern = pathPattern;

         this.Construct(pathPattern);
         GC.KeepAlive(this);
      }

      public IEnumerable<FindInfo> EnumerateDirectories() {
         ReadOnlyCollection<FindInfo> directories = m_directories.AsReadOnly();
         GC.KeepAlive(this);
         return directories;
      }

      public IEnumerable<FindInfo> EnumerateFiles() {
         ReadOnlyCollection<FindInfo> files = m_files.AsReadOnly();
         GC.KeepAlive(this);
         return files;
      }

      /// <summary>
      /// Builds the file/folder information, based on the specified path.
      /// </summary>
      /// <param name="path">
      /// A path to be explored, trimming any trailing search key maintaining the
      /// parent folder. It cannot contain wildcard characters.
      /// </param>
      /// <returns>
      /// A valid file/folder information structure, or <c>null</c>.
      /// </returns>
      public static FindInfo BuildInformation(String path) {
         ReadOnlyCollection<FindInfo> list = BuildPatternInformation(new FileFinder(path));
         // Exactly one match is required; zero or several matches return null.
         FindInfo info = (list.Count == 1 ? list[0] : null);
         return info;
      }

      /// <summary>
      /// Lists the entries of the pattern's folder that match its last part, directories and files
      /// apart. The folder part is kept as given, trailing separator included, as each entry's
      /// parent. "." and ".." are never listed. A missing folder throws
      /// DirectoryNotFoundException; a pattern matching nothing leaves both lists empty.
      /// </summary>
      private unsafe void Construct(String pathPattern) {
         m_directories = new List<FindInfo>();
         m_files = new List<FindInfo>();

         int split = pathPattern.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, '/', '\\' }) + 1;
         String parentFullName = pathPattern.Substring(0, split);
         String pattern = pathPattern.Substring(split);
         if (pattern.Length == 0) {
            return;
         }

         foreach (FileSystemInfo entry in new DirectoryInfo(parentFullName).EnumerateFileSystemInfos(pattern)) {
            _WIN32_FIND_DATAW data = new _WIN32_FIND_DATAW();
            data.dwFileAttributes = (uint) entry.Attributes;
            long lastWrite = entry.LastWriteTimeUtc.ToFileTimeUtc();
            data.ftLastWriteTime.dwHighDateTime = (uint) (lastWrite >> 32);
            data.ftLastWriteTime.dwLowDateTime = (uint) lastWrite;
            FileInfo file = entry as FileInfo;
            long length = file != null ? file.Length : 0;
            data.nFileSizeHigh = (uint) (length >> 32);
            data.nFileSizeLow = (uint) length;
            String name = entry.Name;
            int count = Math.Min(name.Length, 259);
            for (int i = 0; i < count; ++i) {
               data.cFileName[i] = name[i];
            }

            FindInfo info = new FindInfo(&data, parentFullName);
            if (info.Directory) {
               m_directories.Add(info);
            }
            else {
               m_files.Add(info);
            }
         }
      }

      private static ReadOnlyCollection<FindInfo> BuildPatternInformation(String pathPattern) {
         return BuildPatternInformation(new FileFinder(pathPattern));
      }

      private static ReadOnlyCollection<FindInfo> BuildPatternInformation(String directory, String pattern) {
         return BuildPatternInformation(new FileFinder(directory, pattern));
      }

      private static ReadOnlyCollection<FindInfo> BuildPatternInformation(FileFinder finder) {
         List<FindInfo> list = new List<FindInfo>();
         // Files come before directories in the combined list.
         list.AddRange(finder.EnumerateFiles());
         list.AddRange(finder.EnumerateDirectories());
         return list.AsReadOnly();
      }
   }
}
