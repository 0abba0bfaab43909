/*
 * Hosts a WebBrowserEx inside WPF through WindowsFormsHost, docking it to fill the host and
 * silencing script-error dialogs. Window placement is done directly with the Win32 SetWindowPos
 * call, and arrange returns the offered size unchanged.
 */
using System;
using System.Windows;
using WF = System.Windows.Forms;
using WinForms = System.Windows.Forms.Integration;
using System.Runtime.InteropServices;


namespace Ixdalio.WPF.Windows.Controls
{
    /// <summary>
    /// Host for the Windows Forms WebBrowser control
    /// </summary>
    class WebBrowserHost : WinForms.WindowsFormsHost
    {
        /// <summary>
        /// These flags keep the current z-order and skip redrawing when the host window is moved or
        /// resized.
        /// </summary>
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOREDRAW = 0x0008;
        private WebBrowserEx _WebBrowser;

        [DllImport("user32.dll")]
        private static extern bool
            SetWindowPos(
                IntPtr hWnd,
                IntPtr hWndInsertAfter,
                int X, int Y,
                int cx, int cy,
                UInt32 uFlags);

        public WebBrowserHost()
        {
            _WebBrowser = new WebBrowserEx();
            _WebBrowser.ScriptErrorsSuppressed = true;                             
            Child = _WebBrowser;
            // Fill docking makes the browser track the host's size.
            Child.Dock = WF.DockStyle.Fill;
        }

        protected override void OnWindowPositionChanged(System.Windows.Rect rcBoundingBox)
        {
            // Casting truncates each double toward zero, so a box at Left 10.7 with Width 300.9
            // becomes X 10 and width 300.
            Int32Rect r = new Int32Rect((int)rcBoundingBox.Left, (int)rcBoundingBox.Top,
                (int)rcBoundingBox.Width, (int)rcBoundingBox.Height);
            SetWindowPos(Handle, IntPtr.Zero, r.X, r.Y, r.Width, r.Height, SWP_NOZORDER | SWP_NOREDRAW);
        }
        
        public WebBrowserEx WebBrowser
        {
            get { return (_WebBrowser); }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The WindowsFormsHost will apply its child's arrange size with the given size we return.
            // We don't want the WebBrowser control to change size.
            return (finalSize);
        }
    }
}
