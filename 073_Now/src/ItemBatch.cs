/*
 * Item pairs a Graph Message with its MAPI entry and store ids, a send flag, a sending-item GUID
 * and an optional filer name, and ItemBatch holds a list of such items.
 */
using Microsoft.Graph.Models;
using System.Collections.Generic;

#pragma warning disable CRRSP06
public class Item
{
  public Message message;
  public string mapiEntryId;
  public string mapiStoreId;
  public bool onSend;
  public string sendingItemGuid;
  public string filedByName;

  /// <summary>
  /// Callers may omit filedByName, which then stays null.
  /// </summary>
  public Item(Message message, string mapiEntryId, string mapiStoreId, bool onSend, string sendingItemGuid, string filedByName = null)
  {
    this.message = message;
    this.mapiEntryId = mapiEntryId;
    this.mapiStoreId = mapiStoreId;
    this.onSend = onSend;
    this.sendingItemGuid = sendingItemGuid;
    this.filedByName = filedByName;
  }
}

public class ItemBatch
{
  public ItemBatch(List<Item> items)
  {
    // Stores the caller's list reference, so later changes to that list show through Items.
    Items = items;
  }
  public List<Item> Items { get; set; }
}
