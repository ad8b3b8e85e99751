using System.Runtime.InteropServices;

namespace Cyredor.Mail.Search.Unmanaged
{
	/// <summary>
	/// A 64-bit file time split into two halves, low half first.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct _FILETIME
	{
		public uint dwLowDateTime;
		public uint dwHighDateTime;
	}

	/// <summary>
	/// Find data of one directory entry, with the fields of the Win32 WIN32_FIND_DATAW that are
	/// read, in its order: the attribute flags come first. FileFinder fills it from System.IO.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public unsafe struct _WIN32_FIND_DATAW
	{
		public uint dwFileAttributes;
		public _FILETIME ftLastWriteTime;
		public uint nFileSizeHigh;
		public uint nFileSizeLow;
		public fixed char cFileName[260];
	}
}
