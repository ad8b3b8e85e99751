using System.Collections.Generic;


namespace Cyredor.Search
{
   /// <summary>
   /// A container for an item name and its last modified timestamp
   /// </summary>
   [System.Serializable]
   public sealed class ItemDictionary : SortedList<string, System.DateTime>
   {
      /// <summary>
      /// Item names compare case-insensitively, so "Inbox" and "INBOX" are one key.
      /// </summary>
      public ItemDictionary()
         : base(System.StringComparer.OrdinalIgnoreCase)
      { }
   }
}
