/*
 * Declares the part of Outlook's MAPI namespace interface that turns a folder entry ID, plus an
 * optional store ID, into a MAPIFolder object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [Guid("00063002-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _NameSpace
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8456)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder GetFolderFromID([In][MarshalAs(UnmanagedType.BStr)] string EntryIDFolder, [In][Optional][MarshalAs(UnmanagedType.Struct)] object EntryIDStore);
    }
}
