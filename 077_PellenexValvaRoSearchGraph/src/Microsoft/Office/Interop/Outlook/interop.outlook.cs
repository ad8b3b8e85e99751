/*
 * Declares the part of the Outlook COM object model this program can call: an item-type
 * enumeration and a mail-item interface with Display and the To line. The TypeIdentifier
 * attributes let these local declarations be treated as equivalent to Outlook's own types.
 */
namespace Microsoft.Office.Interop.Outlook {
    
    
    [System.Runtime.InteropServices.TypeIdentifierAttribute("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType {
        
        olMailItem = 0,
        
        olAppointmentItem = 1,
        
        olContactItem = 2,
        
        olTaskItem = 3,
        
        olJournalItem = 4,
        
        olNoteItem = 5,
        
        olPostItem = 6,
        
        olDistributionListItem = 7,
        
        /// <summary>
        /// The values skip from 7 to 11 because each must equal Outlook's numeric value.
        /// </summary>
        olMobileItemSMS = 11,
        
        olMobileItemMMS = 12,
    }
    
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00063034-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface _MailItem {
  
          /// <summary>
          /// Late-bound calls are routed by this dispatch id, so it must match Outlook's. Modal may
          /// be omitted and is passed as a VARIANT.
          /// </summary>
          [System.Runtime.InteropServices.DispIdAttribute(61606)]
        void Display([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Modal);
        
          [System.Runtime.InteropServices.DispIdAttribute(3588)]
        string To {
            [System.Runtime.InteropServices.DispIdAttribute(3588)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(3588)]
            set;
        }
       }
}
