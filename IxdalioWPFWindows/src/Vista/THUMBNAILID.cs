/*
 * Holds a thumbnail's 16-byte key, with no padding, for native calls.
 */
using System.Runtime.InteropServices;

namespace Ixdalio.WPF.Windows.Vista
{
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct THUMBNAILID
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
		public byte[] rgbKey;
	}
}
