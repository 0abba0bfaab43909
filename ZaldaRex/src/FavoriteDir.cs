/*
 * Holds one folder path with an indent level and a display name taken from the last segment of the
 * path, and supplies a 32x32 shell icon for it on first request. The icon comes from
 * SHGetFileInfo, is turned into a frozen WPF bitmap and is cached; a failed lookup leaves the
 * cache empty, so the next read of Icon tries again.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Ixdalio.WPF.Win32;
using System.IO;

namespace ZaldaRex
{
	public class FavoriteDir
	{
		private int _Indent;
		private string _Path;
		private string _Name;
		private BitmapSource _Icon;

		public FavoriteDir( string path, int indent )
		{
			_Indent = indent;
			_Name = Path.GetFileName( path );
			_Path = path;
		}

		public string Name
		{
			get { return _Name; }
		}

		public BitmapSource Icon
		{
			get
			{
				if (_Icon == null)
				{
					_Icon = GetFileIcon( _Path );
				}
				return _Icon;
			}
		}

		public int Indent
		{
			get { return _Indent; }
		}

		public string FolderPath
		{
			get { return _Path; }
		}

		private BitmapSource GetFileIcon( string path )
		{
			BitmapSource img = null;

			BitmapSizeOptions options = BitmapSizeOptions.FromWidthAndHeight( 32, 32 );

			SHFILEINFO sfi = new SHFILEINFO();
			uint cb = (uint)Marshal.SizeOf( sfi );

			IntPtr result = Win32Methods.SHGetFileInfo( path,
				0, ref sfi, cb, SHGFI.SHGFI_ICON | SHGFI.SHGFI_LARGEICON );
			if (result != IntPtr.Zero)
			{
				img = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon( sfi.hIcon,
					new Int32Rect( 0, 0, 32, 32 ),
					options );
				// Freezing lets the bitmap be used from threads other than the one that made it.
				img.Freeze();

				// The bitmap holds its own copy of the pixels, so the shell icon handle can be
				// released right away.
				Win32Methods.DestroyIcon( sfi.hIcon );
			}

			return img;
		}
	}
}
