using Outlook = Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.FilingUI.Model
{
  /// <summary>
  ///   Encapsulates a <see cref="Outlook.ReportItem">report item</see>.
  /// </summary>
  public class ReportItemStub
  {
    /// <summary>
    ///   Initialises a new instance of the <see cref="ReportItemStub" /> class.
    /// </summary>
    /// <param name="entryID">
    ///   The entryId of the item from Outlook.
    /// </param>
    /// <param name="storeID">
    ///   The Store Id of the item.
    /// </param>
    public ReportItemStub(string entryID, string storeID)
    {
      // Only the IDs are stored, so the report item is looked up again on every GetReportItem
      // call.
      this.EntryID = entryID;
      this.StoreID = storeID;
    }

    /// <summary>
    ///   Gets the entryId of the item from Outlook.
    /// </summary>
    public string EntryID { get; private set; }

    /// <summary>
    ///   Gets the Store Id of the item.
    /// </summary>
    public string StoreID { get; private set; }

    /// <summary>
    ///   Gets the item from Outlook.
    /// </summary>
    /// <returns>
    ///   The item from Outlook.
    /// </returns>
    public Outlook.ReportItem GetReportItem()
    {
      // The "as" cast returns null when the lookup yields nothing or an item that is not a report
      // item.
      return Utilities.GetItemByEntryId(this.EntryID, this.StoreID) as Outlook.ReportItem;
    }
  }
}
