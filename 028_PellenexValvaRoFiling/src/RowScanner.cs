namespace Pellenex.ValvaRo.Filing
{
    using Interop = Microsoft.Office.Interop.Outlook;
    using System.Windows.Threading;

    // Represents processing context: one or more folders and file types per folder
    // Instances of this type are created for each configured folder in each store (in the profile)
    // Does not handle certain conditions such as move or delete of currently processed row
    public class RowScanner : RowProcessor
    {
        public RowScanner(Dispatcher outlookThread, string storeId, Interop.Row row)
            : base(outlookThread, storeId, row)
        {
        }

        /// <summary>
        /// Does nothing, so Process only raises the begin and end events.
        /// </summary>
        protected override void ProcessRow()
        {
        }
    }
}
