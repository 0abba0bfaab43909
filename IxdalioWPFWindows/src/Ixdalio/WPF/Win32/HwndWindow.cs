/*
 * Wraps a raw window handle in an IWin32Window and returns it unchanged from Handle, for Windows
 * Forms calls that need that interface.
 */
using System;
using System.Windows.Forms;

namespace Ixdalio.WPF.Win32
{
    public class HwndWindow : IWin32Window
    {
        private IntPtr _Handle;

        public HwndWindow(IntPtr hwnd)
        {
            _Handle = hwnd;
        }

        #region IWin32Window Members

        public IntPtr Handle 
	    {
            get { return _Handle; }  
	    }

        #endregion
    }
}
