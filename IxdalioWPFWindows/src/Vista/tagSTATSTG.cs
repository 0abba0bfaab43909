/*
 * Receives the stream details that IStream.Stat fills in; the fields must keep this order and
 * packing to match the native layout.
 */
using System;
using System.Runtime.InteropServices;
using FILETIME = Ixdalio.WPF.Win32.FILETIME;

namespace Ixdalio.WPF.Windows.Vista
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct tagSTATSTG
	{
		/// <summary>
		/// The native side has a wide-string pointer here, which becomes a managed string.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwcsName;
		public uint type;
		public ULARGE_INTEGER cbSize;
		public FILETIME mtime;
		public FILETIME ctime;
		public FILETIME atime;
		public uint grfMode;
		public uint grfLocksSupported;
		public Guid clsid;
		public uint grfStateBits;
		public uint reserved;
	}
}
