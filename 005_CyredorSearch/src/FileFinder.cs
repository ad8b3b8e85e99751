using Cyredor.Mail.Search.Unmanaged;
using System;
using System.Collections.Generic;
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
