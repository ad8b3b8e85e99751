using System.Collections.Generic;
using System;
using ValvaRo.Search;
namespace Cyredor.Search
{
	/// <summary>
	/// Carries one scanned folder's location, subfolder names and items; values are stored as
	/// given, including null.
	/// </summary>
	public sealed class FolderEventArgs : EventArgs
	{
		private Location m_folder;					//private folder path and name
		private IEnumerable<string> m_subfolders;		//private subfolders within this folder
		private ItemDictionary m_items;					//private items within this folder
		#region CONSTRUCTORS
		public FolderEventArgs(Location folder, IEnumerable<string> subfolders, ItemDictionary items)
		{
			m_folder = folder;
			m_subfolders = subfolders;
			m_items = items;
		}
		#endregion
		#region PROPERTIES
		
		/// <summary>
		/// Retrieves the location this FolderEventArgs object refers to.
		/// </summary>
		public Location Folder
		{
			get { return m_folder; }
		}
		
		/// <summary>
		/// Retrieves the subfolders this FolderEventArgs object refers to.
		/// </summary>
		public IEnumerable<string> Subfolders
		{
			get { return m_subfolders; }
		}
		
		/// <summary>
		/// Retrieves the items this FolderEventArgs object refers to.
		/// </summary>
		public ItemDictionary Items
		{
			get { return m_items; }
		}
		#endregion
	}
}
