namespace Pellenex.ValvaRo.FilingUI.Model
{
  using Microsoft.Office.Interop.Outlook;

  /// <summary>
  ///   Encapsulates a <see cref="MailItem">mail item</see>.
  /// </summary>
  public class MailItemStub
  {
    /// <summary>
    ///   Initialises a new instance of the <see cref="MailItemStub" /> class.
    /// </summary>
    /// <param name="entryID">
    ///   The ID of the item in Outlook.
    /// </param>
    /// <param name="storeID">
    ///   The store containing the item.
    /// </param>
    public MailItemStub(string entryID, string storeID)
    {
      // Only the IDs are stored, so the item is looked up again on every GetMailItem call.
      this.EntryID = entryID;
      this.StoreID = storeID;
    }

    /// <summary>
    ///   Gets the ID of the item in Outlook.
    /// </summary>
    public string EntryID { get; private set; }

    /// <summary>
    ///   Gets the store containing the item.
    /// </summary>
    public string StoreID { get; private set; }

    /// <summary>
    ///   Gets the mail item from Outlook.
    /// </summary>
    /// <returns>
    ///   The item on outlook.
    /// </returns>
    public MailItem GetMailItem()
    {
      // The "as" cast returns null when the lookup yields nothing or an item of a different type.
      return Utilities.GetItemByEntryId(this.EntryID, this.StoreID) as MailItem;
    }
  }
}
