/*
 * Describes one file-system entry: its name, parent folder, full name, last-write UTC time, length
 * and directory flag. FileFinder fills a _WIN32_FIND_DATAW record for each listed entry, and the
 * internal constructor decodes that record. It rejoins the 64-bit time and size from their halves
 * and tests attribute bits. The public constructor looks a path up through FileFinder and copies
 * the matching entry's fields. Parent is built from the parent path on first use and then cached.
 */
using Cyredor.Mail.Search.Unmanaged;
using System;
using System.IO;
using System.Runtime.InteropServices;
using ValvaRo.Search;

namespace Cyredor.Search {
   public sealed class FindInfo {
      private String m_fullName;
      private String m_name;
      /// <summary>
      /// Cached parent entry, filled lazily by the Parent getter.
      /// </summary>
      private FindInfo m_parent;
      private String m_parentFullName;
      private String m_extension;
      private DateTime m_lastWriteTimeUtc;
      private bool m_dots;
      private bool m_directory;
      private long m_length;

      unsafe public FindInfo(String path) {
         // info is null unless the path matches exactly one entry, so the path must name a single
         // existing file or folder with no wildcard.
         FindInfo info = FileFinder.BuildInformation(path);

         m_parent = info.m_parent;
         m_parentFullName = info.m_parentFullName;
         m_name = info.m_name;
         m_fullName = info.m_fullName;
         m_lastWriteTimeUtc = info.m_lastWriteTimeUtc;
         m_directory = info.m_directory;
         m_dots = info.m_dots;
         m_length = info.m_length;
      }

      /// <summary>
      /// Takes one entry of a FileFinder listing. The parent is given with its trailing separator;
      /// a directory's full name gets one too, so it can be scanned as a folder.
      /// </summary>
      internal unsafe FindInfo(_WIN32_FIND_DATAW* data, String parentFullName) {
         m_parentFullName = parentFullName;
         m_name = new String(data->cFileName);
         m_extension = Path.GetExtension(m_name);
         m_directory = IsDirectory(data);
         m_dots = m_name == "." || m_name == "..";
         // For parent "C:\Mail\", a directory named "Inbox" gets "C:\Mail\Inbox\" and a file named
         // "a.txt" gets "C:\Mail\a.txt".
         m_fullName = m_parentFullName + m_name + (m_directory ? new String(Path.DirectorySeparatorChar, 1) : String.Empty);
         m_lastWriteTimeUtc = BuildTimeUtc(data->ftLastWriteTime.dwHighDateTime, data->ftLastWriteTime.dwLowDateTime);
         // FileFinder split both the time and the size into 32-bit halves; they are rejoined here.
         m_length = (long) ToUInt64(data->nFileSizeHigh, data->nFileSizeLow);
      }

      public String FullName {
         get {
            return m_fullName;
         }
      }

      public FindInfo Parent {
         get {
            if (m_parent == null) {
               String folder = m_parentFullName;
               // The trailing separator has to be removed before the lookup. If it stayed,
               // FileFinder's pattern part would be empty, nothing would be listed, and there
               // would be no entry to copy.
               m_parent = new FindInfo(PathInformation.TrimFolderSeparator(folder, new String(Path.DirectorySeparatorChar, 1)));
            }

            GC.KeepAlive(this);
            return m_parent;
         }
      }

      public String Name {
         get {
            return m_name;
         }
      }

      public DateTime LastWriteTimeUtc {
         get {
            return m_lastWriteTimeUtc;
         }
      }

      public bool Dots {
         [return: MarshalAs(UnmanagedType.U1)]
         get {
            return m_dots;
         }
      }

      public bool Directory {
         [return: MarshalAs(UnmanagedType.U1)]
         get {
            return m_directory;
         }
      }

      public long Length {
         get {
            return m_length;
         }
      }

      public String ParentFullName {
         get {
            return m_parentFullName;
         }
      }

      public static ulong ToUInt64(uint high, uint low) {
         // Example: high 1 and low 5 give 4294967296 + 5 = 4294967301.
         ulong result = ((ulong) high << 32) | low;
         return result;
      }

      public static DateTime BuildTimeUtc(uint high, uint low) {
         // low is widened without sign extension. The combined value is read as FILETIME ticks of
         // 100 ns in UTC.
         long ftime = (long) high << 32 | low;
         DateTime result = DateTime.FromFileTimeUtc(ftime);
         return result;
      }

      #region File Attributes

      [return: MarshalAs(UnmanagedType.U1)]
      private static unsafe bool MatchesMask(_WIN32_FIND_DATAW* finder, uint mask) {
         // Reads the attribute word at the start of the record, where WIN32_FIND_DATAW places
         // dwFileAttributes. The result is true only when every bit of mask is set.
         bool result = ((*(int*) finder & mask) == mask);
         return result;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      private static unsafe bool IsReadOnly(_WIN32_FIND_DATAW* finder) {
         return MatchesMask(finder, 0x1);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      private static unsafe bool IsDirectory(_WIN32_FIND_DATAW* finder) {
         // FileFinder copies FileAttributes straight into the attribute word, so 0x10 here equals
         // FileAttributes.Directory.
         return MatchesMask(finder, 0x10);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      private static unsafe bool IsCompressed(_WIN32_FIND_DATAW* finder) {
         return MatchesMask(finder, 0x800);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      private static unsafe bool IsSystem(_WIN32_FIND_DATAW* finder) {
         return MatchesMask(finder, 0x4);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      private static unsafe bool IsHidden(_WIN32_FIND_DATAW* finder) {
         return MatchesMask(finder, 0x2);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      private static unsafe bool IsTemporary(_WIN32_FIND_DATAW* finder) {
         return MatchesMask(finder, 0x100);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      private static unsafe bool IsNormal(_WIN32_FIND_DATAW* finder) {
         return MatchesMask(finder, 0x80);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      private static unsafe bool IsArchived(_WIN32_FIND_DATAW* finder) {
         return MatchesMask(finder, 0x20);
      }

      #endregion File Attributes
   }
}
