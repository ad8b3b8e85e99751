using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	//
	// Holds an unmanaged wide-character copy of a managed string until disposed
	internal class WideStringContextNode : IDisposable
	{
		//
		// Unmanaged buffer holding the copied string
		private IntPtr _ip;

		//
		// Copies a managed string to unmanaged memory
		//
		// Parameters:
		//   _to_object:
		//     Receives the pointer to the unmanaged copy
		//
		//   _from_object:
		//     String to copy
		public unsafe WideStringContextNode(char** _to_object, string _from_object)
		{
			// The copy is allocated with StringToHGlobalUni, so it must be released with
			// FreeHGlobal and never with another allocator.
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
			GC.KeepAlive(this);
		}

		//
		// Releases the unmanaged copy of the string
		private void FreeBuffer()
		{
			// Zeroing the pointer after freeing makes a second Dispose call a no-op rather than a
			// double free.
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
				_ip = IntPtr.Zero;
			}
			GC.KeepAlive(this);
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			FreeBuffer();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}

	//
	// Keeps track of the nodes created while marshaling and releases them together
	internal class marshal_context : IDisposable
	{
		//
		// Nodes to release when the context is disposed
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		public marshal_context()
		{
		}

		//
		// Disposes every node held in the clean up list
		private void DisposeNodes()
		{
			// Nodes are released in insertion order; entries that do not implement IDisposable are
			// skipped silently.
			foreach (object node in _clean_up_list)
			{
				IDisposable disposable = node as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			GC.KeepAlive(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeNodes();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		public class InternalMarshaler
		{
			public InternalMarshaler()
			{
			}
		}
	}
}
