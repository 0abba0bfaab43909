/*
 * Declares the native thumbnail cache interface that LocalThumbnailCacheClass implements; calls go
 * through vtable slots, so the two methods must stay in this order.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixdalio.WPF.Windows.Vista
{
	[ComImport, Guid("F676C15D-596A-4CE2-8234-33996F445DB1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IThumbnailCache
	{
		void GetThumbnail([In, MarshalAs(UnmanagedType.Interface)] IShellItem pShellItem, uint cxyRequestedThumbSize, uint Flags, [MarshalAs(UnmanagedType.Interface)] out SharedBitmap ppvThumb, [In, Out] ref uint pOutFlags, [In, Out] ref THUMBNAILID pThumbnailID);
		/// <summary>
		/// Takes a THUMBNAILID like the one GetThumbnail fills in through pThumbnailID.
		/// </summary>
		void GetThumbnailByID(THUMBNAILID thumbnailID, uint cxyRequestedThumbSize, [MarshalAs(UnmanagedType.Interface)] out SharedBitmap ppvThumb, [In, Out] ref uint pOutFlags);
	}
}
