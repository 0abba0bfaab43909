/*
 * Hosts an Internet Explorer window inside a WPF layout: a WinForms Panel is the WindowsFormsHost
 * child, and when the host builds its window an IE browser is created and its top-level window
 * reparented into that panel. Creation takes one of two paths: an IE instance created through COM,
 * or, under UAC when CurrentUrl maps to protected mode, a separately launched IE process whose
 * browser object is fetched by a native helper. IEEvents is advised on the browser's connection
 * point and posts BrowserEvent values back, which OnBrowserEvent turns into read-only dependency
 * property updates, routed events and follow-up navigations. CurrentUrl works both ways: setting
 * it navigates, and browser URL changes write it back under the _DontNavigate guard.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using Ixdalio.WPF.Win32;
using SHDocVw;
using System.Threading;
using System.Windows.Threading;

namespace Ixdalio.WPF.Windows.Controls
{
    public class IEHostFrame : WindowsFormsHost
    {

        /// <summary>
        /// Read-only properties keep their keys private, so only the Set helpers of this class can
        /// change them; the browser event path drives them.
        /// </summary>
        private static readonly DependencyPropertyKey CanGoBackPropertyKey = DependencyProperty.RegisterReadOnly("CanGoBack", typeof(bool), typeof(IEHostFrame), new UIPropertyMetadata(false));
        private static readonly DependencyPropertyKey CanGoForwardPropertyKey = DependencyProperty.RegisterReadOnly("CanGoForward", typeof(bool), typeof(IEHostFrame), new UIPropertyMetadata(false));
        /// <summary>
        /// Defaults to null; until the browser exists a new value is only stored and later used as
        /// the first page, afterwards OnCurrentUrlChanged navigates to it.
        /// </summary>
        public static readonly DependencyProperty CurrentUrlProperty = DependencyProperty.Register("CurrentUrl", typeof(string), typeof(IEHostFrame), new UIPropertyMetadata(null, OnCurrentUrlChanged));
        /// <summary>
        /// Defaults to 100 and is sent to the browser as the optical zoom command on each change.
        /// </summary>
        public static readonly DependencyProperty OpticalZoomProperty = DependencyProperty.Register("OpticalZoom", typeof(int), typeof(IEHostFrame), new UIPropertyMetadata(100, OnOpticalZoomChanged));
        private static readonly DependencyPropertyKey IsSecurePageKey = DependencyProperty.RegisterReadOnly("IsSecurePage", typeof(bool), typeof(IEHostFrame), new UIPropertyMetadata(false));
        private static readonly DependencyPropertyKey StatusTextKey = DependencyProperty.RegisterReadOnly("StatusText",
            typeof(string), typeof(IEHostFrame), new UIPropertyMetadata((PropertyChangedCallback)null));
        public static RoutedEvent NavigatingEvent = EventManager.RegisterRoutedEvent("Navigating", RoutingStrategy.Bubble, typeof(EventHandler), typeof(IEHostFrame));
        public static RoutedEvent NavigatedEvent = EventManager.RegisterRoutedEvent("Navigated", RoutingStrategy.Bubble, typeof(EventHandler), typeof(IEHostFrame));

        /// <summary>
        /// ShowIESettingsDlg passes Options from this set to IOleCommandTarget.Exec together with
        /// _CmdGuid.
        /// </summary>
        private enum MiscCommandTarget { Find = 1, ViewSource = 2, Options = 3, Undo = 43 }

        /// <summary>
        /// Native helper that obtains the browser object of a launched IE process;
        /// CreateIEForProtected treats a return of 0 as success.
        /// </summary>
        [DllImport("BrowserHelper.dll")]
        static extern int GetBrowserFromIEProcess([In]ref PROCESS_INFORMATION procInfo, [MarshalAs(UnmanagedType.Interface)]out object browser);

        /// <summary>
        /// Reads the document title of the given browser object into a BSTR; DocumentTitle calls
        /// it.
        /// </summary>
        [DllImport("BrowserHelper.dll")]
        static extern void GetSafeDocumentTitle([In][MarshalAs(UnmanagedType.Interface)]object browser,
            [MarshalAs(UnmanagedType.BStr)]out string title);

        /// <summary>
        /// DestroyAppWindow passes it the process handle saved from the protected launch.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern Int32 TerminateProcess(IntPtr procID, uint uExitCode);

        /// <summary>
        /// Null until CreateAppWindow obtains a browser and again after DestroyAppWindow; Navigate
        /// and the property callbacks test for null.
        /// </summary>
        internal IWebBrowser2 _Browser;
        /// <summary>
        /// Set only when the browser came from a separately launched IE process; it makes Navigate
        /// map URLs to zones and makes teardown terminate that process.
        /// </summary>
        bool _ProtectedMode;
        /// <summary>
        /// Process and thread handles from the protected launch, closed in DestroyAppWindow.
        /// </summary>
        PROCESS_INFORMATION _procInfo;
        IEEvents _Events;
        /// <summary>
        /// Advise cookie for the event sink; Unadvise needs this exact value.
        /// </summary>
        int _Cookie;
        /// <summary>
        /// Created on the first protected-mode Navigate and then reused.
        /// </summary>
        IInternetSecurityManager _IESecurityMgr;
        /// <summary>
        /// Passed by reference to IOleCommandTarget.Exec together with a MiscCommandTarget ID.
        /// </summary>
        Guid _CmdGuid = new Guid("ED016940-BD5B-11CF-BA4E-00C04FD70816");
        /// <summary>
        /// Written by IEEvents.NavigateError and read by its BeforeNavigate2 retry check and by
        /// RetryPageInError.
        /// </summary>
        internal string _UrlInError;
        /// <summary>
        /// Set around writes to CurrentUrl that come from the browser or from reverting a failed
        /// navigation, so OnCurrentUrlChanged does not navigate again.
        /// </summary>
        bool _DontNavigate = false;
        string _SpecialRetryUrl;
        string _OfflinePage;
        

        /// <summary>
        /// The Panel fills the host and is the parent the IE window is later attached to; its size
        /// changes are copied onto the browser.
        /// </summary>
        public IEHostFrame()
        {
            Child = new Panel();
            Child.Dock = DockStyle.Fill;
            Child.SizeChanged += new EventHandler(Child_SizeChanged);
            _SpecialRetryUrl = "http://___Special_Retry_Url___";
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        /// <summary>
        /// The browser is torn down first, while the host window it was parented to still exists.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DestroyAppWindow();
            base.DestroyWindowCore(hwnd);
        }

        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            Int32Rect rcWindow = new Int32Rect((int)rcBoundingBox.Left,
                (int)rcBoundingBox.Top, (int)rcBoundingBox.Width,
                (int)rcBoundingBox.Height);
            // Casting to int truncates fractional device units. SWP_NOZORDER keeps the host's
            // place among sibling windows; the window is redrawn where it lands.
            Win32Methods.SetWindowPos(Handle, IntPtr.Zero,
                rcWindow.X, rcWindow.Y, rcWindow.Width, rcWindow.Height,
                SetWindowPosFlags.SWP_NOZORDER);
        }

        /// <summary>
        /// Accepts the full offered size as is.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        void DestroyAppWindow()
        {
            // Does nothing if no browser was created or it was already destroyed, so repeated
            // calls return at once.
            if (_Browser != null)
            {
                System.Runtime.InteropServices.ComTypes.IConnectionPointContainer cpc = _Browser as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
                Guid guidConnectionPoint = typeof(DWebBrowserEvents2).GUID;
                System.Runtime.InteropServices.ComTypes.IConnectionPoint cp = null;
                cpc.FindConnectionPoint(ref guidConnectionPoint, out cp);
                // Unadvising before Quit disconnects IEEvents, so callbacks raised while IE
                // closes, such as OnQuit, no longer reach this frame.
                cp.Unadvise(_Cookie);
                _Browser.Quit();
                // A protected-mode IE lives in its own process, so after Quit that process is also
                // terminated and both saved handles closed; any exception is ignored so teardown
                // continues.
                if ( _ProtectedMode )
                {
                    try
                    {
                        int retValue = TerminateProcess(_procInfo.hProcess, 0);
                        Win32Methods.CloseHandle(_procInfo.hProcess);
                        Win32Methods.CloseHandle(_procInfo.hThread);
                    }
                    catch (Exception ) { }
                }
                // After this, Navigate returns Failure and the property callbacks stop touching
                // the browser.
                _Browser = null;
            }
        }

        public NavigateResult Navigate(string url)
        {
            // Failure is kept when there is no browser or a navigation throws; Launched means the
            // target opened outside the embedded browser; Success means the embedded browser was
            // told to navigate.
            NavigateResult result = NavigateResult.Failure;
            if (_Browser != null)
            {
                object emptyObj = null;
                bool isFile = false;
                try
                {
                    // A bare drive such as "C:" counts as a file path without parsing; other input
                    // goes through Uri, and a relative result makes IsFile throw, which the catch
                    // turns into not a file. Example: a host name with no scheme parses as
                    // relative and ends up as not a file.
                    if (url.Length == 2 && url[1] == ':')
                    {
                        isFile = true;
                    }
                    else
                    {
                        Uri uriResult = new Uri(url, UriKind.RelativeOrAbsolute);
                        isFile = uriResult.IsFile;
                    }
                }
                catch { isFile = false; }
                // Only existing directories are handed to the shell; a file path that is not a
                // directory falls through to browser navigation.
                if (isFile && System.IO.Directory.Exists(url))
                {
                    System.Diagnostics.Process.Start(url);
                    result = NavigateResult.Launched;
                }
                else
                {
                    bool isProtectedZone = false;
                    uint dwZone = uint.MaxValue;
                    string fullUrl = null;
                    // Outside protected mode fullUrl stays null and isProtectedZone false, so the
                    // URL always goes to the embedded browser.
                    if (_ProtectedMode)
                    {
                        if (!(url.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) ||
                            url.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) ||
                            url.StartsWith("ftp://", StringComparison.CurrentCultureIgnoreCase) ) )
                        {
                            fullUrl = string.Format("http://{0}", url);
                        }
                        else
                        {
                            fullUrl = url;
                        }

                        if (_IESecurityMgr == null)
                            _IESecurityMgr = IESecurityManager.Create();
                        _IESecurityMgr.MapUrlToZone(fullUrl, out dwZone, 0);
                        // Zone 2 is sent to a separate IE process; zone 1 and every other value
                        // navigate in place.
                        switch (dwZone)
                        {
                            case 2:
                                isProtectedZone = true;

                                break;
                            case 1:
                                break;
                        }
                    }
                    try
                    {
                        if (!isProtectedZone)
                        {
                            _Browser.Navigate(url, ref emptyObj, ref emptyObj, ref emptyObj, ref emptyObj);
                            result = NavigateResult.Success;
                        }
                        else
                        {
                            PROCESS_INFORMATION newProcInfo = new PROCESS_INFORMATION();
                            Win32Methods.IELaunchURL(fullUrl, ref newProcInfo, IntPtr.Zero);
                            // The launched IE runs on its own; its handles are not kept.
                            Win32Methods.CloseHandle(newProcInfo.hProcess);
                            Win32Methods.CloseHandle(newProcInfo.hThread);
                            result = NavigateResult.Launched;
                        }
                    }
                    catch(Exception e)
                    {
                        LogFile.LogLine("IEHostFrame::Navigate", "threw an exception", e);
                    }
                }
            }
            return result;
        }

        public void Stop()
        {
            _Browser.Stop();
        }

        public void GoForward()
        {
            _Browser.GoForward();
        }

        public void GoBack()
        {
            _Browser.GoBack();
        }

        public void GoHome()
        {
            _Browser.GoHome();
        }

        /// <summary>
        /// Runs on the dispatcher thread for each BrowserEvent that IEEvents posts; Quit and any
        /// value not listed are ignored.
        /// </summary>
        internal void OnBrowserEvent(BrowserEvent eventType)
        {
            switch (eventType)
            {
                
                case BrowserEvent.StatusTextChanged:
                    // Reads the status text now, not when the browser reported it.
                    SetStatusText(_Browser.StatusText);
                    break;

                 
                case BrowserEvent.URLChanged:
                    // Guarded so writing the browser's own location does not make
                    // OnCurrentUrlChanged navigate to it again.
                    _DontNavigate = true;
                    SetValue(CurrentUrlProperty, _Browser.LocationURL);
                    _DontNavigate = false;
                    break;
                    
                case BrowserEvent.BackDisabled:
                    SetCanGoBack(false);
                    break;
                    
                case BrowserEvent.BackEnabled:
                    SetCanGoBack(true);
                    break;
                    
                case BrowserEvent.ForwardDisabled:
                    SetCanGoForward(false);
                    break;
                    
                case BrowserEvent.ForwardEnabled:
                    SetCanGoForward(true);
                    break;
                    
                case BrowserEvent.ShowSecureLock:
                    SetIsSecurePage(true);
                    break;
                    
                case BrowserEvent.HideSecureLock:
                    SetIsSecurePage(false);
                    break;

                case BrowserEvent.ShowNavErrorPage:
                    // Navigate is called directly, so CurrentUrl is not changed here; it updates
                    // when the offline page's NavigateComplete2 arrives.
                    Navigate(OfflinePage);
                    break;

                case BrowserEvent.RetryPageInError:
                    // Re-navigates to the URL recorded by NavigateError after BeforeNavigate2
                    // cancelled a navigation to the retry prefix.
                    Navigate(_UrlInError);
                    break;

                case BrowserEvent.Navigated:
                    RaiseEvent(new RoutedEventArgs(NavigatedEvent, this));
                    break;

                case BrowserEvent.Navigating:
                     RaiseEvent(new RoutedEventArgs(NavigatingEvent, this));
                     break;

                case BrowserEvent.Quit:
                     break;
            }
        }

        /// <summary>
        /// Sends the Options command to the document's command target with default execution; if
        /// there is no document or it lacks the interface, the resulting exception is swallowed and
        /// nothing happens.
        /// </summary>
        public void ShowIESettingsDlg()
        {
            object obj = new object();
            try
            {
                Ixdalio.WPF.Win32.IOleCommandTarget commandTarget = _Browser.Document as Ixdalio.WPF.Win32.IOleCommandTarget;
                commandTarget.Exec(ref _CmdGuid, (uint)MiscCommandTarget.Options, Ixdalio.WPF.Win32.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref obj, ref obj);
            }
            catch { }
        }

        HandleRef CreateAppWindow(IntPtr hwndParent)
        {
            bool bUseProtected = false;
            // Protected mode is chosen only when all three hold: Windows major version 6 or later,
            // UAC enabled, and IEIsProtectedModeURL returning 0 for CurrentUrl.
            if (Environment.OSVersion.Version.Major >= 6) // Vista
                if (Win32Methods.IsUACEnabled())  // UAC is on
                {
                    int nZone = Win32Methods.IEIsProtectedModeURL(CurrentUrl);
                    if (nZone == 0)  // Protected mode
                        bUseProtected = true;
                }

            IntPtr hwndIE;

            if (!bUseProtected)  // Not protected,  CreateIENormally
            {
                hwndIE = CreateIENormally(hwndParent);

                if (hwndIE != IntPtr.Zero)
                {
                    Win32Methods.SetParent(hwndIE, hwndParent);
                    // The normally created window's style is replaced outright with child and
                    // visible, dropping every other style bit.
                    Win32Methods.SetWindowLong(hwndIE, GetWindowLongIndex.GWL_STYLE, (uint)(WindowStyles.WS_CHILD | WindowStyles.WS_VISIBLE));
                }
            }
            else  // Protected mode
            {
                hwndIE = CreateIEForProtected(hwndParent);

                if (hwndIE != IntPtr.Zero)
                {
                    Win32Methods.SetParent(hwndIE, hwndParent);
                    uint nIEStyle = Win32Methods.GetWindowLong(hwndIE, GetWindowLongIndex.GWL_STYLE);

                    // The protected window keeps its other style bits; only the caption and sizing
                    // frame are cleared.
                    nIEStyle &= ~(uint)(WindowStyles.WS_CAPTION | WindowStyles.WS_THICKFRAME);
                    Win32Methods.SetWindowLong(hwndIE, GetWindowLongIndex.GWL_STYLE, (uint)nIEStyle);
                }
            }

            if (hwndIE != IntPtr.Zero)
            {
                // Placed at the panel's origin with the host's current size, truncated to whole
                // units.
                Win32Methods.SetWindowPos(hwndIE, IntPtr.Zero, 0, 0,
                    (int)this.ActualWidth, (int)this.ActualHeight,
                    SetWindowPosFlags.SWP_NOOWNERZORDER);

                // Shown only after reparenting and sizing, so it does not first appear as a
                // separate top-level window.
                _Browser.Visible = true;

                // Setup event sink
                _Events = new IEEvents(this);
                System.Runtime.InteropServices.ComTypes.IConnectionPointContainer cpc =
                    _Browser as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;

                Guid guidConnectionPoint = typeof(DWebBrowserEvents2).GUID;
                System.Runtime.InteropServices.ComTypes.IConnectionPoint cp = null;
                cpc.FindConnectionPoint(ref guidConnectionPoint, out cp);
                // The sink is advised only when a window was obtained; the cookie is what
                // DestroyAppWindow later unadvises.
                cp.Advise(_Events, out _Cookie);
            }

            // BuildWindowCore ignores this value; when creation failed it wraps IntPtr.Zero.
            return new HandleRef(this, hwndIE);
        }

        IntPtr CreateIENormally(IntPtr hwndParent)
        {
            IntPtr hwndIE = IntPtr.Zero;
            
            // The new browser stays hidden until CreateAppWindow has reparented it.
            _Browser = new InternetExplorerClass();
            _Browser.Visible = false;
            SetupBrowser();
            _ProtectedMode = false;

            // Get window handle
            hwndIE = new IntPtr(_Browser.HWND);

            // Navigate to the homepage
            object emptyObj = null;
            // The first page is whatever CurrentUrl holds when the host builds its window.
            _Browser.Navigate(CurrentUrl, ref emptyObj, ref emptyObj, ref emptyObj, ref emptyObj);
            return hwndIE;
        }

        IntPtr CreateIEForProtected(IntPtr hwndParent)
        {
            IntPtr hwndIE = IntPtr.Zero;
            PROCESS_INFORMATION procInfo = new PROCESS_INFORMATION();

            // IELaunchURL starts IE on CurrentUrl, so no separate Navigate follows; a nonzero
            // result returns IntPtr.Zero and leaves _Browser untouched.
            int hresult = Win32Methods.IELaunchURL(CurrentUrl, ref procInfo, IntPtr.Zero);
            if (hresult == 0)
            {
                object browser;
                if (GetBrowserFromIEProcess(ref procInfo, out browser ) == 0 )
                {
                    _Browser = browser as SHDocVw.IWebBrowser2;
                    _Browser.Visible = false;
                    // Give IE a little time to work
                    Thread.Sleep(500);

                    SetupBrowser();
                    _ProtectedMode = true;
                    // Handles are kept only on success, so DestroyAppWindow can terminate this
                    // process.
                    _procInfo = procInfo;
                     _ProtectedMode = true;

                    // Get window handle
                    hwndIE = new IntPtr(_Browser.HWND);
                }
            }
            return hwndIE;
        }

        private void SetupBrowser()
        {
            // Turns off IE's own window parts so only the page area shows inside the panel;
            // ToolBar 0 hides the toolbar.
            _Browser.RegisterAsBrowser = true;
            _Browser.Resizable = false;
            _Browser.MenuBar = false;
            _Browser.StatusBar = false;
            _Browser.FullScreen = false;
            _Browser.AddressBar = false;
            _Browser.ToolBar = 0;
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // The base builds the host window for the Panel child first, so Child.Handle exists
            // for the IE window to be parented to.
            HandleRef hwnd = base.BuildWindowCore(hwndParent);

            CreateAppWindow(Child.Handle);
            
            return hwnd;
        }

        void Child_SizeChanged(object sender, EventArgs e)
        {
            RECT r;
            // The client rectangle starts at 0,0, so right and bottom are the width and height.
            // Example: an 800 by 600 panel sets Width 800 and Height 600.
            Win32Methods.GetClientRect(Child.Handle, out r);

            // Size changes before the browser exists are ignored; CreateAppWindow sizes it from
            // ActualWidth and ActualHeight instead.
            if (_Browser != null)
            {
                _Browser.Height = r.bottom;
                _Browser.Width = r.right;
            }
        }

        internal SHDocVw.IWebBrowser2 Browser
        {
            get { return _Browser; }
        }

        public HwndHost HwndHost
        {
            get { return this; }
        }

        public string DocumentTitle
        {
            get
            {
                string title = null;

                try
                {
                    // On exception the error is logged and null is returned.
                    GetSafeDocumentTitle(_Browser, out title);
                }
                catch (Exception e)
                {
                    LogFile.LogLine("IEHostFrame::DocumentTitle", "threw an exception", e);
                }

                return title;
            }
        }

        void SetCanGoBack(bool canGoBack)
        {
            SetValue(CanGoBackPropertyKey, canGoBack);
        }

        public bool CanGoBack
        {
            get { return (bool)GetValue(CanGoBackPropertyKey.DependencyProperty); }
        }

        void SetCanGoForward(bool canGoForward)
        {
            SetValue(CanGoForwardPropertyKey, canGoForward);
        }

        public bool CanGoForward
        {
            get { return (bool)GetValue(CanGoForwardPropertyKey.DependencyProperty); }
        }

        public string CurrentUrl
        {
            get { return (string)GetValue(CurrentUrlProperty); }
            set { SetValue(CurrentUrlProperty, value); }
        }

        static void OnCurrentUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IEHostFrame frame = d as IEHostFrame;
            
            // Before the browser exists the new value is just stored for CreateAppWindow; the
            // guard skips navigation for writes made by this class.
            if (frame._Browser != null && !frame._DontNavigate)
            {
                // Anything other than Success, including Launched, restores the old value under
                // the guard. Example: setting "C:" opens the drive in the shell, returns Launched,
                // and CurrentUrl goes back to its previous value.
                if (frame.Navigate((string)e.NewValue) != NavigateResult.Success)
                {
                    frame._DontNavigate = true;
                    frame.CurrentUrl = (string)e.OldValue;
                    frame._DontNavigate = false;
                }
            }
        }

        public int OpticalZoom
        {
            get { return (int)GetValue(OpticalZoomProperty); }
            set { SetValue(OpticalZoomProperty, value); }
        }

        static void OnOpticalZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IEHostFrame frame = d as IEHostFrame;
            // The new value is read back through the property and boxed for ExecWB; no output is
            // requested.
            object arg1 = frame.OpticalZoom;
            object arg2 = null;

            SHDocVw.IWebBrowser2 webBrowser = frame._Browser;

            // A value set before the browser exists is stored but reaches the browser only on a
            // later change.
            if (webBrowser != null)
                webBrowser.ExecWB(SHDocVw.OLECMDID.OLECMDID_OPTICAL_ZOOM, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref arg1, ref arg2);
        }

        void SetIsSecurePage(bool secure)
        {
            SetValue(IsSecurePageKey, secure);
        }

        public bool IsSecurePage
        {
            get { return (bool)GetValue(IsSecurePageKey.DependencyProperty); }
        }

        internal void SetStatusText(string text)
        {
            // Called from OnBrowserEvent with the browser's status text.
            SetValue(StatusTextKey, text);
        }

        public string StatusText
        {
            get { return (string)GetValue(StatusTextKey.DependencyProperty); }
        }

        #region Events
        /// <summary>
        /// Raised from OnBrowserEvent for the Navigating and Navigated browser events and bubbles
        /// up the element tree.
        /// </summary>
        public event RoutedEventHandler Navigating
        {
            add { AddHandler(NavigatingEvent, value); }
            remove { RemoveHandler(NavigatingEvent, value); }
        }

        public event RoutedEventHandler Navigated
        {
            add { AddHandler(NavigatedEvent, value); }
            remove { RemoveHandler(NavigatedEvent, value); }
        }

        #endregion  //  Events

        /// <summary>
        /// A null or empty value turns off the retry check in IEEvents.BeforeNavigate2; the
        /// constructor sets a default prefix.
        /// </summary>
        public string SpecialRetryUrl
        {
            get { return _SpecialRetryUrl; }
            set { _SpecialRetryUrl = value; }
        }

        /// <summary>
        /// A null or empty value turns off redirecting failed navigations to an offline page.
        /// </summary>
        public string OfflinePage
        {
            get { return _OfflinePage; }
            set { _OfflinePage = value; }
        }
    }
}
