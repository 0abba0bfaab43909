// Stand-in for Internet Explorer's COM library (SHDocVw). It declares only the members that
// WPFCommonUI calls, and InternetExplorerClass is a plain browser stand-in: it keeps the address,
// the history and the window state, shows the address in a window of its own, and sends the
// navigation events to the sink advised on its connection point. It renders no page.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace SHDocVw
{
    public enum CommandStateChangeConstants
    {
        CSC_UPDATECOMMANDS = -1,
        CSC_NAVIGATEFORWARD = 1,
        CSC_NAVIGATEBACK = 2
    }

    public enum OLECMDID
    {
        OLECMDID_OPTICAL_ZOOM = 63
    }

    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
        OLECMDEXECOPT_SHOWHELP = 3
    }

    public interface IWebBrowser2
    {
        string LocationURL { get; }
        string StatusText { get; set; }
        bool Visible { get; set; }
        int HWND { get; }
        bool RegisterAsBrowser { get; set; }
        bool Resizable { get; set; }
        bool MenuBar { get; set; }
        bool StatusBar { get; set; }
        bool FullScreen { get; set; }
        bool AddressBar { get; set; }
        int ToolBar { get; set; }
        int Height { get; set; }
        int Width { get; set; }
        object Document { get; }
        void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
        void Stop();
        void GoForward();
        void GoBack();
        void GoHome();
        void Quit();
        void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut);
    }

    [Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
    public interface DWebBrowserEvents2
    {
        void BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);
        void ClientToHostWindow(ref int CX, ref int CY);
        void CommandStateChange(int Command, bool Enable);
        void DocumentComplete(object pDisp, ref object URL);
        void DownloadBegin();
        void DownloadComplete();
        void FileDownload(bool ActiveDocument, ref bool Cancel);
        void NavigateComplete2(object pDisp, ref object URL);
        void NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel);
        void NewWindow2(ref object ppDisp, ref bool Cancel);
        void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);
        void OnFullScreen(bool FullScreen);
        void OnMenuBar(bool MenuBar);
        void OnQuit();
        void OnStatusBar(bool StatusBar);
        void OnTheaterMode(bool TheaterMode);
        void OnToolBar(bool ToolBar);
        void OnVisible(bool Visible);
        void PrintTemplateInstantiation(object pDisp);
        void PrintTemplateTeardown(object pDisp);
        void PrivacyImpactedStateChange(bool bImpacted);
        void ProgressChange(int Progress, int ProgressMax);
        void PropertyChange(string szProperty);
        void SetPhishingFilterStatus(int PhishingFilterStatus);
        void SetSecureLockIcon(int SecureLockIcon);
        void StatusTextChange(string Text);
        void TitleChange(string Text);
        void UpdatePageStatus(object pDisp, ref object nPage, ref object fDone);
        void WindowClosing(bool IsChildWindow, ref bool Cancel);
        void WindowSetHeight(int Height);
        void WindowSetLeft(int Left);
        void WindowSetResizable(bool Resizable);
        void WindowSetTop(int Top);
        void WindowSetWidth(int Width);
        void WindowStateChanged(uint dwWindowStateFlags, uint dwValidFlagsMask);
    }

    /// <summary>
    /// The browser stand-in. Its window is a label that shows the current address.
    /// </summary>
    public class InternetExplorerClass : IWebBrowser2, IConnectionPointContainer, IConnectionPoint
    {
        const string HomePage = "about:blank";
        readonly Label _Window = new Label();
        readonly List<string> _History = new List<string>();
        int _Position = -1;
        readonly Dictionary<int, DWebBrowserEvents2> _Sinks = new Dictionary<int, DWebBrowserEvents2>();
        int _NextCookie = 1;

        public InternetExplorerClass()
        {
            _Window.Visible = false;
            _Window.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            _Window.BackColor = System.Drawing.Color.White;
        }

        public string LocationURL
        {
            get { return _Position >= 0 ? _History[_Position] : string.Empty; }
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

        public void GoHome()
        {
            object none = null;
            Navigate(HomePage, ref none, ref none, ref none, ref none);
        }

        public void Quit()
        {
            foreach (DWebBrowserEvents2 sink in Sinks())
                sink.OnQuit();
            _Window.Dispose();
        }

        public void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
        {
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
