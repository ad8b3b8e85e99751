/*
 * Declares the MAPI namespace interface with only Logon; EmailHelper calls it on a newly created
 * application with an empty profile and password and Missing.Value for the other two arguments.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("00063002-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _NameSpace
    {
        [DispId(0x2105), MethodImpl(MethodImplOptions.InternalCall)]
        void Logon([MarshalAs(UnmanagedType.Struct), Optional, In] object Profile, [MarshalAs(UnmanagedType.Struct), Optional, In] object Password, [MarshalAs(UnmanagedType.Struct), Optional, In] object ShowDialog, [Optional, In, MarshalAs(UnmanagedType.Struct)] object NewSession);
    }
}
