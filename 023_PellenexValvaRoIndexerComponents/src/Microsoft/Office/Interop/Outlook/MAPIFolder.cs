/*
 * Declares the minimal COM view of an Outlook MAPI folder, exposing only its read-only folder
 * path.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComImport]
	[Guid("00063006-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	public interface MAPIFolder
	{
		[DispId(64120)]
		string FolderPath { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(64120)] get; }
	}
}
