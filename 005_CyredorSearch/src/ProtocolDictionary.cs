/*
 * Stores DateTime values for locations, grouped first by protocol and then by folder and item
 * name. Each protocol string maps to its own root FolderDictionary. Every Location-based member
 * first resolves that root through TryGetRoot and then hands the rest of the work to it. Item
 * operations normalise the location's FolderName through the root before using ItemName. Folder
 * operations pass NormalisedPath straight through.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;
using ValvaRo.Search;
namespace Cyredor.Search
{
	[Serializable()]
	public sealed class ProtocolDictionary : Dictionary<string, FolderDictionary>
	{
		#region OVERLOAD CONSTRUCTORS
		/// <summary>
		/// Deserialization constructor, called by the serialization runtime to rebuild the
		/// dictionary from stored entries.
		/// </summary>
		ProtocolDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion
		#region CONSTRUCTORS
		/// <summary>
		/// Protocol keys compare ordinally and ignore case, so "FTP" and "ftp" select the same root
		/// FolderDictionary.
		/// </summary>
		public ProtocolDictionary() : base(StringComparer.OrdinalIgnoreCase)
		{
		}
		#endregion
		#region DICTIONARY OPERATIONS
		/// <summary>
		/// Indexer keyed by a full Location. The protocol picks the root, the root normalises the
		/// folder name, and the item name selects the stored DateTime.
		/// </summary>
		public DateTime this[Location key]
		{
			get
			{
				FolderDictionary items;
				
				if (key == null)
					throw new ArgumentNullException("key"); 		//preliminary sanity check
				items = null;
				// Reading never creates a root, so a protocol that has never been written throws
				// here instead of returning a default DateTime.
				if (!TryGetValue(key.Protocol, out items))		//retrieve the appropriate item dictionary first
					throw new ArgumentOutOfRangeException("key", key, "Location has an unknown protocol");

				string folder = items.BuildNormalisedFolderName(key.FolderName);
				DateTime value = items.GetItem(folder, key.ItemName);
				// Keeps this dictionary reachable until the lookup above has finished.
				GC.KeepAlive(this);
				
				return value;
			}
			set
			{
				FolderDictionary items;
				
				if (key == null)
					throw new ArgumentNullException("key");			//preliminary sanity check
				items = null;
				// The first write for a protocol creates its root, using the written location's
				// folder separator. Writing an unknown protocol therefore succeeds, while reading
				// one throws.
				if (!TryGetValue(key.Protocol, out items))										//retrieve the appropriate item dictionary first
				{
					items = new FolderDictionary(null, key.FolderSeparator);
					this.Add(key.Protocol, items);
				}

				string folder = items.BuildNormalisedFolderName(key.FolderName);
				items.SetItem(folder, key.ItemName, value);
			}
		}
		#endregion
		#region ROOT TREE OPERATION EXPOSURE
		/// <summary>
		/// An unknown protocol is silently ignored, but a null or empty protocol still throws
		/// through TryGetRoot.
		/// </summary>
		public void SquashRoot(string protocol)
		{
			FolderDictionary items = null;
			
			if (TryGetRoot(protocol, ref items))
			{
				items.Squash();
			}
		}

		/// <summary>
		/// Throwing counterpart of TryGetRoot for a protocol with no root.
		/// </summary>
		public FolderDictionary GetRoot(string key)
		{
			FolderDictionary value = null;
			
			if (!this.TryGetRoot(key, ref value))
				throw new ArgumentOutOfRangeException("key", key, "Key refers to an unknown protocol");
			
			return value;
		}
		
		public bool TryGetRoot(string key, ref FolderDictionary folders)
		{
			// A null and an empty protocol both raise ArgumentNullException, so they never reach
			// the dictionary lookup.
			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");
			
			return TryGetValue(key, out folders);
		}
		#endregion
		#region FOLDER DICTIONARY EXPOSURE OPERATION
		/// <summary>
		/// A location whose protocol or folder is missing is ignored, and nothing is squashed.
		/// </summary>
		public void SquashFolder(Location key)
		{
			FolderDictionary items = null;
			
			if (TryGetFolder(key, ref items))
			{
				items.Squash();
			}
		}
		
		/// <summary>
		/// There are two failure points, both ArgumentOutOfRangeException. GetRoot throws for an
		/// unknown protocol, and this method throws when the root lacks the path.
		/// </summary>
		public FolderDictionary GetFolder(Location key)
		{
			FolderDictionary folder = null;
			
			if (!GetRoot(key.Protocol).TryGetFolder(key.NormalisedPath, ref folder))
				throw new ArgumentOutOfRangeException("key", key, "Key refers to an unknown path");
			
			return folder;
		}
		
		public bool TryGetFolder(Location key, ref FolderDictionary folder)
		{
			if (key == null)
				throw new ArgumentNullException("key");		//preliminary sanity check
			FolderDictionary root = null;						//retrieve the appropriate root dictionary first
			// Short-circuit evaluation means the folder is only searched when the protocol has a
			// root. Otherwise the result is false.
			bool result = (TryGetRoot(key.Protocol, ref root) && root.TryGetFolder(key.NormalisedPath, ref folder));
			GC.KeepAlive(this);
			return result;

		}
		#endregion
		#region DICTIONARY CONTENT EXPOSURE
		public bool ContainsItem(Location item)
		{
			FolderDictionary root;
			
			if (item == null)
				throw new ArgumentNullException("item");					//preliminary sanity check
			root = null;
			// An unknown protocol yields false instead of an exception. RemoveItem, RemoveFolder
			// and TryGetFolderItems handle it the same way.
			if (!TryGetRoot(item.Protocol, ref root))						//retrieve the appropriate root dictionary first
			{
				return false;
			}
			bool result;
			string folder = root.BuildNormalisedFolderName(item.FolderName);
			result = root.ContainsItem(folder, item.ItemName);
			GC.KeepAlive(this);
			return result;
		}
		
		public bool RemoveItem(Location item)
		{
			FolderDictionary root;
			
			if (item == null)
				throw new ArgumentNullException("item");					//preliminary sanity check
			root = null;
			if (!TryGetRoot(item.Protocol, ref root))						//retrieve the appropriate root dictionary first
			{
				return false;
			}
			bool result;
			string folder = root.BuildNormalisedFolderName(item.FolderName);
			result = (root.RemoveItem(folder, item.ItemName));
			GC.KeepAlive(this);
			return result;
		}
		
		public bool RemoveFolder(Location folder)
		{
			FolderDictionary root;
			
			if (folder == null)
				throw new ArgumentNullException("folder");					//preliminary sanity check
			root = null;
			return (TryGetRoot(folder.Protocol, ref root) && root.RemoveFolder(folder.NormalisedPath));		//retrieve the appropriate root dictionary first
		}
		
		public bool TryGetFolderItems(Location folder, ref ItemDictionary value)
		{
			FolderDictionary root;
			
			if (folder == null)
				throw new ArgumentNullException("folder");						//preliminary sanity check
			root = null;
			bool success;
			if (TryGetRoot(folder.Protocol, ref root))							//retrieve the appropriate root dictionary first
				success = root.TryGetFolderItems(folder.NormalisedPath, ref value);
			else
				success = false;
			GC.KeepAlive(this);
			return success;
		}
		
		/// <summary>
		/// Results from the root are copied into a new list. An unknown protocol returns an empty
		/// list rather than an error.
		/// </summary>
		public IEnumerable<string> CalculateExtraItems(Location folder, IEnumerable<string> comparison)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");								//preliminary sanity check
			if (comparison == null)
				throw new ArgumentNullException("comparison");							//preliminary sanity check
			
			List<string> results = new List<string>();
			FolderDictionary items = null;
			if (TryGetRoot(folder.Protocol, ref items))								//retrieve the appropriate root dictionary first
			{
				results.AddRange(items.CalculateExtraItems(folder.NormalisedPath, comparison));
			}
			return results;
		}
		#endregion
	}
}
