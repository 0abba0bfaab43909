namespace Ixdalio.WPF.Windows.Vista
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using System.Runtime.InteropServices.ComTypes;
    using Ixdalio.WPF.Win32;

    /// <summary>
    /// Encapsulates Vista's thumbnail cache so you can easily extract
    /// thunbnails from video, audio, documents, and images.
    /// If a thumbnail is not available for the item, you will just
    /// get the default icon of the associated type.
    /// </summary>
    public class ThumbnailCache
    {
        LocalThumbnailCache _Cache;

        /// <summary>
        /// Initialize the function. It will silently disable itself
        /// if running on non-Vista systems.
        /// </summary>
        public ThumbnailCache()
        {
            // The shared thumbnail cache needs Windows major version 6 or later. On older systems
            // _Cache stays null and IsAvailable is false.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                try
                {
                    // If COM creation fails, the exception is swallowed, so callers must check
                    // IsAvailable or expect null images.
                    _Cache = new LocalThumbnailCacheClass();
                }
                catch
                {
                    _Cache = null; // unavailable
                }
            }
        }

        /// <summary>
        /// With PreserveSig false, a failed HRESULT is thrown as an exception instead of being
        /// returned, so an unparsable path throws out of GetImage.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(
          [In][MarshalAs(UnmanagedType.LPWStr)] string pszPath,
          [In] IntPtr pbc,
          [In][MarshalAs(UnmanagedType.LPStruct)] Guid riid,
          [Out][MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItem ppv);

        /// <summary>
        /// Is the ThumbnailCache functionality available? It won't
        /// be on pre-Vista systems.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return (_Cache != null);
            }
        }

        /// <summary>
        /// Open the item and return a thumbnail from the Vista cache.
        /// </summary>
        /// <param name="path">Local path to the file or folder.</param>
        /// <param name="thumbnailSize">Desired size of the image</param>
        /// <returns>Thumbnail; if no thumbnail is available a default thumbnail is returned.</returns>
        public BitmapSource GetImage(string path, int thumbnailSize)
        {
            // Returns null when the cache is unavailable, when no shared bitmap comes back, or
            // when the handle is zero.
            BitmapSource source = null;

            if (this.IsAvailable)
            {
                SharedBitmap ppsb;
                uint pdwFlags = 0;
                THUMBNAILID pThumbnailID;
                //
                pThumbnailID = new THUMBNAILID();

                // get interface pointer
                IShellItem iface;
                // Forward slashes are converted to backslashes because the shell parsing name
                // expects Windows path separators.
                SHCreateItemFromParsingName(path.Replace('/', '\\'), IntPtr.Zero, typeof(IShellItem).GUID, out iface);

                if (iface != null)
                {
                    // request thumbnail
                    _Cache.GetThumbnail(iface,  (uint)thumbnailSize,  (uint)WTSFlags.WTS_FASTEXTRACT, out ppsb,ref pdwFlags,ref pThumbnailID);

                    // return thumbnail if available
                    if (ppsb != null)
                    {
                        IntPtr hBitmap = IntPtr.Zero;
                        ppsb.GetSharedBitmap(out hBitmap);
                        if (hBitmap != IntPtr.Zero)
                        {
                            // The handle's pixels are copied into a managed bitmap and scaled to
                            // thumbnailSize by thumbnailSize. Freezing makes the result usable
                            // from other threads.
                            source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(thumbnailSize, thumbnailSize));
                            // The GDI handle is deleted only after the copy is made. Without this,
                            // a GDI object would leak on every call.
                            Win32Methods.DeleteObject(hBitmap);
                            source.Freeze();
                        }
                    }
                }
            }
            return source;
        }
    }
}
