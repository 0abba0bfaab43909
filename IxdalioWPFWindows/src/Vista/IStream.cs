using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Ixdalio.WPF.Windows.Vista
{
	/// <summary>
	/// Members follow ISequentialStream's in vtable order, so declarations here must stay in this
	/// order; reordering or inserting one shifts every later slot and calls the wrong native
	/// method. A derived COM interface gets none of its base's slots, so ISequentialStream's two
	/// methods are declared again first.
	/// </summary>
	[ComImport, Guid("0000000C-0000-0000-C000-000000000046"),
	 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IStream  : ISequentialStream
	{
		new void RemoteRead(IntPtr pv, [In] uint cb, out uint pcbRead);
		new void RemoteWrite([In] IntPtr pv, [In] uint cb, out uint pcbWritten);

		void RemoteSeek([In] LARGE_INTEGER dlibMove, [In] uint dwOrigin, out ULARGE_INTEGER plibNewPosition);

		void SetSize([In] ULARGE_INTEGER libNewSize);
		void RemoteCopyTo([In, MarshalAs(UnmanagedType.Interface)] IStream pstm, [In] ULARGE_INTEGER cb, out ULARGE_INTEGER pcbRead, out ULARGE_INTEGER pcbWritten);
		void Commit([In] uint grfCommitFlags);
		void Revert();
		void LockRegion([In] ULARGE_INTEGER libOffset, [In] ULARGE_INTEGER cb, [In] uint dwLockType);
		void UnlockRegion([In] ULARGE_INTEGER libOffset, [In] ULARGE_INTEGER cb, [In] uint dwLockType);
		void Stat(out tagSTATSTG pstatstg, [In] uint grfStatFlag);
		void Clone([MarshalAs(UnmanagedType.Interface)] out IStream ppstm);
	}

}
