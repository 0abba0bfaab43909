/*
 * Shows the system Open dialog and centres it over a WPF owner window. ShowOpenDialog builds an
 * OPENFILENAME from Flags, StartingDirectory and Filter, and always adds the hook flag so HookProc
 * receives the dialog's notifications. It also lends the dialog an unmanaged buffer, which
 * ReadFilePaths parses into FilePaths before the buffer is freed. The owner handle is kept in a
 * field because HookProc needs it during the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Ixdalio.WPF.Win32
{
    [Flags]
    public enum OpenSaveFileFlags : int
    {
        OFN_ENABLEHOOK = 0x00000020,
        OFN_ALLOWMULTISELECT = 0x00000200,
        OFN_PATHMUSTEXIST = 0x00000800,
        OFN_FILEMUSTEXIST = 0x00001000,
        OFN_EXPLORER = 0x00080000
    }

    /// <summary>
    /// The system's Open dialog, centred over its owner window. Filter is in the "text|pattern|..."
    /// form; after ShowOpenDialog returns true, FilePaths holds the chosen files.
    /// </summary>
    public class CenteredOpenSaveFileDialog
    {
        /// <summary>
        /// Counted in characters, as nMaxFile expects; the UTF-16 buffer is allocated at twice this
        /// many bytes.
        /// </summary>
        private const int MaxFileBuffer = 64 * 1024;
        private const int WM_NOTIFY = 0x004E;
        /// <summary>
        /// The notification code the dialog sends once it has finished initialising, which is the
        /// point at which it can be moved.
        /// </summary>
        private const int CDN_INITDONE = -601;

        internal delegate IntPtr OFNHookProc(IntPtr hdlg, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sequential Unicode layout makes the struct match the native wide-character OPENFILENAME
        /// field for field, and lStructSize is measured from this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct OPENFILENAME
        {
            public int lStructSize;
            public IntPtr hwndOwner;
            public IntPtr hInstance;
            public string lpstrFilter;
            public IntPtr lpstrCustomFilter;
            public int nMaxCustFilter;
            public int nFilterIndex;
            public IntPtr lpstrFile;
            public int nMaxFile;
            public IntPtr lpstrFileTitle;
            public int nMaxFileTitle;
            public string lpstrInitialDir;
            public string lpstrTitle;
            public OpenSaveFileFlags Flags;
            public short nFileOffset;
            public short nFileExtension;
            public string lpstrDefExt;
            public IntPtr lCustData;
            public OFNHookProc lpfnHook;
            public IntPtr lpTemplateName;
            public IntPtr pvReserved;
            public int dwReserved;
            public int FlagsEx;
        }

        private OpenSaveFileFlags _Flags;
        private string _StartingDirectory;
        private string _Filter;
        private List<string> _FilePaths = new List<string>();
        private IntPtr _Owner;

        public OpenSaveFileFlags Flags
        {
            get { return _Flags; }
            set { _Flags = value; }
        }

        public string StartingDirectory
        {
            get { return _StartingDirectory; }
            set { _StartingDirectory = value; }
        }

        public string Filter
        {
            get { return _Filter; }
            set { _Filter = value; }
        }

        public List<string> FilePaths
        {
            get { return _FilePaths; }
        }

        public bool ShowOpenDialog(Window owner)
        {
            // WindowInteropHelper gives IntPtr.Zero for a window whose handle is not yet created;
            // the dialog is then unowned and the centring step finds no owner rectangle.
            _Owner = new WindowInteropHelper(owner).Handle;
            _FilePaths.Clear();
            OPENFILENAME ofn = new OPENFILENAME();
            ofn.lStructSize = Marshal.SizeOf(typeof(OPENFILENAME));
            ofn.hwndOwner = _Owner;
            // The pipes become nulls and the list ends in a double null, as the API expects. For
            // example "Text|*.txt|All|*.*" becomes "Text\0*.txt\0All\0*.*\0\0".
            ofn.lpstrFilter = string.IsNullOrEmpty(_Filter) ? null : _Filter.Replace('|', '\0') + "\0\0";
            // The filter index is 1-based, so 1 selects the first text/pattern pair.
            ofn.nFilterIndex = 1;
            ofn.lpstrInitialDir = _StartingDirectory;
            ofn.Flags = _Flags | OpenSaveFileFlags.OFN_ENABLEHOOK;
            ofn.lpfnHook = HookProc;
            ofn.nMaxFile = MaxFileBuffer;
            ofn.lpstrFile = Marshal.AllocHGlobal(MaxFileBuffer * 2);
            try
            {
                // A leading null makes the dialog start with an empty file name instead of reading
                // uninitialised memory as one.
                Marshal.WriteInt32(ofn.lpstrFile, 0);
                // GetOpenFileName returns false on cancel or error; FilePaths was cleared above,
                // so it stays empty.
                if (!Win32Methods.GetOpenFileName(ref ofn))
                    return false;
                ReadFilePaths(ofn.lpstrFile);
            }
            finally
            {
                Marshal.FreeHGlobal(ofn.lpstrFile);
            }
            return _FilePaths.Count > 0;
        }

        /// <summary>
        /// One file comes back as its full path; several as the folder followed by the names,
        /// each ended by a null, the list by two.
        /// </summary>
        private void ReadFilePaths(IntPtr buffer)
        {
            List<string> parts = new List<string>();
            int offset = 0;
            string part;
            // Each string is read up to its null, and offset moves by (length + 1) × 2 bytes. The
            // empty string after the final double null ends the loop. "C:\Docs\0a.txt\0b.txt\0\0"
            // yields three parts, which become C:\Docs\a.txt and C:\Docs\b.txt.
            while ((part = Marshal.PtrToStringUni(new IntPtr(buffer.ToInt64() + offset))).Length > 0)
            {
                parts.Add(part);
                offset += (part.Length + 1) * 2;
            }
            // A single part is already a full path; with several parts, part 0 is the folder that
            // each later name is joined to.
            if (parts.Count == 1)
                _FilePaths.Add(parts[0]);
            for (int i = 1; i < parts.Count; i++)
                _FilePaths.Add(Path.Combine(parts[0], parts[i]));
        }

        private IntPtr HookProc(IntPtr hdlg, uint msg, IntPtr wParam, IntPtr lParam)
        {
            // In NMHDR, the notification code follows two pointer-sized fields (hwndFrom and
            // idFrom), so it sits at offset 16 in a 64-bit process and 8 in a 32-bit one.
            if (msg == WM_NOTIFY && Marshal.ReadInt32(lParam, 2 * IntPtr.Size) == CDN_INITDONE)
            {
                // The hook's hdlg is a child of the dialog window, so its parent is the window
                // that gets moved.
                IntPtr dialog = Win32Methods.GetParent(hdlg);
                RECT owner, rc;
                if (Win32Methods.GetWindowRect(_Owner, out owner) && Win32Methods.GetWindowRect(dialog, out rc))
                {
                    int width = rc.right - rc.left;
                    int height = rc.bottom - rc.top;
                    // With an owner spanning x 100 to 900 and a dialog 400 wide, the left edge is
                    // 100 + (800 − 400) / 2 = 300. SWP_NOSIZE and SWP_NOZORDER make the zero size
                    // and insert-after arguments ignored.
                    Win32Methods.SetWindowPos(dialog, IntPtr.Zero,
                        owner.left + (owner.right - owner.left - width) / 2,
                        owner.top + (owner.bottom - owner.top - height) / 2,
                        0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOZORDER);
                }
            }
            // Returning zero lets the dialog handle every message itself.
            return IntPtr.Zero;
        }
    }
}
