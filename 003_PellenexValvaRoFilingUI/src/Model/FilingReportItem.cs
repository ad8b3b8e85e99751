using System.Runtime.InteropServices;

namespace Pellenex.ValvaRo.FilingUI.Model
{
  using Microsoft.Office.Interop.Outlook;
  using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

  /// <summary>
  ///   Encapsulates an Outlook <see cref="ReportItem" /> with some
  ///   behaviours to support filing and re-creation of item objects
  ///   required by drag and drop.
  /// </summary>
  public class FilingReportItem : FilingOutlookItem
  {
    /// <summary>
    ///   Stub used to fetch the item from Outlook.
    /// </summary>
    private ReportItemStub reportItemStub;

    /// <summary>
    ///   Property accessor of the item, used when the item has no entry ID.
    /// </summary>
    private PropertyAccessor propertAccessor;

    /// <summary>
    ///   Initialises a new instance of the <see cref="FilingReportItem" /> class.
    /// </summary>
    /// <param name="mailItem">
    ///   The item in Outlook.
    /// </param>
    /// <param name="communicator">
    ///   The backend for the FCNF.
    /// </param>
    public FilingReportItem(ReportItem mailItem, Communicator communicator) : base(mailItem, communicator)
    {
      // An item with an entry ID is looked up again by that ID and the message store's ID each
      // time it is needed; an item without one is reached through its property accessor's parent
      // instead.
      if (string.IsNullOrEmpty(mailItem.EntryID) is false)
      {
        this.reportItemStub = new ReportItemStub(mailItem.EntryID, MessagesProcessor.StoreEntryId);
      }
      else
      {
        this.propertAccessor = mailItem.PropertyAccessor;
      }
    }

    /// <summary>
    ///   Gets all of the attachments for this report item.
    /// </summary>
    /// <returns>
    ///    The attachments of the item in Outlook.
    /// </returns>
    public override Attachments GetAttachments()
    {
      // The item is fetched fresh on each call and released before returning, so only the returned
      // attachments collection stays referenced.
      var mailItem = this.GetItem();

      try
      {
        return mailItem.Attachments;
      }
      finally
      {
        // This releases the item wrapper only; the caller still owns the returned attachments
        // collection.
        if (Marshal.IsComObject(mailItem)) Marshal.ReleaseComObject(mailItem);
      }
    }

    /// <summary>
    ///   Gets the item in Outlook.
    /// </summary>
    /// <returns>
    ///   The item in Outlook.
    /// </returns>
    public ReportItem GetItem()
    {
      if (this.reportItemStub != null)
      {
        return this.reportItemStub.GetReportItem();
      }

      // This path is used only when no stub was built, meaning the item had no entry ID when it
      // was wrapped.
      return this.propertAccessor.Parent as ReportItem;
    }
  }
}
