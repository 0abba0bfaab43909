using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Net;
using System.Xml;
using System.IO;
using Ixdalio.WPF.Windows;

using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Animation;

using System.Windows.Controls;
using Ixdalio.WPF.Windows.Controls;
using System.ComponentModel;

namespace ZaldaRex
{
    /// <summary>
    /// One media item on the remote sharing service, identified by session, medium ID and speed. It
    /// resolves that item to a local playlist path that the player can open.
    /// </summary>
    public class OrbItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Called on the UI thread when a stream lookup ends in any result other than Success. The
        /// url argument is null in that case.
        /// </summary>
        public delegate void GetStreamErroredHandler(string url, GetStreamResult result);
        public GetStreamErroredHandler StreamErrored;
        private delegate void GetStreamFinishedHandler(OrbItem item, string url, GetStreamResult result);

        /// <summary>
        /// Shared by all instances, so only one stream URL exists at a time. Every item's UrlStream
        /// returns the most recent result, whichever item requested it.
        /// </summary>
        private static string _UrlStream = null;
        /// <summary>
        /// Starts signalled so that CancelAnyStream does not block before any lookup has run. It is
        /// reset while a lookup thread is working.
        /// </summary>
        private static ManualResetEvent _ThreadDoneEvent = new ManualResetEvent(true);

        public OrbItem()
        {
            _MediumID = null;
            _SessionID = null;
            // -1 marks an item created without a speed. It is passed to the server unchanged.
            _Speed = -1;
        }

        public OrbItem(string sessid, string medid, int speed)
        {
            _MediumID = medid;
            _SessionID = sessid;
            _Speed = speed;
        }
        #region -   Get stream support   -
        /// <summary>
        /// Aborts the request in flight, if there is one, and then blocks until the lookup thread
        /// signals it has finished. Calling this from the UI thread can stall it for as long as the
        /// abort takes to surface. Any exception is swallowed.
        /// </summary>
        public static void CancelAnyStream()
        {
            try
            {
                if (_WebRequest != null)
                {
                    _WebRequest.Abort();
                }
                _ThreadDoneEvent.WaitOne();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Kicks off a thread to initialite _UrlStream
        /// </summary>
        public void GetStreamAsync()
        {
            // Waits out any earlier lookup first, because the request field and the result URL are
            // shared statics. The previous item's stream is then cleared, so that a player bound to
            // UrlStream does not open it while the new one is looked up.
            CancelAnyStream();
            _UrlStream = null;
            NotifyPropertyChanged("UrlStream");
            // Reset before the thread starts, so a lookup asked for right after this one waits
            // for it.
            _ThreadDoneEvent.Reset();
            Thread thread = new Thread(GetStreamProc);
            thread.Start(this);
        }
        /// <summary>
        /// This should only ever be running on a background thread!
        /// </summary>
        /// <param name="data"></param>
        private void GetStreamProc(object data)
        {
            OrbItem item = data as OrbItem;
            string url = null;

            GetStreamResult result = GetStreamResult.CantConnect;

            try
            {
                url = GetStream(item);
                if (url != null)
                {
                    result = GetStreamResult.Success;
                }
            }
            catch (WebException we)
            {
                // An aborted request is reported as Aborted, not CantConnect. This lets the UI
                // tell a user cancel apart from a network failure.
                if (we.Status == WebExceptionStatus.RequestCanceled)
                {
                    result = GetStreamResult.Aborted;
                }
                else
                {
                    result = GetStreamResult.CantConnect;
                }
            }
            catch (Exception)
            {
                result = GetStreamResult.CantConnect;
            }
            finally
            {
                // Deregisters the request whether the lookup succeeded or failed.
                Orb.RemoveWebRequest(_WebRequest);
            }

            //  kick back to the main thread (a UI dialog may be shown while we are here)
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                // Send priority runs the result ahead of other queued UI work. The done event is
                // set right after queueing, without waiting for the handler to run.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                            new GetStreamFinishedHandler(OnGetStreamFinished), item, url, result);
            }

            _ThreadDoneEvent.Set();
        }

        private void OnGetStreamFinished(OrbItem item, string url, GetStreamResult result)
        {
            // Writes the shared static before raising the change, so bound views read the new
            // value. A failed lookup stores null here.
            _UrlStream = url;
            item.NotifyPropertyChanged("UrlStream");
            if (result != GetStreamResult.Success && item.StreamErrored != null)
            {
                item.StreamErrored(url, result);
            }
        }

        private static HttpWebRequest _WebRequest;
        //
        //  NOTE: This can throw a WebException 
        //  
        //  This mimics the HTML5 web client (webonline.js)
        //  

        private static string GetStream(OrbItem item)
        {
            string streamUrl = null;

            // IDs are inserted without URL encoding. A value that contains & or = changes the
            // query string.
            string url = string.Format("http://{0}/xml/stream?sid={1}&streamFormat=asx&mediumId={2}&speed={3}&type=pc", 
                                       Orb.OrbBaseUrl, item.SessionID, item.MediumID, item.Speed);

            // Kept in a static so CancelAnyStream can abort it from another thread. A second
            // concurrent lookup would overwrite it.
            _WebRequest = WebRequest.Create(url) as HttpWebRequest;
            // The user agent is fixed. The server may depend on this value.
            _WebRequest.KeepAlive = false;
            _WebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; ALE)";

            Orb.AddWebRequest(_WebRequest);

            // Connection and HTTP errors are thrown here, before the try block below. They reach
            // GetStreamProc as WebException.
            WebResponse response = _WebRequest.GetResponse();

            Stream stream = null;
            StreamReader sr = null;
            XmlReader xr = null;

            try
            {
                stream = response.GetResponseStream();

                sr = new StreamReader(stream);

                xr = XmlReader.Create(sr);

                while (xr.Read() == true)
                {
                    if (xr.NodeType == XmlNodeType.Element)
                    {
                        // Checks the element name and then walks its attributes. Name changes to
                        // each attribute's name, and for a url attribute Value is that attribute's
                        // text.
                        do
                        {
                            if (xr.Name == "status")
                            {
                                // Throws if the code attribute is missing or not an integer. Any
                                // exception is caught below and the method returns null.
                                int code = int.Parse(xr.GetAttribute("code"));
                                LogFile.LogLine("OrbItem::GetStream", "orb request status = " + code);
                            }
                            else if (xr.Name == "url")
                            {
                                //  The server returns an mms:// url to the media, which gets wrapped into an
                                //  ASX playlist:
                                //
                                //  <ASX version="3.0"><PARAM NAME="encoding" value="utf-8"/> <PARAM NAME = "AllowShuffle" VALUE = "Yes"/><PARAM NAME = "Prebuffer" VALUE = "false"/><ENTRY><REF HREF="mms://..."/></ENTRY></ASX>";
                                // Escaped for XML, so a url with & or a quote in it still makes a
                                // valid playlist.
                                string mms = System.Security.SecurityElement.Escape(xr.Value);
                                string asx = string.Format("<ASX version=\"3.0\">" +
                                                           "<PARAM NAME=\"encoding\" value=\"utf-8\" />" +
                                                           "<PARAM NAME = \"AllowShuffle\" VALUE = \"Yes\"/>" +
                                                           "<PARAM NAME = \"Prebuffer\" VALUE = \"false\"/>" +
                                                           "<ENTRY><REF HREF=\"{0}\"/></ENTRY></ASX>", mms);

                                    //  save it as xml on the client 
                                string asxPath = Path.Combine(Path.GetTempPath(), "__ALEOnDemandStream.asx");
                                using (StreamWriter writer = File.CreateText(asxPath))
                                {
                                    writer.Write(asx);
                                    writer.Close();
                                }
                                streamUrl = asxPath;
                                break;
                            }
                        } while (xr.MoveToNextAttribute() == true);
                    }
                    // Stops at the first url found. With no url element the method returns null,
                    // which the caller reports as CantConnect.
                    if (streamUrl != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception we)
            {
                // Parse and file errors are logged and swallowed, so the caller sees a null result
                // and not an exception.
                LogFile.LogLine("Orb::GetStream", "threw an exception", we);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                if (sr != null)
                {
                    sr.Close();
                }
                if (xr != null)
                {
                   xr.Close();  
                }
                if (response != null)
                {
                    response.Close();
                }
            }

            return streamUrl;
        }
        #endregion



        #region -   Properties   -
        public string UrlStream
        {
            // Comes from the shared static, not from this instance.
            get { return _UrlStream; }
        }
        public string MediumID
        {
            get { return _MediumID; }
        }

        public string SessionID
        {
            get { return _SessionID; }
        }
        public int Speed
        {
            get { return _Speed; }
        }
        public bool IsHDVideo
        {
            // Always false, so HD status is left to the server. Callers cannot rely on this value.
            get { return false; }  // let the server determine if it's HD or not
        }
        public bool IsDVDVideo
        {
            get { return false; }  // let the server determine if it's DVD or not
        }
        #endregion

        #region -   NotifyPropertyChanged   -

        public event PropertyChangedEventHandler PropertyChanged = null;

        protected virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
        #region -   Member Data   -

        protected string _MediumID;
        protected string _SessionID;
        protected int _Speed;

        #endregion
    }
}
