using System;
using System.Runtime.InteropServices;

namespace Ixdalio.WPF.Windows.Vista
{
	/// <summary>
	/// Base of IStream; its two methods take the first slots after IUnknown.
	/// </summary>
	[ComImport, Guid("0C733A30-2A1C-11CE-ADE5-00AA0044773D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ISequentialStream
	{
		void RemoteRead(IntPtr pv, [In] uint cb, out uint pcbRead);
		void RemoteWrite([In] IntPtr pv, [In] uint cb, out uint pcbWritten);
	}
}
