/*
 * Declares a COM class for the shared bitmap that thumbnail cache calls return; its extern methods
 * go to the native object and pass bitmap handles as plain nint values.
 */
using System;
using System.Runtime.InteropServices;

using SIZE = Ixdalio.WPF.Win32.SIZE;

namespace Ixdalio.WPF.Windows.Vista
{
	[ComImport]
	[Guid("4DB26476-6787-4046-B836-E8412A9E8A27")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComConversionLoss]
	internal class SharedBitmapClass : SharedBitmap, ISharedBitmap
	{
		public virtual extern void Detach([ComAliasName("ThumbnailCache.wireHBITMAP"), Out] nint phbm);
		public virtual extern void GetFormat(out uint pat);
		public virtual extern void GetSharedBitmap([ComAliasName("ThumbnailCache.wireHBITMAP")] out nint phbm);
		/// <summary>
		/// SIZE comes from the Win32 alias at the top of the file, so its layout must match the
		/// native SIZE.
		/// </summary>
		public virtual extern void GetSize(out SIZE pSize);
		public virtual extern void InitializeBitmap([ComAliasName("ThumbnailCache.wireHBITMAP"), In] ref nint hbm, [In] uint wtsAT);
	}
}
