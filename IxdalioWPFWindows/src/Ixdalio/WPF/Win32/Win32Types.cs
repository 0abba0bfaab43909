/*
 * Defines the structs and flag values that the P/Invoke and COM declarations pass to Windows.
 * Sequential layout makes each struct marshal its fields in declared order, matching the native
 * definitions.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixdalio.WPF.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int dwProcessId;
        public int dwThreadId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public int cx;
        public int cy;
    }

    /// <summary>
    /// Holds a 64-bit count of 100-nanosecond intervals since 1601; combining ((ulong)high &lt;&lt;
    /// 32) | low recovers it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// ByValTStr embeds fixed 260- and 80-character arrays, and the Unicode charset makes them
        /// wide characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    [Flags]
    public enum SHGFI : uint
    {
        /// <summary>
        /// Icon and SHGFI_ICON share a value, so either name sets the same bit.
        /// </summary>
        Icon = 0x000000100,
        /// <summary>
        /// Being 0, SHGFI_LARGEICON is chosen by leaving SHGFI_SMALLICON unset, and a HasFlag test
        /// for it is true for every value.
        /// </summary>
        SHGFI_LARGEICON = 0x000000000,
        SHGFI_SMALLICON = 0x000000001,
        SHGFI_ICON = 0x000000100,
        SHGFI_SYSICONINDEX = 0x000004000
    }

    [Flags]
    public enum ILD_Flags : uint
    {
        ILD_NORMAL = 0x00000000
    }

    [Flags]
    public enum SetWindowPosFlags : uint
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOZORDER = 0x0004,
        SWP_NOREDRAW = 0x0008,
        /// <summary>
        /// SWP_FRAMECHANGED and SWP_DRAWFRAME share 0x0020 and act as one flag.
        /// </summary>
        SWP_FRAMECHANGED = 0x0020,
        SWP_DRAWFRAME = 0x0020,
        SWP_NOOWNERZORDER = 0x0200
    }

    public enum GetWindowLongIndex
    {
        GWL_STYLE = -16
    }

    [Flags]
    public enum WindowStyles : uint
    {
        /// <summary>
        /// WS_POPUP uses the top bit, which is why the enum's underlying type is uint.
        /// </summary>
        WS_POPUP = 0x80000000,
        WS_CHILD = 0x40000000,
        WS_VISIBLE = 0x10000000,
        WS_CAPTION = 0x00C00000,
        WS_THICKFRAME = 0x00040000
    }

    /// <summary>
    /// These HRESULTs have the top bit set, so they are declared as uint rather than int.
    /// </summary>
    public enum IENavigationErrorStatus : uint
    {
        INET_E_CANNOT_CONNECT = 0x800C0004,
        INET_E_RESOURCE_NOT_FOUND = 0x800C0005,
        INET_E_CONNECTION_TIMEOUT = 0x800C000B
    }

    public enum OLECMDEXECOPT : uint
    {
        OLECMDEXECOPT_DODEFAULT = 0
    }

    [Flags]
    public enum WTSFlags : uint
    {
        WTS_FASTEXTRACT = 0x00000002
    }

    public enum SystemMetric
    {
        SM_CXBORDER = 5
    }

    public enum GetDeviceCapsFlags
    {
        LOGPIXELSX = 88
    }

    public enum CSIDL_Flags
    {
        CSIDL_MYVIDEO = 0x000e
    }
}
