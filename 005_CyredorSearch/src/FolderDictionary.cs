/*
 * Keeps a case-insensitive tree of folders. Each node maps child folder names to child nodes and
 * holds its own items, which map item names to last-modified times. Item and folder lookups take a
 * path that must end with the folder separator. FindFolder only looks a path up, while
 * VerifyFolder creates any missing folders along it; both remember the last path and node they
 * resolved. Squash deflates the items of a node and all its descendants into bytes, and reading
 * Items inflates a node back on demand. Exactly one of the two forms is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ValvaRo.Search;


namespace Cyredor.Search
{
   /// <summary>
   /// A container for a folder name, its parent folder and its items
   /// </summary>
   [System.Serializable]
   public sealed partial class FolderDictionary : SortedList<string, FolderDictionary>
   {
      public ItemDictionary Items
      {
         get
         {
            // Inflates a squashed node on first access and leaves it inflated until the next
            // Squash, so even a read undoes compression for this node.
            if (IsSquashed)
            {
               DecompressItems();
            }
            return m_items;
         }
      }

      public FolderDictionary Parent
      {
         get
         {
            return m_parent;
         }
      }

      public bool IsRoot
      {
         get
         {
            return Parent == null;
         }
      }

      public bool IsBranch
      {
         get
         {
            return !IsRoot;
         }
      }

      public bool IsSquashed
      {
         get
         {
            // Valid states are items only (whole) or bytes only (squashed). Both null or both set
            // throws.
            bool squashed = m_items == null && m_compressedItems != null ? true : false;
            bool whole = m_items != null && m_compressedItems == null ? true : false;

            if (!whole && !squashed)
            {
               throw new InvalidOperationException("Folder items appear to be in an indeterminate state");
            }

            return squashed;
         }
      }

      public System.DateTime GetItem(string folderName, string itemName)
      {
         System.DateTime result = default(System.DateTime);
         // TryGetItem leaves the default when the folder is missing, but every miss throws here,
         // so the default is never returned.
         if (!TryGetItem(folderName, itemName, ref result))
         {
            throw new InvalidOperationException("Folder and item combination does not exist");
         }
         return result;
      }

      public void SetItem(string folderName, string itemName, System.DateTime value)
      {
         // VerifyFolder creates missing folders on the path, and the indexer adds or overwrites.
         // Names match case-insensitively, so setting "A.txt" updates an existing "a.txt" entry
         // under its original key.
         ItemDictionary folder = VerifyFolder(folderName).Items;
         folder[itemName] = value;
         System.GC.KeepAlive(this);
      }

      public void AddItem(string folderName, string itemName, System.DateTime lastModified)
      {
         // Unlike SetItem, Add throws ArgumentException when the name already exists in the
         // folder.
         ItemDictionary folder = VerifyFolder(folderName).Items;
         folder.Add(itemName, lastModified);
         System.GC.KeepAlive(this);
      }

      public bool ContainsItem(string folderName, string itemName)
      {
         System.DateTime result = default(System.DateTime);
         return TryGetItem(folderName, itemName, ref result);
      }

      public bool TryGetItem(string folderName, string itemName, ref System.DateTime lastModified)
      {
         // With no matching folder, lastModified keeps the caller's value. If the folder exists
         // but the item does not, TryGetValue resets it to the default DateTime.
         FolderDictionary folder = FindFolder(folderName);
         if (folder == null)
         {
            return false;
         }

         bool found = folder.Items.TryGetValue(itemName, out lastModified);
         System.GC.KeepAlive(this);
         return found;
      }

      public bool RemoveItem(string folderName, string itemName)
      {
         FolderDictionary folder = FindFolder(folderName);
         if (folder == null)
         {
            return false;
         }

         // Reading Items inflates a squashed folder, so removal works in either state.
         bool result = folder.Items.Remove(itemName);
         System.GC.KeepAlive(this);
         return result;
      }

      public bool TryGetFolderItems(string path, ref ItemDictionary items)
      {
         FolderDictionary folder = null;

         // items is left untouched when the path is not found.
         bool found = TryGetFolder(path, ref folder);
         if (found)
         {
            items = folder.Items;
         }

         System.GC.KeepAlive(this);
         return found;
      }

      public bool TryGetFolder(string path, ref FolderDictionary layout)
      {
         FolderDictionary result = FindFolder(path);
         layout = result;
         return result != null;
      }

      public bool RemoveFolder(string path)
      {
         bool result = false;

         FolderDictionary found = FindFolder(path);
         if (found != null)
         {
            // Only a node with a parent can be detached, and the removal drops its whole subtree
            // with it. For "a/b/", node "b" is removed from node "a".
            if (found.IsBranch)
            {
               // PathInformation derives the folder's own name from the path with its trailing
               // separator trimmed; that name is what gets removed from the parent.
               string folderRoot = PathInformation.TrimFolderSeparator(path, m_folderSeparator);
               string folderName = PathInformation.GetItemName(folderRoot, m_folderSeparator);
               if (folderName != null)
               {
                  result = found.Parent.Remove(folderName);
               }
            }
         }
         // The cache is cleared on every call because it may still point at the removed folder or
         // one inside it.
         m_lastFoundFolder = null;
         m_lastFoundFolderPath = null;

         return result;
      }

      /// <summary>
      /// Determines which items within the folder are not part of the comparison collection
      /// </summary>
      /// <remarks>
      /// The operation is case insensitive
      /// </remarks>
      /// <returns>
      /// An enumerable collection of extra items
      /// </returns>
      /// <exception cref="System.ArgumentNullException">
      /// The comparison parameter is null
      /// </exception>
      public IEnumerable<string> CalculateExtraItems(string folder, IEnumerable<string> comparison)
      {
         if (comparison == null)
         {
            throw new ArgumentNullException("comparison");
         }

         List<string> result = new List<string>();

         ItemDictionary items = null;
         // A missing folder yields an empty list rather than an error. The result is copied into a
         // list, so later changes to the folder do not alter it.
         if (TryGetFolderItems(folder, ref items))
         {
            result.AddRange(items.Keys.Except(comparison, StringComparer.OrdinalIgnoreCase));
         }

         System.GC.KeepAlive(this);
         return result;
      }

      public void Squash()
      {
         // Compresses this node only if it is whole, then recurses into every child, so the whole
         // subtree ends squashed whatever state each node was in.
         if (!IsSquashed)
         {
            CompressItems();
         }

         foreach (FolderDictionary child in this.Values)
         {
            child.Squash();
         }

         System.GC.KeepAlive(this);
      }

      public string BuildNormalisedFolderName(string folderName)
      {
         string result = null;
         // Memoised per node and never cleared, keyed by the exact input string; a null name
         // throws from the dictionary lookup.
         if (!m_normalisedFolderNames.TryGetValue(folderName, out result))
         {
            result = PathInformation.NormaliseLocation(folderName, m_folderSeparator);
            m_normalisedFolderNames.Add(folderName, result);
         }

         System.GC.KeepAlive(this);
         return result;
      }

      /// <summary>
      /// Starts an empty folder under the parent (null for a root), with names compared
      /// case-insensitively like its items.
      /// </summary>
      internal FolderDictionary(FolderDictionary parent, string folderSeparator)
         : base(StringComparer.OrdinalIgnoreCase)
      {
         m_parent = parent;
         m_folderSeparator = folderSeparator;
         m_items = new ItemDictionary();
         m_normalisedFolderNames = new Dictionary<string, string>();
      }

      private string m_folderSeparator;
      /// <summary>
      /// Exactly one of m_items and m_compressedItems is non-null; IsSquashed throws on any other
      /// combination.
      /// </summary>
      private ItemDictionary m_items;
      private byte[] m_compressedItems;
      private FolderDictionary m_parent;
      /// <summary>
      /// Last node resolved by FindFolder or VerifyFolder. The path it came from is compared
      /// ordinally, so "A/" and "a/" each trigger a fresh walk.
      /// </summary>
      private FolderDictionary m_lastFoundFolder;
      private string m_lastFoundFolderPath;
      private Dictionary<string, string> m_normalisedFolderNames;
   }


   sealed partial class FolderDictionary
   {
      /// <summary>
      /// Makes sure that the folder is present for the given path
      /// </summary>
      /// <returns>
      /// The folder dictionary associated with the path
      /// </returns>
      private FolderDictionary VerifyFolder(string path)
      {
         // A null node is rechecked, so a cached miss from FindFolder is not reused here and the
         // folder gets created.
         if (m_lastFoundFolder == null || m_lastFoundFolderPath != path)
         {
            m_lastFoundFolder = VerifyNormalisedFolder(path);
            m_lastFoundFolderPath = path;
         }
         return m_lastFoundFolder;
      }

      /// <summary>
      /// Recursively makes sure that the folder is present for a pathname
      /// </summary>
      /// <returns>
      /// The folder dictionary associated with the path
      /// </returns>
      private FolderDictionary VerifyNormalisedFolder(string path)
      {
         FolderDictionary result = null;

         if (path == null)
         {
            throw new ArgumentNullException("path");
         }
         if (!PathInformation.HasTrailingFolderSeparator(path, m_folderSeparator))
         {
            throw new ArgumentOutOfRangeException("path", path, "Folder location must end wih a trailing separator");
         }

         // Splits off the first name. For "a/b/" with separator "/", folderIndex is 1, folderName
         // "a" and childPath "b/". The recursion then ends at "b" because 1 + 1 equals the length
         // of "b/". The +1 steps assume a one-character separator, and a leading separator gives
         // an empty first name.
         int folderIndex = path.IndexOf(m_folderSeparator, StringComparison.Ordinal);
         string folderName = path.Remove(folderIndex);

         result = null;
         if (!this.TryGetValue(folderName, out result))
         {
            // New folders take this node as parent, so every node created along a path has a
            // parent.
            result = new FolderDictionary(this, m_folderSeparator);
            this.Add(folderName, result);
         }

         if (folderName.Length + 1 == path.Length)
         {
            System.GC.KeepAlive(this);
            return result;
         }

         string childPath = path.Substring(folderIndex + 1);
         FolderDictionary r = result.VerifyNormalisedFolder(childPath);

         System.GC.KeepAlive(this);
         return r;
      }

      /// <summary>
      /// Try to locate the folder for a given path
      /// </summary>
      /// <returns>
      /// The folder dictionary associated with the path
      /// </returns>
      private FolderDictionary FindFolder(string path)
      {
         // A cached miss for the same path is returned again without searching. Before any lookup,
         // and after RemoveFolder, the cached path is null, so a null path returns null here
         // instead of reaching the null check.
         if (m_lastFoundFolderPath != path)
         {
            m_lastFoundFolder = FindNormalisedFolder(path);
            m_lastFoundFolderPath = path;
         }
         return m_lastFoundFolder;
      }

      /// <summary>
      /// Try to locate the folder for a given path by recursively searching
      /// </summary>
      /// <returns>
      /// The folder dictionary associated with the path
      /// </returns>
      private FolderDictionary FindNormalisedFolder(string path)
      {
         FolderDictionary result = null;

         if (path == null)
         {
            throw new ArgumentNullException("path");
         }
         if (!PathInformation.HasTrailingFolderSeparator(path, m_folderSeparator))
         {
            throw new ArgumentOutOfRangeException("path", path, "Folder location must end wih a trailing separator");
         }

         FolderDictionary child = null;

         int folderIndex = path.IndexOf(m_folderSeparator, StringComparison.Ordinal);
         string folderName = path.Remove(folderIndex);

         result = null;
         // A missing name at any level ends the search with null; nothing is created.
         if (this.TryGetValue(folderName, out result))
         {
            if (folderName.Length + 1 == path.Length)
            {
               System.GC.KeepAlive(this);
               return result;
            }

            string childPath = path.Substring(folderIndex + 1);
            child = result.FindNormalisedFolder(childPath);
         }

         System.GC.KeepAlive(this);
         return child;
      }

      private void CompressItems()
      {
         ItemDictionary uncompressed = m_items;
         if (uncompressed == null)
         {
            throw new InvalidOperationException("Items missing");
         }
         if (m_compressedItems != null)
         {
            throw new InvalidOperationException("Compressed items already present");
         }

         // Compress runs before either field changes, so if it throws the node stays whole.
         m_compressedItems = Compress(uncompressed);
         m_items = null;
      }

      private void DecompressItems()
      {
         if (m_items != null)
         {
            throw new InvalidOperationException("Items already present");
         }
         byte[] compressed = m_compressedItems;
         if (compressed == null)
         {
            throw new InvalidOperationException("Compressed items missing");
         }

         // Decompress runs before either field changes, so a failure leaves the node squashed.
         m_items = (ItemDictionary)Decompress(compressed);
         m_compressedItems = null;
      }

      private static byte[] Compress(ItemDictionary data)
      {
         if (data == null)
         {
            throw new ArgumentNullException("data");
         }

         // The format is an Int32 count, then for each item a length-prefixed string from
         // BinaryWriter and the Int64 from DateTime.ToBinary, which keeps the DateTime kind.
         using (MemoryStream memoryStream = new MemoryStream())
         {
            using (Stream compressStream = new DeflateStream(memoryStream, CompressionMode.Compress))
            using (BinaryWriter writer = new BinaryWriter(compressStream))
            {
               writer.Write(data.Count);
               foreach (KeyValuePair<string, System.DateTime> item in data)
               {
                  writer.Write(item.Key);
                  writer.Write(item.Value.ToBinary());
               }
            }
            // Called after the inner usings have closed the writer and DeflateStream, which
            // flushes the final compressed block. MemoryStream.ToArray still works once the stream
            // is closed.
            return memoryStream.ToArray();
         }
      }

      private static ItemDictionary Decompress(byte[] bytes)
      {
         DeflateStream compressStream = null;

         if (bytes == null)
         {
            throw new ArgumentNullException("bytes");
         }

         using (MemoryStream memoryStream = new MemoryStream(bytes))
         {
            using (compressStream = new DeflateStream(memoryStream, CompressionMode.Decompress))
            using (BinaryReader reader = new BinaryReader(compressStream))
            {
               ItemDictionary result = new ItemDictionary();
               // Reads fields in the order Compress wrote them. Entries arrive in the sorted order
               // they were written, so each Add lands at the end of the list.
               int count = reader.ReadInt32();
               for (int index = 0; index < count; index++)
               {
                  string itemName = reader.ReadString();
                  result.Add(itemName, System.DateTime.FromBinary(reader.ReadInt64()));
               }
               return result;
            }
         }
      }
   }
}
