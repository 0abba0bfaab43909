/*
 * Gathers P/Invoke declarations for user32, gdi32, shell32, comctl32, comdlg32, kernel32,
 * hhctrl.ocx and ieframe.dll, typed with the structs and flag enums of this namespace. Two managed
 * helpers read the UAC registry setting and split a packed message position.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Ixdalio.WPF.Win32
{
    /// <summary>
    /// The Windows API functions the library and the program call.
    /// </summary>
    public static class Win32Methods
    {
        /// <summary>
        /// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error after
        /// a false return.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Returns the previous 32-bit value at the given index, such as the old window style for
        /// GWL_STYLE.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SetWindowLong(IntPtr hWnd, GetWindowLongIndex nIndex, uint dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowLong(IntPtr hWnd, GetWindowLongIndex nIndex);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetric smIndex);

        /// <summary>
        /// A DC obtained here must be released with ReleaseDC on the same window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern uint GetMessagePos();

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, GetDeviceCapsFlags nIndex);

        /// <summary>
        /// Frees GDI objects, such as the HBITMAP that Bitmap.GetHbitmap creates.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// When an icon is requested, SHFILEINFO.hIcon receives a new icon that the caller frees
        /// with DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

        /// <summary>
        /// The StringBuilder must hold at least 260 characters, the MAX_PATH size the API writes
        /// into.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, CSIDL_Flags nFolder, bool fCreate);

        /// <summary>
        /// The returned icon is a new handle, freed with DestroyIcon.
        /// </summary>
        [DllImport("comctl32.dll")]
        public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, ILD_Flags flags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, uint nFlags);

        /// <summary>
        /// Internal because the OPENFILENAME struct it takes is internal.
        /// </summary>
        [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool GetOpenFileName(ref CenteredOpenSaveFileDialog.OPENFILENAME ofn);

        /// <summary>
        /// nSize is the StringBuilder capacity in characters; the result is the number of
        /// characters copied, excluding the null.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// EntryPoint picks the wide-character export to match CharSet.Unicode.
        /// </summary>
        [DllImport("hhctrl.ocx", CharSet = CharSet.Unicode, EntryPoint = "HtmlHelpW")]
        public static extern IntPtr HtmlHelp(IntPtr hwndCaller, string pszFile, uint uCommand, uint dwData);

        /// <summary>
        /// On success, PROCESS_INFORMATION holds process and thread handles that are closed with
        /// CloseHandle.
        /// </summary>
        [DllImport("ieframe.dll", CharSet = CharSet.Unicode)]
        public static extern int IELaunchURL(string pszUrl, ref PROCESS_INFORMATION pProcInfo, IntPtr lpInfo);

        [DllImport("ieframe.dll", CharSet = CharSet.Unicode)]
        public static extern int IEIsProtectedModeURL(string pszUrl);

        /// <summary>
        /// User Account Control is on when the EnableLUA policy value is not 0.
        /// </summary>
        public static bool IsUACEnabled()
        {
            // OpenSubKey returns null when the key is missing, which is treated the same as a
            // missing value.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
            {
                object value = key == null ? null : key.GetValue("EnableLUA");
                // Only a DWORD value, which arrives as int, counts; a missing value or any other
                // type gives false.
                return value is int && (int)value != 0;
            }
        }

        /// <summary>
        /// Splits a GetMessagePos value: x in the low word, y in the high word, both signed.
        /// </summary>
        public static System.Windows.Point PointFromUInt(uint pos)
        {
            // Casting each word to short keeps negative coordinates: 0xFFFF0010 gives x = 16 and y
            // = −1.
            return new System.Windows.Point((short)(pos & 0xFFFF), (short)(pos >> 16));
        }
    }
}
