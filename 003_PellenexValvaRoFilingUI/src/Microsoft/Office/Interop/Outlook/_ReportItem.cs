/*
 * Gives managed code a COM interface to a report item: it reads attachments, entry ID,
 * conversation ID, conflict state and property accessor, reads or writes message class and
 * subject, and saves the item. Each get, set or Save is a separate call into the COM object, with
 * strings marshaled as BSTRs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[Guid("00063026-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface _ReportItem
	{
		[DispId(63509)]
		Attachments Attachments
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(63509)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(61470)]
		string EntryID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(61470)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(26)]
		string MessageClass
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(26)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			// Input-only: the new class is sent as a BSTR and nothing is marshaled back.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(26)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(55)]
		string Subject
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(55)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(55)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(61512)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Save();

		[DispId(64164)]
		bool IsConflict
		{
			// With no MarshalAs, the result crosses as a VARIANT_BOOL, the default for bool on COM
			// interfaces.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(64164)]
			get;
		}

		[DispId(64253)]
		PropertyAccessor PropertyAccessor
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(64253)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(64629)]
		string ConversationID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(64629)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
