using System;
using System.IO;
using System.Runtime.InteropServices;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace Cyredor.Search {
   /// <summary>
   /// Performs tokenisation on the folder path, splitting it at the folder
   /// separators.
   /// </summary>
   public sealed class FolderTokenizer : CharTokenizer {
      /// <summary>
      /// Initialises a new instance of the <see cref="FolderTokenizer"/> class.
      /// </summary>
      /// <param name="input">
      /// A reader from which data can be read.
      /// </param>
      public FolderTokenizer(TextReader input) : base(LuceneVersion.LUCENE_48, input) {
      }

      [return: MarshalAs(UnmanagedType.U1)]
      protected override bool IsTokenChar(int c) {
         // Both the Windows separator and forward slash split tokens, so mixed path styles
         // tokenize alike. Backslash is named outright: mail folder paths use it on every platform.
         bool result = (c != '\\' && c != '/');
         return result;
      }

      protected override int Normalize(int c) {
         // Lower-casing with invariant rules makes folder matching case-insensitive independent of
         // culture.
         int result = c <= Char.MaxValue ? Char.ToLowerInvariant((char)c) : c;
         GC.KeepAlive(this);
         return result;
      }
   }
}
