/*
 * Declares a COM interface that exposes only one attachment's property accessor, which is used to
 * set a MAPI property by its schema name.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("00063007-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Attachment
    {
        [DispId(0xfafd)]
        PropertyAccessor PropertyAccessor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfafd)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
