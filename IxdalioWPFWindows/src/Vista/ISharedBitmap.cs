/*
 * Declares the thumbnail cache's shared-bitmap interface, plus two interfaces tied by CoClass to
 * SharedBitmapClass and LocalThumbnailCacheClass. With them, new SharedBitmap() and new
 * LocalThumbnailCache() create those COM classes and return the interface.
 */
using System;
using System.Runtime.InteropServices;

using SIZE = Ixdalio.WPF.Win32.SIZE;

namespace Ixdalio.WPF.Windows.Vista
{
	/// <summary>
	/// Members in the native vtable order.
	/// </summary>
	[ComImport, Guid("091162A4-BC96-411F-AAE8-C5122CD03363"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ISharedBitmap
	{
		/// <summary>
		/// nint is pointer-sized, so the bitmap handle fits in both 32-bit and 64-bit processes.
		/// </summary>
		void GetSharedBitmap([ComAliasName("ThumbnailCache.wireHBITMAP")] out nint phbm);
		void GetSize(out SIZE pSize);
		void GetFormat(out uint pat);
		void InitializeBitmap([ComAliasName("ThumbnailCache.wireHBITMAP"), In] ref nint hbm, [In] uint wtsAT);
		void Detach([ComAliasName("ThumbnailCache.wireHBITMAP"), Out] nint phbm);
	}

	/// <summary>
	/// It shares ISharedBitmap's GUID, so a cast to it asks for the same native interface.
	/// </summary>
	[ComImport, Guid("091162A4-BC96-411F-AAE8-C5122CD03363"), CoClass(typeof(SharedBitmapClass))]
	internal interface SharedBitmap : ISharedBitmap
	{
	}

	[ComImport, Guid("F676C15D-596A-4CE2-8234-33996F445DB1"), CoClass(typeof(LocalThumbnailCacheClass))]
	internal interface LocalThumbnailCache : IThumbnailCache
	{
	}
}
