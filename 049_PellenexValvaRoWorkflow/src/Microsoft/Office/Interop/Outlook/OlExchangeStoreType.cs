/*
 * Outlook interop enumeration of Exchange store kinds, marked for type embedding by its type
 * library identifier.
 */
namespace Microsoft.Office.Interop.Outlook
{
  using System.Runtime.InteropServices;

  [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlExchangeStoreType")]
  public enum OlExchangeStoreType
  {
    olPrimaryExchangeMailbox,
    olExchangeMailbox,
    olExchangePublicFolder,
    olNotExchange,
    /// <summary>
    /// Explicit 4 equals what implicit numbering would assign.
    /// </summary>
    olAdditionalExchangeMailbox = 4,
  }
}
