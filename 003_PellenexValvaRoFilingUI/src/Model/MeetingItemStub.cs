namespace Pellenex.ValvaRo.FilingUI.Model
{
  using Microsoft.Office.Interop.Outlook;

  /// <summary>
  ///   Encapsulates a <see cref="MeetingItem">meeting item</see>.
  /// </summary>
  public class MeetingItemStub
  {
    /// <summary>
    ///   Initialises a new instance of the <see cref="MeetingItemStub" /> class.
    /// </summary>
    /// <param name="entryID">
    ///   The Entry ID of the item from Outlook.
    /// </param>
    /// <param name="storeID">
    ///   The Store ID of the item.
    /// </param>
    public MeetingItemStub(string entryID, string storeID)
    {
      // Only the IDs are stored, so the item is looked up again on every GetItem call.
      this.EntryID = entryID;
      this.StoreID = storeID;
    }

    /// <summary>
    ///   Gets the Entry ID of the item from Outlook.
    /// </summary>
    public string EntryID { get; private set; }

    /// <summary>
    ///   Gets the Store ID of the item.
    /// </summary>
    public string StoreID { get; private set; }

    /// <summary>
    ///   Get the item from Outlook if it exists.
    /// </summary>
    /// <returns>
    ///   The item from Outlook or <c>null</c>.
    /// </returns>
    public MeetingItem GetItem()
    {
      // The "as" cast returns null when the lookup yields nothing or an item that is not a meeting
      // item.
      return Utilities.GetItemByEntryId(this.EntryID, this.StoreID) as MeetingItem;
    }
  }
}
