// Stand-in for Internet Explorer's COM library (SHDocVw). It declares only the members that
// WPFCommonUI calls, IWebBrowser2 and DWebBrowserEvents2 as the dispatch interfaces they stand for,
// so that a real browser can be used through them. InternetExplorerClass is a plain browser
// stand-in: it keeps the address, the history and the window state, shows the address in a window
// of its own at the asked zoom, and sends the navigation events, a navigation error included, to
// the sink advised on its connection point. It renders no page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SHDocVw
{
    public enum CommandStateChangeConstants
    {
        CSC_NAVIGATEFORWARD = 1,
        CSC_NAVIGATEBACK = 2
    }

    public enum OLECMDID
    {
        OLECMDID_OPTICAL_ZOOM = 63
    }

    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DONTPROMPTUSER = 2
    }

    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser2
    {
        [DispId(100)] void GoBack();
        [DispId(101)] void GoForward();
        [DispId(102)] void GoHome();
        [DispId(104)] void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
        [DispId(106)] void Stop();
        [DispId(203)] object Document { get; }
        [DispId(208)] int Width { get; set; }
        [DispId(209)] int Height { get; set; }
        [DispId(210)] string LocationName { get; }
        [DispId(211)] string LocationURL { get; }
        [DispId(300)] void Quit();
        [DispId(-515)] int HWND { get; }
        [DispId(402)] bool Visible { get; set; }
        [DispId(403)] bool StatusBar { get; set; }
        [DispId(404)] string StatusText { get; set; }
        [DispId(405)] int ToolBar { get; set; }
        [DispId(406)] bool MenuBar { get; set; }
        [DispId(407)] bool FullScreen { get; set; }
        [DispId(502)] void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut);
        [DispId(552)] bool RegisterAsBrowser { get; set; }
        [DispId(555)] bool AddressBar { get; set; }
        [DispId(556)] bool Resizable { get; set; }
    }

    /// <summary>
    /// The browser's events that WPFCommonUI acts on, by their DISPIDs.
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DWebBrowserEvents2
    {
        [DispId(102)] void StatusTextChange(string Text);
        [DispId(105)] void CommandStateChange(int Command, bool Enable);
        [DispId(250)] void BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);
        [DispId(252)] void NavigateComplete2(object pDisp, ref object URL);
        [DispId(253)] void OnQuit();
        [DispId(259)] void DocumentComplete(object pDisp, ref object URL);
        [DispId(269)] void SetSecureLockIcon(int SecureLockIcon);
        [DispId(271)] void NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel);
    }

    /// <summary>
    /// The browser stand-in. Its window is a label that shows the current address.
    /// </summary>
    public class InternetExplorerClass : IWebBrowser2, IConnectionPointContainer, IConnectionPoint
    {
        const int INET_E_RESOURCE_NOT_FOUND = unchecked((int)0x800C0005);
        readonly Label _Window = new Label();
        readonly System.Drawing.Font _Font;
        readonly List<string> _History = new List<string>();
        int _Position = -1;
        readonly Dictionary<int, DWebBrowserEvents2> _Sinks = new Dictionary<int, DWebBrowserEvents2>();
        int _NextCookie = 1;

        public InternetExplorerClass()
        {
            _Window.Visible = false;
            _Window.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            _Window.BackColor = System.Drawing.Color.White;
            _Font = _Window.Font;
        }

        public string LocationURL
        {
            get { return _Position >= 0 ? _History[_Position] : string.Empty; }
        }

        /// <summary>
        /// The name of what the window shows: a file's name, a web address's host, else the address.
        /// </summary>
        public string LocationName
        {
            get
            {
                Uri uri;
                if (!Uri.TryCreate(LocationURL, UriKind.Absolute, out uri))
                    return LocationURL;
                if (uri.IsFile)
                    return Path.GetFileName(uri.LocalPath);
                return string.IsNullOrEmpty(uri.Host) ? LocationURL : uri.Host;
            }
        }

        public string StatusText { get; set; }
        public bool Visible { get { return _Window.Visible; } set { _Window.Visible = value; } }
        public int HWND { get { return _Window.Handle.ToInt32(); } }
        public bool RegisterAsBrowser { get; set; }
        public bool Resizable { get; set; }
        public bool MenuBar { get; set; }
        public bool StatusBar { get; set; }
        public bool FullScreen { get; set; }
        public bool AddressBar { get; set; }
        public int ToolBar { get; set; }
        public int Height { get { return _Window.Height; } set { _Window.Height = value; } }
        public int Width { get { return _Window.Width; } set { _Window.Width = value; } }
        public object Document { get { return null; } }

        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            object url = URL;
            bool cancel = false;
            foreach (DWebBrowserEvents2 sink in Sinks())
                sink.BeforeNavigate2(this, ref url, ref Flags, ref TargetFrameName, ref PostData, ref Headers, ref cancel);
            if (cancel)
                return;
            if (!CanReach(URL))
            {
                // As the system's browser does, the error page stays in the history unless the sink
                // cancels.
                object frame = null;
                object status = INET_E_RESOURCE_NOT_FOUND;
                foreach (DWebBrowserEvents2 sink in Sinks())
                    sink.NavigateError(this, ref url, ref frame, ref status, ref cancel);
                if (cancel)
                    return;
            }
            _History.RemoveRange(_Position + 1, _History.Count - _Position - 1);
            _History.Add(URL);
            Show(_History.Count - 1);
        }

        public void Stop()
        {
        }

        public void GoForward()
        {
            if (_Position < _History.Count - 1)
                Show(_Position + 1);
        }

        public void GoBack()
        {
            if (_Position > 0)
                Show(_Position - 1);
        }

        /// <summary>
        /// Goes to the start page the user set for the system's browser, about:blank without one.
        /// </summary>
        public void GoHome()
        {
            object none = null;
            string startPage = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main", "Start Page", null) as string;
            Navigate(string.IsNullOrEmpty(startPage) ? "about:blank" : startPage, ref none, ref none, ref none, ref none);
        }

        public void Quit()
        {
            foreach (DWebBrowserEvents2 sink in Sinks())
                sink.OnQuit();
            _Window.Dispose();
        }

        /// <summary>
        /// Optical zoom shows the address at the asked percentage of its normal size.
        /// </summary>
        public void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
        {
            if (cmdID == OLECMDID.OLECMDID_OPTICAL_ZOOM)
                _Window.Font = new System.Drawing.Font(_Font.FontFamily, _Font.Size * Convert.ToInt32(pvaIn) / 100f);
        }

        /// <summary>
        /// An address can't be reached when it is no URI, names a file that doesn't exist, or a host
        /// name that doesn't resolve.
        /// </summary>
        static bool CanReach(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            if (uri.IsFile)
                return File.Exists(uri.LocalPath) || Directory.Exists(uri.LocalPath);
            if (string.IsNullOrEmpty(uri.Host))
                return true;
            try
            {
                return Dns.GetHostAddresses(uri.Host).Length > 0;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        void Show(int position)
        {
            _Position = position;
            object url = LocationURL;
            _Window.Text = LocationURL;
            StatusText = LocationURL;
            foreach (DWebBrowserEvents2 sink in Sinks())
            {
                sink.CommandStateChange((int)CommandStateChangeConstants.CSC_NAVIGATEBACK, _Position > 0);
                sink.CommandStateChange((int)CommandStateChangeConstants.CSC_NAVIGATEFORWARD, _Position < _History.Count - 1);
                sink.NavigateComplete2(this, ref url);
                sink.SetSecureLockIcon(LocationURL.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
                sink.StatusTextChange(StatusText);
                sink.DocumentComplete(this, ref url);
            }
        }

        List<DWebBrowserEvents2> Sinks()
        {
            return new List<DWebBrowserEvents2>(_Sinks.Values);
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ppCP = riid == typeof(DWebBrowserEvents2).GUID ? this : null;
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(DWebBrowserEvents2).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = _NextCookie++;
            _Sinks[pdwCookie] = (DWebBrowserEvents2)pUnkSink;
        }

        public void Unadvise(int dwCookie)
        {
            _Sinks.Remove(dwCookie);
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }
    }
}
