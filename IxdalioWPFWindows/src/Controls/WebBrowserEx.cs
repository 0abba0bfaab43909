/*
 * Extends the Windows Forms WebBrowser so that the native ActiveX object's IWebBrowser2 interface
 * is kept while the control is attached. WebBrowserFrame uses it to send commands such as optical
 * zoom straight to the native browser.
 */
using WF = System.Windows.Forms;

namespace Ixdalio.WPF.Windows.Controls
{
    public class WebBrowserEx : WF.WebBrowser
    {
        private SHDocVw.IWebBrowser2 _IWebBrowser2;
        private System.Windows.Forms.AxHost.ConnectionPointCookie _Cookie;

        public WebBrowserEx()
        {
        }

        internal SHDocVw.IWebBrowser2 WebBrowserInterface
        {
            get { return (_IWebBrowser2); }
        }

        protected override void AttachInterfaces(object nativeActiveXObject)
        {
            // The as-cast leaves the field null when the native object lacks IWebBrowser2.
            _IWebBrowser2 = nativeActiveXObject as SHDocVw.IWebBrowser2;
            base.AttachInterfaces(nativeActiveXObject);
        }

        protected override void DetachInterfaces()
        {
            base.DetachInterfaces();
            // Cleared after detaching, so callers must null-check WebBrowserInterface, as
            // OnOpticalZoomChanged does.
            _IWebBrowser2 = null;
        }

        protected override void CreateSink()
        {
            base.CreateSink();
        }

        /// <summary>
        /// Disconnects this class's cookie, then the base class's own event sink.
        /// </summary>
        protected override void DetachSink()
        {
            if (null != _Cookie)
            {
                _Cookie.Disconnect();
                _Cookie = null;
            }
            base.DetachSink();
        }   
    }
}
