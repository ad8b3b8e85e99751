/*
 * Gives managed code a COM interface for reaching the current user, recipients, default folders,
 * stores, and folders, items or address entries found by entry ID. The runtime forwards each call
 * to the COM object, marshaling strings as BSTRs and returned objects as interface pointers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// Guid plus TypeIdentifier make this interface type-equivalent to any other interface declared
	/// with the same GUID.
	/// </summary>
	[Guid("00063002-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface _NameSpace
	{
		[DispId(8449)]
		Recipient CurrentUser
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8449)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8458)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Recipient CreateRecipient([In][MarshalAs(UnmanagedType.BStr)] string RecipientName);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8459)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MAPIFolder GetDefaultFolder([In] OlDefaultFolders FolderType);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8456)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MAPIFolder GetFolderFromID([In][MarshalAs(UnmanagedType.BStr)] string EntryIDFolder, [Optional][In][MarshalAs(UnmanagedType.Struct)] object EntryIDStore);

		/// <summary>
		/// The item comes back as an IDispatch object, so the caller casts it to the item interface
		/// it expects.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8457)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetItemFromID([In][MarshalAs(UnmanagedType.BStr)] string EntryIDItem, [Optional][In][MarshalAs(UnmanagedType.Struct)] object EntryIDStore);

		[DispId(64216)]
		Stores Stores
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(64216)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(64260)]
		[return: MarshalAs(UnmanagedType.Interface)]
		AddressEntry GetAddressEntryFromID([In][MarshalAs(UnmanagedType.BStr)] string ID);
	}
}
