/*
 * Describes one favorite entry: either a folder holding child Favorites in Items, or a shortcut
 * file whose URL is read once at construction. The 16x16 shell icon is fetched on first Icon
 * access and cached.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ixdalio.WPF.Win32;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.CompilerServices;

namespace Ixdalio.WPF.Windows.IESupport
{
    public class Favorite
    {
        private String _Name;
        private String _FilePath;
        private String _Url;
        private BitmapSource _Icon;
        private bool _Folder;
        private List<Favorite> _Items;

        public Favorite(String name, String filePath, bool dir)
        {
            _Name = name;
            _FilePath = filePath;
            _Folder = dir;
            // Only shortcut files are read for a URL; a folder keeps _Url null and gets an empty
            // Items list.
            if(!this.IsFolder)
            {
                this.GetUrlFromFile();
            }
            _Icon = null;
            if (this.IsFolder)
            {
                _Items = new List<Favorite>();
            }
            else
            {
                _Items = null;
            }
        }

        public String Name
        {
            get { return _Name; }
        }

        public String Url
        {
            get { return _Url; }
        }

        public String FilePath
        {
            get { return _FilePath; }
        }

        public bool IsFolder
        {
            get { return _Folder; }
        }

        public BitmapSource Icon
        {
            get 
            {
                // When the lookup fails, _Icon stays null, so the next read tries again.
                if(_Icon == null)
                {
                    SHFILEINFO shInfo = new SHFILEINFO();
                    // With SHGFI_SYSICONINDEX, the call returns the system image list handle and
                    // puts the icon's index in shInfo.iIcon.
                    IntPtr hSysImageList = Win32Methods.SHGetFileInfo(this.FilePath, 0, ref shInfo, (uint)Marshal.SizeOf(shInfo), SHGFI.SHGFI_SYSICONINDEX | SHGFI.SHGFI_SMALLICON);
                    if (hSysImageList != IntPtr.Zero)
                    {
                        IntPtr hIcon = Win32Methods.ImageList_GetIcon(hSysImageList, shInfo.iIcon, ILD_Flags.ILD_NORMAL);
                        BitmapSizeOptions options = BitmapSizeOptions.FromWidthAndHeight(16, 16);
                        // The HICON from ImageList_GetIcon is destroyed once the frozen bitmap has
                        // been made from it.
                        _Icon = Imaging.CreateBitmapSourceFromHIcon(hIcon, new Int32Rect(0, 0, 16, 16), options);
                        _Icon.Freeze();
                        Win32Methods.DestroyIcon(hIcon);
                    }
                }
                return _Icon;
            }
        }

        public List<Favorite> Items
        {
            get { return _Items; }
        }

        private void GetUrlFromFile()
        {
            StringBuilder sb = new StringBuilder(2048);
            // Reads the URL key of the InternetShortcut section, as in a .url shortcut. A missing
            // key yields the empty default, and the 2048-character buffer bounds the length.
            Win32Methods.GetPrivateProfileString("InternetShortcut", "URL", "", sb, (uint)sb.Capacity, this.FilePath);
            _Url = sb.ToString();
        }
    }
}
