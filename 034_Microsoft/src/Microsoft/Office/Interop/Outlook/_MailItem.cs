/*
 * Declares the COM interface of a mail item, covering what is needed to compose a message:
 * recipients, subject, plain or HTML body, attachments, saving and showing it. Each member is an
 * external call resolved by its DispId, and strings cross the COM boundary as BSTRs. EmailHelper
 * sets the fields, adds attachments with a Save after each one, and then calls Save and Display in
 * that order.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("00063034-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _MailItem
    {
        /// <summary>
        /// Each read fetches the collection from COM, and EmailHelper reads it again for every add
        /// and every index instead of holding on to it.
        /// </summary>
        [DispId(0xf815)]
        Attachments Attachments { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf815)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x9100)]
        string Body { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x9100)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x9100)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x37)]
        string Subject { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Modal is a VARIANT and may be Type.Missing to keep its default, which is what
        /// EmailHelper passes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf0a6)]
        void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object Modal);
        /// <summary>
        /// EmailHelper saves after each attachment so it can read that attachment back and set its
        /// content ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf048)]
        void Save();

        [DispId(0xe02)]
        string BCC { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe02)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe02)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0xe03)]
        string CC { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe03)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe03)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0xf404)]
        string HTMLBody { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf404)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf404)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0xe04)]
        string To { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe04)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe04)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0xfa49)]
        OlBodyFormat BodyFormat { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfa49)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfa49)] [param: In] set; }
    }
}
