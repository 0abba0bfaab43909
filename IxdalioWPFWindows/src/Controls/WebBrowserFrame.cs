/*
 * Wraps a hosted Windows Forms browser as a WPF element and mirrors its state into dependency
 * properties and routed events. Browser events (navigating, document completed, history,
 * encryption and status text changes) push values into CurrentUrl, CanGoBack, CanGoForward,
 * IsSecurePage and StatusText. Writing CurrentUrl or OpticalZoom from WPF drives the browser in
 * the other direction. The _SuppressNavigation flag keeps the two directions apart, so a URL
 * reported by the browser is not navigated to again. Layout and the visual and logical trees
 * expose exactly one child, the WebBrowserHost.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections;
using WF = System.Windows.Forms;

using Ixdalio.WPF.Windows.Helpers;

namespace Ixdalio.WPF.Windows.Controls
{
    /// <summary>
    /// WPF wrapper to host a Windows Forms WebBrowser control.
    /// </summary>
    public class WebBrowserFrame : FrameworkElement
    {
        /// <summary>
        /// Created once in the constructor and never replaced; every browser call and every layout
        /// pass goes through it.
        /// </summary>
        private WebBrowserHost _WebBrowserHost;
        /// <summary>
        /// True only while a browser event writes CurrentUrl; OnCurrentUrlChanged then skips
        /// Navigate, otherwise each Navigating event would start a fresh navigation to the URL it
        /// just reported.
        /// </summary>
        private bool _SuppressNavigation;

        #region Dependency Property Stuff

        /// <summary>
        /// Read-only properties: only this class holds the keys and sets values through them, while
        /// the public getters read the key's DependencyProperty.
        /// </summary>
        private static readonly DependencyPropertyKey CanGoBackPropertyKey =
            DependencyProperty.RegisterReadOnly("CanGoBack", typeof(bool), typeof(WebBrowserFrame), new UIPropertyMetadata(false));
        private static readonly DependencyPropertyKey CanGoForwardPropertyKey =
            DependencyProperty.RegisterReadOnly("CanGoForward", typeof(bool), typeof(WebBrowserFrame), new UIPropertyMetadata(false));

        /// <summary>
        /// Two-way: outside writes navigate through OnCurrentUrlChanged, and browser events write
        /// the value back under suppression.
        /// </summary>
        public static readonly DependencyProperty CurrentUrlProperty =
            DependencyProperty.Register("CurrentUrl", typeof(string), typeof(WebBrowserFrame), new UIPropertyMetadata(null, new PropertyChangedCallback(OnCurrentUrlChanged)));
        public static readonly DependencyProperty OpticalZoomProperty =
            DependencyProperty.Register("OpticalZoom", typeof(int), typeof(WebBrowserFrame), new UIPropertyMetadata(100, new PropertyChangedCallback(OnOpticalZoomChanged)));

        private static readonly DependencyPropertyKey IsSecurePageKey =
            DependencyProperty.RegisterReadOnly("IsSecurePage", typeof(bool), typeof(WebBrowserFrame), new UIPropertyMetadata(false));
        private static readonly DependencyPropertyKey StatusTextKey =
            DependencyProperty.RegisterReadOnly("StatusText", typeof(string), typeof(WebBrowserFrame), new UIPropertyMetadata(null, null));

        /// <summary>
        /// Both events bubble and are raised with plain RoutedEventArgs that carry no URL; handlers
        /// read CurrentUrl, which is already updated when they run.
        /// </summary>
        public static RoutedEvent NavigatingEvent = EventManager.RegisterRoutedEvent("Navigating", RoutingStrategy.Bubble, typeof(EventHandler), typeof(WebBrowserFrame));
        public static RoutedEvent NavigatedEvent = EventManager.RegisterRoutedEvent("Navigated", RoutingStrategy.Bubble, typeof(EventHandler), typeof(WebBrowserFrame));

        /// <summary>
        /// Command group for the Exec call in ShowIESettingsDlg; it is a mutable field because Exec
        /// takes it by ref, which C# refuses for readonly fields outside a constructor.
        /// </summary>
        private System.Guid _CmdGuid = new Guid("ED016940-BD5B-11CF-BA4E-00C04FD70816");

        #endregion
        public WebBrowserEx WebBrowser
        {
            get { return (_WebBrowserHost.WebBrowser); }
        }

        static WebBrowserFrame()
        {
        }

        public WebBrowserFrame()
        {            
            _SuppressNavigation = false;
            _WebBrowserHost = new WebBrowserHost();
            _WebBrowserHost.WebBrowser.EncryptionLevelChanged += new EventHandler(WebBrowser_EncryptionLevelChanged);
            _WebBrowserHost.WebBrowser.StatusTextChanged += new EventHandler(WebBrowser_StatusTextChanged);
            // Outside design mode the host joins the logical and visual trees, and
            // InvalidateMeasure asks for a layout pass that includes it.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                AddLogicalChild(_WebBrowserHost);
                AddVisualChild(_WebBrowserHost);
                InvalidateMeasure();
            }

            _WebBrowserHost.WebBrowser.CanGoBackChanged += new EventHandler(WebBrowser_CanGoBackChanged);
            _WebBrowserHost.WebBrowser.CanGoForwardChanged += new EventHandler(WebBrowser_CanGoForwardChanged);
            _WebBrowserHost.WebBrowser.Navigating += new WF.WebBrowserNavigatingEventHandler(WebBrowser_Navigating);
            _WebBrowserHost.WebBrowser.DocumentCompleted += new WF.WebBrowserDocumentCompletedEventHandler(WebBrowser_DocumentCompleted); 
        }

        void WebBrowser_StatusTextChanged(object sender, EventArgs e)
        {
            string text = _WebBrowserHost.WebBrowser.StatusText;
            SetStatusText(text);
        }

        void WebBrowser_EncryptionLevelChanged(object sender, EventArgs e)
        {
            // Insecure, Mixed and Unknown count as not secure; every other encryption level sets
            // IsSecurePage to true.
            if((_WebBrowserHost.WebBrowser.EncryptionLevel == WF.WebBrowserEncryptionLevel.Insecure) ||
                (_WebBrowserHost.WebBrowser.EncryptionLevel == WF.WebBrowserEncryptionLevel.Mixed) ||
                (_WebBrowserHost.WebBrowser.EncryptionLevel == WF.WebBrowserEncryptionLevel.Unknown))
            {
                SetIsSecurePage(false);
            }
            else
            {
                SetIsSecurePage(true);
            }
        }

        void WebBrowser_DocumentCompleted(object sender, WF.WebBrowserDocumentCompletedEventArgs e)
        {
            // Stores the loaded document's URL without triggering another navigation; the flag is
            // reset before Navigated is raised, so handlers that set CurrentUrl do navigate.
            _SuppressNavigation = true;
            CurrentUrl = e.Url.ToString();
            _SuppressNavigation = false;
            RoutedEventArgs re = new RoutedEventArgs(NavigatedEvent);
            RaiseEvent(re);
        }

        void WebBrowser_Navigating(object sender, WF.WebBrowserNavigatingEventArgs e)
        {
            // Same pattern as DocumentCompleted; the navigation is never cancelled here, and
            // listeners only get a notification.
            _SuppressNavigation = true;
            CurrentUrl = e.Url.ToString();
            _SuppressNavigation = false;
            RoutedEventArgs re = new RoutedEventArgs(NavigatingEvent);
            RaiseEvent(re);
        }

        void WebBrowser_CanGoForwardChanged(object sender, EventArgs e)
        {
            SetCanGoForward(_WebBrowserHost.WebBrowser.CanGoForward);
        }

        void WebBrowser_CanGoBackChanged(object sender, EventArgs e)
        {
            SetCanGoBack(_WebBrowserHost.WebBrowser.CanGoBack);
        }   

        #region WPF Public Properties and Methods

        public bool GoForward()
        {
            // Returns the wrapped control's result, which is false when there is no forward entry
            // to move to.
            return (_WebBrowserHost.WebBrowser.GoForward());
        }

        public bool GoBack()
        {
            return (_WebBrowserHost.WebBrowser.GoBack());
        }

        public void Navigate(string url)
        {
            // Navigates directly; CurrentUrl changes later, when the browser raises Navigating.
            _WebBrowserHost.WebBrowser.Navigate(url);
        }

        public void GoHome()
        {
            _WebBrowserHost.WebBrowser.GoHome();
        }

        public void SearchWeb(string searchText)
        {
            string locale = "en";
            // Sets CurrentUrl instead of calling Navigate, so the change callback does the
            // navigation; for example, "a b" is escaped to q=a%20b, with hl fixed to en.
            CurrentUrl = String.Format("http://www.google.com/search?hl={0}&q={1}", locale, Uri.EscapeDataString(searchText));
        }

        public void ShowIESettingsDlg()
        {
            object o = new object();

            try
            {
                // Any failure, such as no loaded document or a DOM object without
                // IOleCommandTarget, is swallowed and the call does nothing.
                Win32.IOleCommandTarget commandTarget = _WebBrowserHost.WebBrowser.Document.DomDocument as Ixdalio.WPF.Win32.IOleCommandTarget;
                // The same boxed object serves as both input and output argument; its content is
                // not read afterwards.
                commandTarget.Exec(ref _CmdGuid, (uint)MiscCommandTarget.Options, Win32.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref o, ref o);
            }
            catch (Exception)
            {
                // ignore                
            }
        }

        public System.Windows.Interop.HwndHost HwndHost
        {
            get { return _WebBrowserHost; }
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
            // Runs only when the value actually changes, so writing the current URL again does not
            // reload; browser-originated writes are skipped through _SuppressNavigation.
            WebBrowserFrame frame = d as WebBrowserFrame;
            if (!frame._SuppressNavigation)
            {
                frame.Navigate((string)e.NewValue);
            }
        }
        public int OpticalZoom
        {
            get { return (int)GetValue(OpticalZoomProperty); }
            set { SetValue(OpticalZoomProperty, value); }
        }

        /// <summary>
        /// Sends the new zoom percentage (default 100) to the native browser without a prompt. Changes
        /// made before WebBrowserEx has attached the native interface are not sent.
        /// </summary>
        static void OnOpticalZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {            
            WebBrowserFrame frame = d as WebBrowserFrame;
            // Read back from the property and boxed into an object because ExecWB takes its
            // arguments by ref; outValue is discarded.
            object zoom = frame.OpticalZoom;
            object outValue = null;

            if (frame.WebBrowser.WebBrowserInterface != null)
            {
#pragma warning disable 618
                frame.WebBrowser.WebBrowserInterface.ExecWB(SHDocVw.OLECMDID.OLECMDID_OPTICAL_ZOOM, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref zoom, ref outValue);
#pragma warning restore 618
            }
        }

        void SetIsSecurePage(bool secure)
        {
            SetValue(IsSecurePageKey, secure);
        }

        public bool IsSecurePage
        {
            get { return (bool)GetValue(IsSecurePageKey.DependencyProperty); }
        }

        void SetStatusText(string text)
        {
            SetValue(StatusTextKey, text);
        }

        public string StatusText
        {
            get { return (string)GetValue(StatusTextKey.DependencyProperty); }
        }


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
        #endregion
     
        protected override Size MeasureOverride(Size constraint)
        {
            // The element asks for whatever size the host wants within the constraint.
            _WebBrowserHost.Measure(constraint);
            return (_WebBrowserHost.DesiredSize);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // The host always gets the full arranged area starting at the origin, and the frame
            // reports that size as used.
            _WebBrowserHost.Arrange(new Rect(arrangeSize));
            return arrangeSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // Only index 0 exists, matching a VisualChildrenCount of 1.
            if (index != 0) { throw new ArgumentOutOfRangeException("index", index, "WebBrowserFrame.GetVisualChild index is out of range"); }
            return _WebBrowserHost;
        }

        protected override IEnumerator LogicalChildren
        {
            // Enumerates just the host, mirroring the single visual child.
            get { return (new SingleItemEnumerator(_WebBrowserHost)); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Command ids for Exec in the _CmdGuid group; only Options is sent here.
        /// </summary>
        private enum MiscCommandTarget
        {
            Find = 1,
            ViewSource = 2,
            Options = 3,
            Undo = 43,
        } 
    }
}
