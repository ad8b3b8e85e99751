using System;
using System.IO;
using System.Runtime.InteropServices;
using Lucene.Net.Analysis;

namespace Cyredor.Search {
   /// <summary>
   /// Performs tokenisation on the folder path, splitting it at the folder
   /// separators.
   /// </summary>
   public class FolderTokenizer : CharTokenizer {
      /// <summary>
      /// Initialises a new instance of the <see cref="FolderTokenizer"/> class.
      /// </summary>
      /// <param name="input">
      /// A reader from which data can be read.
      /// </param>
      public FolderTokenizer(TextReader input) : base(input) {
      }

      [return: MarshalAs(UnmanagedType.U1)]
      protected override bool IsTokenChar([MarshalAs(UnmanagedType.U2)] char c) {
         // Both the platform separator and forward slash split tokens, so mixed path styles
         // tokenize alike.
         bool result = (c != Path.DirectorySeparatorChar && c != '/');
         return result;
      }

      [return: MarshalAs(UnmanagedType.U2)]
      protected override char Normalize([MarshalAs(UnmanagedType.U2)] char c) {
         // Lower-casing with invariant rules makes folder matching case-insensitive independent of
         // culture.
         char result = Char.ToLowerInvariant(c);
         GC.KeepAlive(this);
         return result;
      }
   }
}
