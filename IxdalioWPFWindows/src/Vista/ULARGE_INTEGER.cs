/*
 * Wraps an unsigned 64-bit value, which IStream uses for sizes, offsets and byte counts.
 */
using System.Runtime.InteropServices;

namespace Ixdalio.WPF.Windows.Vista
{
	[StructLayout(LayoutKind.Sequential, Pack=8)]
	internal struct ULARGE_INTEGER
	{
		public ulong QuadPart;
	}
}
