/*
 * Wraps a signed 64-bit value in one field, as IStream.RemoteSeek takes for its move distance.
 */
using System.Runtime.InteropServices;

namespace Ixdalio.WPF.Windows.Vista
{
	[StructLayout(LayoutKind.Sequential, Pack=8)]
	internal struct LARGE_INTEGER
	{
		public long QuadPart;
	}
}
