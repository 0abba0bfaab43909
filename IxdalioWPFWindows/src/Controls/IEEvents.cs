/*
 * Receives Internet Explorer's DWebBrowserEvents2 callbacks for one IEHostFrame and turns the ones
 * it reacts to into BrowserEvent values posted to that frame's Dispatcher, where
 * IEHostFrame.OnBrowserEvent handles them. Each post uses BeginInvoke, so the frame reacts after
 * the callback has returned, never inside it. Two callbacks also decide outcomes directly:
 * NavigateError can cancel a failed navigation and record the failed URL in the frame, and
 * BeforeNavigate2 cancels navigations to the frame's retry prefix. A flag set in BeforeNavigate2
 * is read by the next NavigateError, so the two must fire in that order for a navigation.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using Ixdalio.WPF.Win32;
using SHDocVw;
namespace Ixdalio.WPF.Windows.Controls
{
    class IEEvents : DWebBrowserEvents2
    {
        /// <summary>
        /// Built once in the constructor and reused for every post; it is bound to the frame's
        /// OnBrowserEvent.
        /// </summary>
        BrowserEventHandler _IEHostEventHandler;
        IEHostFrame _Frame;
        /// <summary>
        /// True when the last BeforeNavigate2 came from a browser whose current URL matches the
        /// frame's browser URL; NavigateError redirects to the offline page only while it is true.
        /// </summary>
        bool _NavigatedByUser;

         public IEEvents(IEHostFrame host)
        {
            _Frame = host;
            _IEHostEventHandler = new BrowserEventHandler(_Frame.OnBrowserEvent);
        }

         #region DWebBrowserEvents2 Members

         public void BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
         {
             // pDisp identifies the browser object that is navigating; its LocationURL is where it
             // is now, not the target URL.
             IWebBrowser2 navigatingBrowser = pDisp as IWebBrowser2;
             string navigatingBrowserLocUrl = navigatingBrowser.LocationURL;
             string thisBrowserLocUrl = _Frame._Browser.LocationURL;
             // Example: when the hosted browser itself starts navigating, both URLs match and the
             // flag is set; a frame inside the page that is showing a different URL clears it. The
             // comparison ignores case using the current culture.
             if (navigatingBrowserLocUrl.Equals(thisBrowserLocUrl, StringComparison.CurrentCultureIgnoreCase))
                 _NavigatedByUser = true;
             else
                 _NavigatedByUser = false;

             // Navigating is posted even when this navigation is cancelled below.
             _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                           _IEHostEventHandler, BrowserEvent.Navigating);
             // All three must hold: a retry prefix is configured, an earlier NavigateError
             // recorded a URL, and the target URL starts with the prefix, ignoring case. Example:
             // after a recorded failure, a target made of the default prefix followed by "/page"
             // is cancelled here and the frame navigates to the recorded URL instead.
             if (
                 !string.IsNullOrEmpty(_Frame.SpecialRetryUrl) &&
                 !string.IsNullOrEmpty(_Frame._UrlInError) &&
                 ((string) URL).StartsWith(_Frame.SpecialRetryUrl, StringComparison.CurrentCultureIgnoreCase)
                 )
             {
                 _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                               _IEHostEventHandler, BrowserEvent.RetryPageInError);
                 Cancel = true;
             }
         }

         /// <summary>
         /// Empty members such as this one only fulfil the interface; the browser still raises
         /// those events but nothing reacts to them.
         /// </summary>
         public void ClientToHostWindow(ref int CX, ref int CY)
         {
         }

         public void CommandStateChange(int Command, bool Enable)
         {
             // Only the back and forward command states are forwarded; every other command ID is
             // ignored.
             switch (Command)
             {
                 case (int)CommandStateChangeConstants.CSC_NAVIGATEFORWARD:
                     if (Enable)
                         _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                      _IEHostEventHandler, BrowserEvent.ForwardEnabled);
                     else
                         _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                      _IEHostEventHandler, BrowserEvent.ForwardDisabled);
                     break;

                 case (int)CommandStateChangeConstants.CSC_NAVIGATEBACK:
                     if (Enable)
                         _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                      _IEHostEventHandler, BrowserEvent.BackEnabled);
                     else
                         _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                      _IEHostEventHandler, BrowserEvent.BackDisabled);
                     break;
             }
         }

         public void DocumentComplete(object pDisp, ref object URL)
         {
             // pDisp is not checked, so every DocumentComplete the browser reports, for the top
             // page or a frame inside it, raises Navigated.
             _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                           _IEHostEventHandler, BrowserEvent.Navigated);
         }

         public void DownloadBegin()
         {
         }

         public void DownloadComplete()
         {
         }

         public void FileDownload(bool ActiveDocument, ref bool Cancel)
         {
         }

         public void FileDownload(ref bool Cancel)
         {
         }

         public void NavigateComplete2(object pDisp, ref object URL)
         {
             // The URL is not passed along; the frame reads LocationURL from its browser when the
             // posted event runs.
             _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                           _IEHostEventHandler, BrowserEvent.URLChanged);
         }

         

         public void NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel)
         {
             // Only show the offline page if a failure occurred from a user initiated navigation.
             // E.g.:  if they typed in the url in the browser address bar or selected the Offline Page from
             // the contextual menu.  Ignore failures resulting from background type of navigations.
             if (!string.IsNullOrEmpty(_Frame.OfflinePage) && _NavigatedByUser)
             {
                 // StatusCode arrives boxed; it is unboxed as int, so the boxed value must be an
                 // int, and its bits are then reinterpreted as unsigned before conversion to the
                 // enum.
                 IENavigationErrorStatus navStatus = (IENavigationErrorStatus)(uint)(int)StatusCode;
                 switch (navStatus)
                 {
                     // Only these three failures are intercepted; any other code leaves Cancel
                     // unchanged and the browser handles the error itself.
                     case IENavigationErrorStatus.INET_E_CANNOT_CONNECT:
                     case IENavigationErrorStatus.INET_E_RESOURCE_NOT_FOUND:
                     case IENavigationErrorStatus.INET_E_CONNECTION_TIMEOUT:
                         // Recorded before the post so that a later BeforeNavigate2 already finds
                         // a URL to retry.
                         _Frame._UrlInError = (string)URL;
                         _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                       _IEHostEventHandler, BrowserEvent.ShowNavErrorPage);
                         Cancel = true;
                         break;
                 }
             }
         }

         public void NewWindow2(ref object ppDisp, ref bool Cancel)
         {
         }

         public void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
         {
         }

         public void OnFullScreen(bool FullScreen)
         {
         }

         public void OnMenuBar(bool MenuBar)
         {
         }

         public void OnQuit()
         {
             // The frame takes no action for Quit.
             _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                           _IEHostEventHandler, BrowserEvent.Quit);
         }

         public void OnStatusBar(bool StatusBar)
         {
         }

         public void OnTheaterMode(bool TheaterMode)
         {
         }

         public void OnToolBar(bool ToolBar)
         {
         }

         public void OnVisible(bool Visible)
         {
         }

         public void PrintTemplateInstantiation(object pDisp)
         {
         }

         public void PrintTemplateTeardown(object pDisp)
         {
         }

         public void PrivacyImpactedStateChange(bool bImpacted)
         {
         }

         public void ProgressChange(int Progress, int ProgressMax)
         {
         }

         public void PropertyChange(string szProperty)
         {
         }

         public void SetPhishingFilterStatus(int PhishingFilterStatus)
         {
         }

         public void SetSecureLockIcon(int SecureLockIcon)
         {
             // Any nonzero lock value counts as secure; zero clears the indicator.
             if (SecureLockIcon != 0)
                 _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                               _IEHostEventHandler, BrowserEvent.ShowSecureLock);
             else
                 _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                               _IEHostEventHandler, BrowserEvent.HideSecureLock);
         }

         public void StatusTextChange(string Text)
         {
             // Text is dropped; the handler reads the browser's StatusText when it runs on the
             // dispatcher, so several quick changes can all show the latest text.
             _Frame.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                           _IEHostEventHandler, BrowserEvent.StatusTextChanged);
         }

         public void TitleChange(string Text)
         {
         }

         public void UpdatePageStatus(object pDisp, ref object nPage, ref object fDone)
         {
         }

         public void WindowClosing(bool IsChildWindow, ref bool Cancel)
         {
         }

         public void WindowSetHeight(int Height)
         {
         }

         public void WindowSetLeft(int Left)
         {
         }

         public void WindowSetResizable(bool Resizable)
         {
         }

         public void WindowSetTop(int Top)
         {
         }

         public void WindowSetWidth(int Width)
         {
         }

         public void WindowStateChanged(uint dwWindowStateFlags, uint dwValidFlagsMask)
         {
         }

         #endregion
     }
}
