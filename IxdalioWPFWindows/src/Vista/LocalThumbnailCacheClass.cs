/*
 * Declares a COM class that can be created with new: the runtime creates the COM object whose
 * class ID is in the Guid attribute and uses it as an IThumbnailCache.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixdalio.WPF.Windows.Vista
{
	[ComImport]
	[Guid("50EF4544-AC9F-4A8E-B21B-8A26180DB13F")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ClassInterface(ClassInterfaceType.None)]
	internal class LocalThumbnailCacheClass : LocalThumbnailCache, IThumbnailCache
	{
		/// <summary>
		/// These methods are extern and have no body, so each call goes to the COM object's method,
		/// and each signature must match IThumbnailCache's exactly.
		/// </summary>
		public virtual extern void GetThumbnail([In, MarshalAs(UnmanagedType.Interface)] IShellItem pShellItem, uint cxyRequestedThumbSize, uint Flags, [MarshalAs(UnmanagedType.Interface)] out SharedBitmap ppvThumb, [In, Out] ref uint pOutFlags, [In, Out] ref THUMBNAILID pThumbnailID);
		public virtual extern void GetThumbnailByID(THUMBNAILID thumbnailID, uint cxyRequestedThumbSize, [MarshalAs(UnmanagedType.Interface)] out SharedBitmap ppvThumb, [In, Out] ref uint pOutFlags);
	}
}
