/*
 * Wraps a remote media service's XML-over-HTTP interface: it logs in, measuring bandwidth first
 * unless a speed is supplied, keeps the session alive on a timer, searches for music, photo and
 * video files, and maintains a TV guide list. The blocking methods (Login, Query,
 * UpdateGuideInternal) build a resource path, send it through DoOrbRequest and walk the XML reply
 * with an XmlReader. The Async variants run those methods on new threads and hand results back to
 * the WPF dispatcher as events. A successful login fills the session id, credentials and speed
 * that every later request reads. Logout aborts in-flight requests from a shared static list and
 * resets the guide to its placeholder row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Timers;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Threading;

using Ixdalio;
using Ixdalio.WPF.Windows;
using Ixdalio.WPF.Windows.MSSearchDB;

namespace ZaldaRex
{
    /// <summary>
    /// Each instance carries one session. The static members are shared by all instances: display
    /// texts, the base host, and the list of active requests.
    /// </summary>
    public class Orb : INotifyPropertyChanged
    {
        /// <summary>
        /// Bundles LoginAsync's arguments into the single object that Thread.Start can pass to
        /// LoginThreadProc.
        /// </summary>
        private class LoginData
        {
            public String Username = null;
            public String Password = null;
            /// <summary>
            /// The default of -1 means "measure". LoginInternal runs a speed test for any value of
            /// zero or less.
            /// </summary>
            public int OverrideSpeed = -1;
            /// <summary>
            /// Passed back unchanged to OrbLoginFinished, so the caller can match a result to its
            /// request.
            /// </summary>
            public Object CallbackData = null;
        }

        /// <summary>
        /// Raised on the dispatcher thread by OnOrbQueryFinished. The items argument is null unless
        /// the result is Success.
        /// </summary>
        public delegate void OrbQueryFinishedHandler(OrbQueryOptions options, OrbOperationResult result, OrbItems items);
        public event OrbQueryFinishedHandler OrbQueryFinished = null;

        /// <summary>
        /// Raised on the dispatcher thread once a LoginAsync attempt, including its retries, has
        /// finished.
        /// </summary>
        public delegate void OrbLoginFinishedHandler(OrbLoginResult result, Object callbackData);
        public event OrbLoginFinishedHandler OrbLoginFinished = null;

        /// <summary>
        /// Raised after OrbQueryFinished, and only when a query started by QueryAsync did not
        /// succeed.
        /// </summary>
        public delegate void OrbErrorOccurredHandler(OrbOperationResult result);
        public event OrbErrorOccurredHandler OrbErrorOccurred = null;

        /// <summary>
        /// Raised synchronously on whatever thread calls UpdateGuide, which may be the guide
        /// timer's thread, before the worker thread starts.
        /// </summary>
        public delegate void OrbGuideUpdateStartedHandler();
        public event OrbGuideUpdateStartedHandler OrbGuideUpdateStarted = null;

        /// <summary>
        /// Raised on the dispatcher thread after a background guide update, including any re-login
        /// retry, completes.
        /// </summary>
        public delegate void OrbGuideUpdateFinishedHandler(OrbOperationResult result);
        public event OrbGuideUpdateFinishedHandler OrbGuideUpdateFinished = null;

        /// <summary>
        /// ReadQueryResult puts this text on music items whose artist field is missing or empty. It
        /// stays null until assigned.
        /// </summary>
        private static String _UnknownArtistText = null;
        public static String UnknownArtistText
        {
            get { return Orb._UnknownArtistText; }
            set { Orb._UnknownArtistText = value; }
        }

        /// <summary>
        /// ReadQueryResult puts this text on music items whose album field is missing or empty. It
        /// stays null until assigned.
        /// </summary>
        private static String _UnknownAlbumText = null;
        public static String UnknownAlbumText
        {
            get { return Orb._UnknownAlbumText; }
            set { Orb._UnknownAlbumText = value; }
        }

        private static Uri _DefaultPhotoIcon = null;
        public static Uri DefaultPhotoIcon
        {
            get { return Orb._DefaultPhotoIcon; }
            set { Orb._DefaultPhotoIcon = value; }
        }

        private static Uri _DefaultMusicIcon = null;
        public static Uri DefaultMusicIcon
        {
            get { return Orb._DefaultMusicIcon; }
            set { Orb._DefaultMusicIcon = value; }
        }

        private static Uri _DefaultVideoIcon = null;
        public static Uri DefaultVideoIcon
        {
            get { return Orb._DefaultVideoIcon; }
            set { Orb._DefaultVideoIcon = value; }
        }

        private static String _RemotePathText = null;
        public static String RemotePathText
        {
            get { return Orb._RemotePathText; }
            set { Orb._RemotePathText = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged = null;
        /// <summary>
        /// Raises PropertyChanged with the given property name. OnOrbGuideUpdateFinished calls it
        /// on the dispatcher with "QueryTVItems".
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Null or empty while logged out. LoginInternal sets it from the orbSessionId element. It
        /// is sent as the sid parameter with every later request and embedded in thumbnail URLs.
        /// </summary>
        private String _OrbSessionID = null;

        /// <summary>
        /// Sent as the maxHeight and maxWidth parameters of every thumbnail URL that
        /// ReadQueryResult builds.
        /// </summary>
        private int _ThumbnailHeight = 150;
        private int _ThumbnailWidth = 150;
        /// <summary>
        /// Hold the last successful credentials, so UpdateGuideThreadProc can log in again after a
        /// CantConnect. LoginInternal resets them to empty at the start of every attempt, so a
        /// failed attempt leaves them blank.
        /// </summary>
        private String _LoggedinUserID;
        private String _loggedinPassword;
        private int _LoggedInOverrideSpeed;
        /// <summary>
        /// The number of extra attempts. Login and Query make RetryCount + 1 tries, so 0 means
        /// exactly one try.
        /// </summary>
        private int _RetryCount = 0;

        /// <summary>
        /// Requests currently in flight through DoOrbRequest, locked on itself. The list is static,
        /// so Logout on any instance aborts the requests of every instance.
        /// </summary>
        private static List<WebRequest> _ActiveWebRequests = new List<WebRequest>();

        /// <summary>
        /// The host and path prefix. DoOrbRequest, the keep-alive ping, TestSpeed and the thumbnail
        /// URLs each add a scheme and a resource to it.
        /// </summary>
        private static String _OrbBaseUrl = "api.orb.com/orb";

        /// <summary>
        /// Locked because DoOrbRequest runs on several worker threads at once, and Logout
        /// enumerates the same list.
        /// </summary>
        internal static void AddWebRequest(WebRequest request)
        {
            lock (_ActiveWebRequests)
            {
                _ActiveWebRequests.Add(request);
            }
        }

        /// <summary>
        /// Called from DoOrbRequest's finally block, so a request leaves the list whether or not it
        /// got a response.
        /// </summary>
        internal static void RemoveWebRequest(WebRequest request)
        {
            lock (_ActiveWebRequests)
            {
                _ActiveWebRequests.Remove(request);
            }
        }

        /// <summary>
        /// A change affects only URLs built afterwards. Thumbnail URLs already stored on items keep
        /// the old host.
        /// </summary>
        internal static String OrbBaseUrl
        {
            get
            {
                return Orb._OrbBaseUrl;
            }
            set
            {
                Orb._OrbBaseUrl = value;
            }
        }

        /// <summary>
        /// Stays disabled until LoginInternal reads maxInactiveInterval and sets the interval.
        /// Logout disables it again.
        /// </summary>
        private System.Timers.Timer _KeepAliveTimer = null;
        /// <summary>
        /// Ticks every minute from construction onward. Its handler does nothing unless TV is
        /// active.
        /// </summary>
        private System.Timers.Timer _GuideTimer = null;

        /// <summary>
        /// Row 0 is a status row whose text shows prompts and errors. Channel rows start at index
        /// 1. The list also serves as the lock that guide reads and Logout's reset share.
        /// </summary>
        private OrbTVGuideItems _GuideItems = null;

        /// <summary>
        /// Makes no network call. It only creates the timers and the single placeholder guide row.
        /// </summary>
        public Orb()
        {
            this._OrbSessionID = null;

            this._KeepAliveTimer = new System.Timers.Timer();
            this._KeepAliveTimer.Enabled = false;
            this._KeepAliveTimer.Elapsed += new ElapsedEventHandler(_KeepAliveTimer_Elapsed);

            this._GuideTimer = new System.Timers.Timer();
            this._GuideTimer.Enabled = true;
            this._GuideTimer.Interval = 60000; // 1 minute
            this._GuideTimer.Elapsed += new ElapsedEventHandler(_GuideChangeTimer_Elapsed);

            this._GuideItems = new OrbTVGuideItems();
            // The placeholder row's speed is -1. ReadGuide treats Count > 1 as "channels already
            // loaded", so this row must always be present.
            this._GuideItems.Add(new OrbTVGuideItem(null, null, null, null, null, -1));
        }

        /// <summary>
        /// Pings the service with the current sid on a System.Timers thread, using a 5-second
        /// timeout. The response is closed unread. A failure is only logged, so a lapsed session is
        /// not reported here.
        /// </summary>
        private void _KeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            String url = String.Format("http://{0}/xml/session.keepAlive?sid={1}", Orb.OrbBaseUrl, this._OrbSessionID);
            HttpWebRequest httpwebrequest = (HttpWebRequest)WebRequest.Create(url);
            httpwebrequest.Timeout = 5000; // 5 seconds
            httpwebrequest.KeepAlive = false;

            WebResponse response = null;
            try
            {
                response = httpwebrequest.GetResponse();
                response.Close();
            }
            catch (Exception ee)
            {
                LogFile.LogLine("Orb::_KeepAliveTimer_Elapsed", "threw an exception", ee);
            }
        }
        /// <summary>
        /// Set by StartTV and cleared by StopTV and Logout. It gates the periodic guide refresh.
        /// </summary>
        private bool _TVActive = false;

        /// <summary>
        /// A timer tick that falls in minute 0, 15, 30 or 45 of the hour starts a refresh. For
        /// example, a tick at 20:15:40 starts one, while a tick at 20:16:05 does not.
        /// </summary>
        private void _GuideChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this._TVActive)
            {
                DateTime now = DateTime.Now;
                if ((now.Minute == 0) || (now.Minute == 15) || (now.Minute == 30) || (now.Minute == 45))
                {
                    this.UpdateGuide();
                }
            }
        }
        /// <summary>
        /// Returns false and does nothing when not logged in. Otherwise it marks TV active and
        /// starts a background update, returning true before the guide has loaded.
        /// </summary>
        public bool StartTV()
        {
            bool success = false;
            if (this.IsLoggedIn)
            {
                this._TVActive = true;
                this.UpdateGuide();
                success = true;
            }
            return success;
        }
        public void StopTV()
        {
            this._TVActive = false;
        }

        /// <summary>
        /// Blocking. It requests the listings with count=0 and timeRange=30 and writes status text
        /// from application resources into row 0. The result stays CantConnect when there is no
        /// response, or when reading throws before ReadGuide returns.
        /// </summary>
        public OrbOperationResult UpdateGuideInternal()
        {
            OrbOperationResult result = OrbOperationResult.CantConnect;


            String resource = String.Format("xml/tv.getListings?sid={0}&count=0&timeRange=30", this._OrbSessionID);

            WebResponse response = Orb.DoOrbRequest(resource, false);
            if (response == null)
            {
                // TryFindResource yields null for a missing key, so the row may receive null text.
                this._GuideItems[0].Update(null, (string)Application.Current.TryFindResource("StrErrorCantGetGuide"));
                result = OrbOperationResult.CantConnect;
            }
            else
            {
                Stream dataStream = null;
                StreamReader reader = null;
                XmlReader xmlreader = null;
                try
                {
                    dataStream = response.GetResponseStream();
                    reader = new StreamReader(dataStream);
                    xmlreader = XmlReader.Create(reader);

                    // Two guide updates may run at once (entering Orb TV starts one from the TV
                    // viewer and one from the main window); only one at a time finds the list new.
                    lock (this._GuideItems)
                    {
                        result = this.ReadGuide(xmlreader);
                    }
                }
                catch (Exception ee)
                {
                    LogFile.LogLine("Orb::UpdateGuideInternal", "threw an exception", ee);
                }
                finally
                {
                    // Each reader is closed in the finally block, so the response is released even
                    // when parsing throws.
                    if (dataStream != null)
                    {
                        dataStream.Close();
                    }
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    if (xmlreader != null)
                    {
                        xmlreader.Close();
                    }
                    response.Close();
                }
            }
            // On success, row 0 asks the user to pick a channel when at least one channel row
            // exists. Otherwise it says the guide needs setting up.
            if (result == OrbOperationResult.Success)
            {
                if (this._GuideItems.Count > 1)
                {
                    this._GuideItems[0].Update(null, (string)Application.Current.TryFindResource("StrSelectChannelBelow"));
                }
                else
                {
                    this._GuideItems[0].Update(null, (string)Application.Current.TryFindResource("StrNeedToSetupOrbGuide"));
                }
            }
            return result;
        }
        /// <summary>
        /// On the first load, when only the placeholder is present, this appends one row per
        /// channel element. Later loads only refresh title and description by position, so the i-th
        /// channel updates row i. For example, with rows 0–3 and five channels in the reply,
        /// channels 4 and 5 are ignored. With two channels, row 3 keeps its old listing. Without a
        /// status element the result stays CantConnect.
        /// </summary>
        private OrbOperationResult ReadGuide(XmlReader xmlreader)
        {
            OrbOperationResult result = OrbOperationResult.CantConnect;
            int i = 1;
            // isNew is decided once, before reading, so channels appended during this pass do not
            // turn the rest of the pass into updates.
            bool isNew = true;
            if (this._GuideItems.Count > 1)
                isNew = false;
            while (xmlreader.Read())
            {
                if (xmlreader.NodeType == XmlNodeType.Element)
                {
                    // The name checks run on the element and then on each of its attributes in
                    // turn, because MoveToNextAttribute moves the reader onto attribute nodes.
                    do
                    {
                        if (xmlreader.Name == "status")
                        {
                            // int.Parse throws when the code attribute is missing or not numeric.
                            // The exception escapes to UpdateGuideInternal, where the result stays
                            // CantConnect.
                            int code = int.Parse(xmlreader.GetAttribute("code"));
                            if (code == 101) // orb server is down on the PC
                            {
                                result = OrbOperationResult.OrbServerDownAtPC;
                                this._GuideItems[0].Update(null, (string)Application.Current.TryFindResource("StrErrorOrbDownAtHome"));
                            }
                            else if (code != 0)
                            {
                                result = OrbOperationResult.CantConnect;
                                this._GuideItems[0].Update(null, (string)Application.Current.TryFindResource("StrErrorCantGetGuide"));
                            }
                            else
                            {
                                result = OrbOperationResult.Success;
                            }

                        }
                        else if (xmlreader.Name.Equals("channel", StringComparison.CurrentCultureIgnoreCase))
                        {
                            String channelID = xmlreader.GetAttribute("orbMediumId");
                            String channelName = xmlreader.GetAttribute("title");

                            String currentListingTitle = null;
                            String currentListingDescription = null;
                            // Reads forward to this channel's end tag. It keeps only the first
                            // title and the first description found inside the channel, even when
                            // nested listings contain more.
                            while (xmlreader.Read())
                            {
                                if ((xmlreader.NodeType == XmlNodeType.Element) &&  xmlreader.Name.Equals("title", StringComparison.CurrentCultureIgnoreCase) && String.IsNullOrEmpty(currentListingTitle))
                                {
                                    currentListingTitle = xmlreader.ReadString();
                                }
                                else if ((xmlreader.NodeType == XmlNodeType.Element) && xmlreader.Name.Equals("description", StringComparison.CurrentCultureIgnoreCase) && String.IsNullOrEmpty(currentListingDescription))
                                {
                                    currentListingDescription = xmlreader.ReadString();
                                }
                                else if ((xmlreader.NodeType == XmlNodeType.EndElement) && xmlreader.Name.Equals("channel", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    break;
                                }
                            }
                            if (isNew)
                            {
                                OrbTVGuideItem newItem = new OrbTVGuideItem(channelName, currentListingTitle, currentListingDescription, this._OrbSessionID, channelID, this._Speed);
                                this._GuideItems.Add(newItem);
                            }
                            else
                            {
                                // Guards against a reply that lists more channels than the rows
                                // loaded on the first pass.
                                if(i < this._GuideItems.Count)
                                    this._GuideItems[i].Update(currentListingTitle, currentListingDescription);
                            }
                            i++;
                        }

                    } while (xmlreader.MoveToNextAttribute());

                }
            }
            return result;
        }

        /// <summary>
        /// Each call starts a new thread, so calls can overlap. The lock inside UpdateGuideInternal
        /// serialises their reads of the list.
        /// </summary>
        public void UpdateGuide()
        {
            if (this.OrbGuideUpdateStarted != null)
            {
                this.OrbGuideUpdateStarted();
            }
            Thread thread = new Thread(UpdateGuideThreadProc);
            thread.Start();
        }

        /// <summary>
        /// A CantConnect triggers one re-login with the stored credentials and one more update.
        /// Other failures, such as OrbServerDownAtPC, are not retried. If no login has ever
        /// succeeded, the stored user id is empty and LoginInternal returns CantConnect without
        /// sending anything.
        /// </summary>
        private void UpdateGuideThreadProc()
        {
            OrbOperationResult result = this.UpdateGuideInternal();
            if (result == OrbOperationResult.CantConnect)
            {
                OrbLoginResult loginresult = this.Login(this._LoggedinUserID, this._loggedinPassword, this._LoggedInOverrideSpeed);
                if (loginresult == OrbLoginResult.Success)
                    result = this.UpdateGuideInternal();
            }

            // Without an application or dispatcher, for example during shutdown,
            // OrbGuideUpdateFinished is never raised.
            if ((Application.Current != null) && (Application.Current.Dispatcher != null))
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new OrbGuideUpdateFinishedHandler(OnOrbGuideUpdateFinished), result);
            }
        }
        /// <summary>
        /// Runs on the dispatcher. Bindings to QueryTVItems are notified first, then the
        /// collection's own NotifyUpdate is called, and finally listeners receive the result.
        /// </summary>
        private void OnOrbGuideUpdateFinished(OrbOperationResult result)
        {
            this.NotifyPropertyChanged("QueryTVItems");
            this.QueryTVItems.NotifyUpdate();
            if (this.OrbGuideUpdateFinished != null)
            {
                this.OrbGuideUpdateFinished(result);
            }
        }

        /// <summary>
        /// Returns at once. The result arrives later through OrbLoginFinished on the dispatcher,
        /// together with callbackData.
        /// </summary>
        public void LoginAsync(String username, String password, int overrideSpeed, Object callbackData)
        {
            Orb.LoginData data = new LoginData();
            data.Username = username;
            data.Password = password;
            data.OverrideSpeed = overrideSpeed;
            data.CallbackData = callbackData;

            Thread thread = new Thread(LoginThreadProc);
            thread.Start(data);
        }

        private void LoginThreadProc(object data)
        {
            Orb.LoginData ld = data as Orb.LoginData;
            OrbLoginResult result = this.Login(ld.Username, ld.Password, ld.OverrideSpeed);
            if ((Application.Current != null) && (Application.Current.Dispatcher != null))
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new OrbLoginFinishedHandler(OnOrbLoginFinished), result, ld.CallbackData);
            }
        }
        private void OnOrbLoginFinished(OrbLoginResult result, Object callbackData)
        {
            if (this.OrbLoginFinished != null)
            {
                this.OrbLoginFinished(result, callbackData);
            }
        }

        /// <summary>
        /// Makes up to RetryCount + 1 attempts. With RetryCount 2 that is three, and each attempt
        /// may run its own speed test. It stops early on Success or BadUsernamePassword, since a
        /// retry cannot change rejected credentials. Exceptions become CantConnect. A negative
        /// RetryCount makes no attempt and returns CantConnect.
        /// </summary>
        public OrbLoginResult Login(String username, String password, int overrideSpeed)
        {
            OrbLoginResult result = OrbLoginResult.CantConnect;
            for (int i = 0; i < (this.RetryCount + 1); i++)
            {
                try
                {
                    result = this.LoginInternal(username, password, overrideSpeed);
                }
                catch (Exception ee)
                {
                    LogFile.LogLine("Orb::Login", "LoginInternal threw an exception", ee);
                    result = OrbLoginResult.CantConnect;
                }

                if ((result == OrbLoginResult.BadUsernamePassword) || (result == OrbLoginResult.Success))
                {
                    break; // exit for
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the stored credentials and chooses a speed. It then sends the login over HTTPS
        /// and reads the status and session id. An empty username returns CantConnect without any
        /// network call. A null username throws, and Login turns that into CantConnect. The result
        /// is Success only when a non-empty orbSessionId element is read.
        /// </summary>
        private OrbLoginResult LoginInternal(String username, String password, int overrideSpeed)
        {
            OrbLoginResult result = OrbLoginResult.CantConnect;
            this._LoggedinUserID = "";
            this._loggedinPassword = "";
            this._LoggedInOverrideSpeed = overrideSpeed;

            if (username.Length > 0)
            {
                int loginSpeed = 0;
                // Measures with a 256 KB payload and floors the kbit/s figure, so a measured
                // 1843.7 becomes 1843.
                if (overrideSpeed <= 0)
                {
                    try
                    {
                        loginSpeed = (int)Math.Floor(TestSpeed(256));
                    }
                    catch (Exception ee)
                    {
                        LogFile.LogLine("Orb::LoginInternal", "TestSpeed threw an exception", ee);
                        // With no measurement there is nothing to log in with, so the attempt ends
                        // here without contacting the login endpoint.
                        return OrbLoginResult.CantConnect;
                    }
                }
                else
                {
                    loginSpeed = overrideSpeed;
                }

                // Uri.EscapeDataString keeps characters such as &, = or spaces in the credentials
                // from splitting the query string. A null password is sent as empty.
                String resource = String.Format("xml/session.login?apiKey=YOUR_API_KEY&l={0}&password={1}&speed={2}&userAgent={3}"
                                                                                                            , Uri.EscapeDataString(username)
                                                                                                            , Uri.EscapeDataString(password ?? "")
                                                                                                            , loginSpeed.ToString()
                                                                                                            , Uri.EscapeDataString("Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; ALE)"));

                // true selects https, so the credentials in the query string travel encrypted.
                WebResponse response = Orb.DoOrbRequest(resource, true);
                if (response == null)
                {
                    result = OrbLoginResult.CantConnect;
                }
                else
                {
                    Stream dataStream = null;
                    StreamReader reader = null;
                    XmlReader xmlreader = null;
                    try
                    {
                        dataStream = response.GetResponseStream();
                        reader = new StreamReader(dataStream);
                        xmlreader = XmlReader.Create(reader);

                        while (xmlreader.Read())
                        {
                            if (xmlreader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                do
                                {
                                    if (xmlreader.Name.Equals("status", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        int code = int.Parse(xmlreader.GetAttribute("code"));
                                        // A status of 0 leaves the result unchanged, so success
                                        // comes only from the session id. Whichever of status or
                                        // orbSessionId is processed last decides the result.
                                        if (code == 5) // incorrect login or password
                                        {
                                            result = OrbLoginResult.BadUsernamePassword;
                                        }
                                        else if (code != 0) // something wrong on the orb server side
                                        {
                                            result = OrbLoginResult.CantConnect;
                                        }
                                        LogFile.LogLine("Orb::LoginInternal", "Login orb status = " + code.ToString());
                                    }
                                    else if (xmlreader.Name.Equals("orbSessionId", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // The field is assigned even when the text is empty, which
                                        // leaves IsLoggedIn false.
                                        this._OrbSessionID = xmlreader.ReadString();
                                        if (this._OrbSessionID.Length > 0)
                                        {
                                            result = OrbLoginResult.Success;
                                            // Saved for UpdateGuideThreadProc's re-login. The
                                            // speed is passed to every file item and guide row
                                            // built later.
                                            this._LoggedinUserID = username;
                                            this._loggedinPassword = password;
                                            this._LoggedInOverrideSpeed = overrideSpeed;
                                            this._Speed = loginSpeed;
                                        }
                                    }

                                    // This is a separate if, not an else-if, so the check runs
                                    // whatever the branches above matched. For example, 20 minutes
                                    // gives 19 × 60 × 1000 = 1,140,000 ms, so each ping lands a
                                    // minute before the session would expire. A non-numeric value
                                    // throws and is caught below, keeping the result reached so
                                    // far.
                                    if (xmlreader.Name.Equals("maxInactiveInterval", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        int intervalMinutes = int.Parse(xmlreader.ReadString());
                                        this._KeepAliveTimer.Interval = (intervalMinutes - 1) * 60 * 1000; //convert to milliseconds
                                        this._KeepAliveTimer.Enabled = true;
                                    }


                                } while (xmlreader.MoveToNextAttribute());

                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        LogFile.LogLine("Orb::LoginInternal", "threw an exception", ee);
                    }
                    finally
                    {
                        if (dataStream != null)
                        {
                            dataStream.Close();
                        }
                        if (reader != null)
                        {
                            reader.Close();
                        }
                        if (xmlreader != null)
                        {
                            xmlreader.Close();
                        }
                        response.Close();
                    }

                }

            }

            return result;
        }


        /// <summary>
        /// Does nothing when not logged in. The session is cleared locally first, so concurrent
        /// work sees IsLoggedIn false. Pending requests are then aborted and the guide reset, and
        /// finally the logout request is sent with the saved id.
        /// </summary>
        public void Logout()
        {
            if (!this.IsLoggedIn)
            {
                //Nothing to do
                return;
            }
            // The id is copied because the field is cleared before the logout request is built.
            String sessionID = this._OrbSessionID;
            this._Speed = 0;
            this._OrbSessionID = null;
            this._KeepAliveTimer.Enabled = false;
            this.StopTV();

            // Aborting makes the blocked GetResponse in DoOrbRequest throw, so it returns null.
            // QueryInternal then sees the cleared session and reports NotLoggedIntoOrb. Holding
            // the lock stops RemoveWebRequest from changing the list during the loop.
            lock (_ActiveWebRequests)
            {
                foreach (WebRequest request in _ActiveWebRequests)
                {
                    request.Abort();
                }
            }

            // Under the lock that guide updates read the list with, so none sees it half reset.
            lock (this._GuideItems)
            {
                this._GuideItems.Clear();
                // Restores the single placeholder row, so the next ReadGuide treats the list as
                // new and appends channels again.
                this._GuideItems.Add(new OrbTVGuideItem(null, null, null, null, null, -1));
            }

            String resource = String.Format("xml/session.logout?sid={0}", sessionID);

            // Local logout is already complete, so a failure of the server-side logout is only
            // logged.
            try
            {
                WebResponse response = Orb.DoOrbRequest(resource, false);
                response.Close();
            }
            catch (Exception ee)
            {
                LogFile.LogLine("Orb::Logout", "threw an exception", ee);
            }

        }

        /// <summary>
        /// Measured or overridden bandwidth in kbit/s from the last successful login. Logout resets
        /// it to 0.
        /// </summary>
        private int _Speed = 0;

        /// <summary>
        /// Extra attempts for Login, Query and RestartOrbOnPC. Guide updates ignore it, apart from
        /// the login they may trigger.
        /// </summary>
        public int RetryCount
        {
            set { this._RetryCount = value; }
            get { return this._RetryCount; }
        }

        /// <summary>
        /// Counts the recursive attempts in RestartOrbOnPCInternal. It is reset on each public
        /// call.
        /// </summary>
        private int _CurrentRestartOrbRetries = 0;

        /// <summary>
        /// True only when a non-empty session id is held.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return this._OrbSessionID != null && !String.IsNullOrEmpty(this._OrbSessionID);
            }
        }

        /// <summary>
        /// Makes up to RetryCount + 1 restart requests. It returns true as soon as any response
        /// arrives, without reading its body. It returns false when not logged in or when every
        /// attempt fails.
        /// </summary>
        public bool RestartOrbOnPC()
        {
            this._CurrentRestartOrbRetries = 0;
            return this.RestartOrbOnPCInternal();
        }

        /// <summary>
        /// Each null response recurses while the counter is below RetryCount. With RetryCount 2 it
        /// makes three requests and then returns false.
        /// </summary>
        private bool RestartOrbOnPCInternal()
        {
            bool result = false;
            if (this.IsLoggedIn)
            {
                String resource = String.Format("xml/computer.restartOrb?sid={0}", this._OrbSessionID);

                WebResponse response = Orb.DoOrbRequest(resource, false);
                if (response == null)
                {
                    if (this._CurrentRestartOrbRetries < this.RetryCount)
                    {
                        this._CurrentRestartOrbRetries++;
                        result = this.RestartOrbOnPCInternal();
                    }
                }
                else
                {
                    response.Close();
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the live list, not a copy. Row 0 is the status row, and worker threads modify
        /// the list while holding its lock.
        /// </summary>
        public OrbTVGuideItems QueryTVItems
        {
            get
            {
                return this._GuideItems;
            }
        }

        /// <summary>
        /// Returns at once. Results arrive through OrbQueryFinished, and failures also through
        /// OrbErrorOccurred, on the dispatcher.
        /// </summary>
        public void QueryAsync(OrbQueryOptions options)
        {
            Thread thread = new Thread(QueryThreadProc);
            thread.Start(options);
        }

        private void QueryThreadProc(object data)
        {
            OrbQueryOptions options = data as OrbQueryOptions;
            OrbItems items;
            OrbOperationResult result = this.Query(options, out items);
            if ((Application.Current != null) && (Application.Current.Dispatcher != null))
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new OrbQueryFinishedHandler(OnOrbQueryFinished), options, result, items);
            }
        }
        /// <summary>
        /// The finished event comes first. For any non-Success result the error event follows, so a
        /// handler on both sees a failure twice.
        /// </summary>
        private void OnOrbQueryFinished(OrbQueryOptions options, OrbOperationResult result, OrbItems items)
        {
            if (this.OrbQueryFinished != null)
            {
                this.OrbQueryFinished(options, result, items);
            }

            if (result != OrbOperationResult.Success)
            {
                if (this.OrbErrorOccurred != null)
                {
                    this.OrbErrorOccurred(result);
                }
            }
        }

        /// <summary>
        /// Makes up to RetryCount + 1 attempts. It stops on Success or NotLoggedIntoOrb, or when
        /// the session has gone, reporting that last case as NotLoggedIntoOrb. Other failures such
        /// as OrbServerDownAtPC are retried. The items come from the last attempt. A negative
        /// RetryCount returns None.
        /// </summary>
        public OrbOperationResult Query(OrbQueryOptions options, out OrbItems items)
        {
            OrbOperationResult result = OrbOperationResult.None;
            items = null;
            for (int i = 0; i < (this.RetryCount + 1); i++)
            {
                try
                {
                    result = this.QueryInternal(options, out items);
                }
                catch (Exception ee)
                {
                    LogFile.LogLine("Orb::Query", "QueryInternal threw an exception", ee);
                    result = OrbOperationResult.CantConnect;
                }


                if (result == OrbOperationResult.NotLoggedIntoOrb)
                    break;
                if (result == OrbOperationResult.Success)
                    break;
                if (!this.IsLoggedIn)
                {
                    result = OrbOperationResult.NotLoggedIntoOrb;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one search for a single media type with its field list. For example, Photo with
        /// LimitCount 20 produces
        /// xml/search?sid=…&amp;count=20&amp;q=mediaType%3Dphoto.file&amp;fields=title,…. The
        /// sequence %3D is the encoded '='. A query type other than the three cases leaves
        /// mediaType and fields null, which format as empty text.
        /// </summary>
        private OrbOperationResult QueryInternal(OrbQueryOptions options,  out OrbItems items)
        {
            OrbOperationResult result = OrbOperationResult.CantConnect;
            items = null;
            
            Dictionary<String, IFileItem> albumCache = new Dictionary<string,IFileItem>();
            Dictionary<String, IFileItem> artistCache = new Dictionary<String, IFileItem>();
            
            
            // Checked before building anything, so no request goes out without a session id.
            if (!this.IsLoggedIn)
            {
                return OrbOperationResult.NotLoggedIntoOrb;
            }
            String resource = null;

            String mediaType = null;
            String fields = null;
            switch (options.QueryType)
            {
                case OrbQueryType.Music:
                    mediaType = "audio.file";
                    fields = "title,thumbnailId,duration,album,artist,path.directory";
                    break;

                case OrbQueryType.Photo:
                    mediaType = "photo.file";
                    fields = "title,thumbnailId,height,width,lastModified,path.directory";
                    break;

                case OrbQueryType.Video:
                    mediaType = "video.file";
                    fields = "title,thumbnailId,duration,lastModified,path.directory";
                    break;
            }

            if (options.LimitCount > 0) // limiting results for quick queries
            {
                resource = String.Format("xml/search?sid={0}&count={1}&q=mediaType%3D{2}&fields={3}"
                                                                                                        , this._OrbSessionID
                                                                                                        , options.LimitCount.ToString()
                                                                                                        , mediaType
                                                                                                        , fields);
            }
            else // no limits, get all the results
            {
                resource = String.Format("xml/search?sid={0}&q=mediaType%3D{1}&fields={2}"
                                                                                            , this._OrbSessionID
                                                                                            , mediaType
                                                                                            , fields);
            }

            WebResponse response = Orb.DoOrbRequest(resource, false);
            // A null response after Logout has aborted the request shows up as a cleared session.
            // That case is reported as NotLoggedIntoOrb, distinct from a network failure.
            if (response == null)
            {
                if (!this.IsLoggedIn)
                {
                    result = OrbOperationResult.NotLoggedIntoOrb;
                }
                else
                {
                    result = OrbOperationResult.CantConnect;
                }
                return result;
            }

            Stream dataStream = null;
            StreamReader reader = null;
            XmlReader xmlreader = null;
            try
            {
                dataStream = response.GetResponseStream();
                reader = new StreamReader(dataStream);
                xmlreader = XmlReader.Create(reader);

                // A parse exception is logged below. The result stays CantConnect and items stays
                // null.
                result = this.ReadQueryResult(xmlreader, options, out items);
            }
            catch (Exception ee)
            {
                LogFile.LogLine("Orb::QueryInternal", "threw an exception", ee);
            }
            finally
            {
                if (dataStream != null)
                {
                    dataStream.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
                if (xmlreader != null)
                {
                    xmlreader.Close();
                }
                response.Close();
            }
            return result;
        }

        /// <summary>
        /// Creates one OrbFileItem per item element and matches field names case-insensitively.
        /// Unknown fields are ignored. Items are returned only when a status of 0 was seen. After
        /// each element the session is rechecked, so a Logout during the read ends it with
        /// NotLoggedIntoOrb.
        /// </summary>
        private OrbOperationResult ReadQueryResult(XmlReader xmlreader, OrbQueryOptions options, out OrbItems items)
        {
            OrbOperationResult result = OrbOperationResult.CantConnect;
            OrbItems oitems = new OrbItems();

            while (xmlreader.Read())
            {
                if (xmlreader.NodeType == XmlNodeType.Element)
                {
                    do
                    {
                        if (xmlreader.Name == "status")
                        {
                            int code = int.Parse(xmlreader.GetAttribute("code"));
                            if (code == 101) // orb server is down on the PC
                            {
                                result = OrbOperationResult.OrbServerDownAtPC;
                            }
                            else if (code != 0)
                            {
                                result = OrbOperationResult.CantConnect;
                            }
                            else
                            {
                                result = OrbOperationResult.Success;
                            }
                        }
                        else if (xmlreader.Name == "item")
                        {
                            OrbFileInfo fileinfo = new OrbFileInfo();
                            fileinfo.QueryType = options.QueryType;

                            fileinfo.MediaID = xmlreader.GetAttribute("orbMediumId");
                            String thumbnailID = null;
                            // Reads the item's field elements up to its end tag. ReadString
                            // consumes each field's text.
                            while (xmlreader.Read())
                            {
                                if (xmlreader.NodeType == XmlNodeType.Element && xmlreader.Name == "field")
                                {
                                    String fieldName = xmlreader.GetAttribute("name");
                                    // A field without a name attribute makes ToLower throw, which
                                    // ends the whole read with CantConnect in QueryInternal.
                                    switch (fieldName.ToLower())
                                    {
                                        case "title":
                                            fileinfo.Name = xmlreader.ReadString();
                                                break;
                                        case "duration":
                                            fileinfo.MediaDuration = xmlreader.ReadString();
                                            break;
                                        case "album":
                                            fileinfo.MusicAlbumTitle = xmlreader.ReadString();
                                            break;
                                        case "artist":
                                            fileinfo.MusicAlbumArtist = xmlreader.ReadString();
                                            break;
                                        case "thumbnailid":
                                            thumbnailID = xmlreader.ReadString();
                                            break;
                                        case "height":
                                            // int.Parse throws on non-numeric text and aborts the
                                            // whole query rather than skipping the item. The same
                                            // holds for the width.
                                            fileinfo.PixelHeight = int.Parse(xmlreader.ReadString());
                                            break;
                                        case "width":
                                            fileinfo.PixelWidth = int.Parse(xmlreader.ReadString());
                                            break;
                                        case "lastmodified":
                                            // lastModified fills both ModifiedDate and
                                            // PhotoDateTaken. DateTime.Parse uses the current
                                            // culture's formats.
                                            fileinfo.ModifiedDate = fileinfo.PhotoDateTaken = DateTime.Parse(xmlreader.ReadString());
                                            break;
                                        case "path.directory":
                                            fileinfo.DirectoryPath = xmlreader.ReadString();
                                            break;
                                    }

                                }
                                else if (xmlreader.NodeType == XmlNodeType.EndElement && xmlreader.Name == "item")
                                    break;
                            }
                            // Without a thumbnailId field, the file's own medium id is used as the
                            // image source. Otherwise the thumbnail's id is used. Both URLs are
                            // bounded by the thumbnail size fields, 150×150 by default.
                            if (thumbnailID == null)
                            {
                                fileinfo.IconUrl = String.Format("http://{0}/data/image?sid={1}&mediumId={2}&maxWidth={3}&maxHeight={4}"
                                                                                                                        , Orb.OrbBaseUrl
                                                                                                                        , this._OrbSessionID
                                                                                                                        , fileinfo.MediaID
                                                                                                                        , this._ThumbnailWidth.ToString()
                                                                                                                        , this._ThumbnailHeight.ToString());
                            }
                            else // thumbnail id is valid
                            {
                                fileinfo.IconUrl = String.Format("http://{0}/data/image?sid={1}&mediumId={2}&maxWidth={3}&maxHeight={4}"
                                                                                                                        , Orb.OrbBaseUrl
                                                                                                                        , this._OrbSessionID
                                                                                                                        , thumbnailID
                                                                                                                        , this._ThumbnailWidth.ToString()
                                                                                                                        , this._ThumbnailHeight.ToString());
                            }

                            // For music, a blank artist or album is replaced with the static text,
                            // which is itself null if it was never set.
                            if (options.QueryType == OrbQueryType.Music)
                            {
                                if (String.IsNullOrEmpty(fileinfo.MusicAlbumArtist))
                                {
                                    fileinfo.MusicAlbumArtist = Orb.UnknownArtistText;
                                }
                                if (String.IsNullOrEmpty(fileinfo.MusicAlbumTitle))
                                {
                                    fileinfo.MusicAlbumTitle = Orb.UnknownAlbumText;
                                }
                            }
                            // The session id and speed current at parse time are stamped onto each
                            // item.
                            fileinfo.SessionID = this._OrbSessionID;
                            fileinfo.Speed = this._Speed;
                            OrbFileItem fileitem = new OrbFileItem(fileinfo);
                            oitems.Add(fileitem);

                        }

                    } while (xmlreader.MoveToNextAttribute());

                    // Runs after every element, so a logout during a long reply stops the loop and
                    // discards the partial items.
                    if (!(this.IsLoggedIn))
                    {
                        items = null;
                        return OrbOperationResult.NotLoggedIntoOrb;
                    }

                }
            }

            if (result == OrbOperationResult.Success)
            {
                items = oitems;
            }
            else
            {
                items = null;
            }

            return result;
        }

        /// <summary>
        /// Downloads a payload from the speed-test endpoint, bypassing the cache. Only the read
        /// loop is timed, so connection and header time are excluded. The rate is bytes × 8 /
        /// seconds / 1000. For example, 262,144 bytes in 1.0 s gives 2097.152 kbit/s, and the login
        /// then uses 2097. A read error is logged and the method returns 0.
        /// </summary>
        private double TestSpeed(int payloadAmountKB)
        {
            String resource = String.Format("http://{0}/data/speedTest?payload={1}", Orb.OrbBaseUrl, payloadAmountKB.ToString());

            HttpWebRequest httpwebrequest = (HttpWebRequest)WebRequest.Create(resource);
            httpwebrequest.KeepAlive = false;
            httpwebrequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);

            WebResponse response = null;
            try
            {
                response = httpwebrequest.GetResponse();
            }
            catch (Exception ee)
            {
                // No answer is no speed: the login's caller then reports CantConnect.
                LogFile.LogLine("Orb::TestSpeed", "threw an exception", ee);
                throw;
            }

            double sizeInKilobits = 0.0;
            if (response != null)
            {
                Stream dataStream = response.GetResponseStream();
                BinaryReader binaryReader = new BinaryReader(dataStream);
                try
                {
                    // Reads in 256-byte chunks until Read returns 0, which marks the end of the
                    // stream.
                    byte[] buffer = new byte[256];
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    int nBytesRead = binaryReader.Read(buffer, 0, 256);
                    int totalBytes = 0;
                    while (nBytesRead > 0)
                    {
                        totalBytes += nBytesRead;
                        nBytesRead = binaryReader.Read(buffer, 0, 256);
                    }
                    sw.Stop();
                    sizeInKilobits = (totalBytes * 8) / sw.Elapsed.TotalSeconds / 1000.0;
                }
                catch (Exception ee)
                {
                    LogFile.LogLine("Orb::TestSpeed", "threw an exception", ee);
                }
                finally
                {
                    if (dataStream != null)
                    {
                        dataStream.Close();
                    }
                    if (binaryReader != null)
                    {
                        binaryReader.Close();
                    }
                    response.Close();
                }
            }
            return sizeInKilobits;
        }

        /// <summary>
        /// Prefixes the base host with http, or https when useSecure is set. It registers the
        /// request so Logout can abort it. It returns the response, or null on any exception,
        /// including HTTP error statuses, which make GetResponse throw. The caller must close a
        /// non-null response.
        /// </summary>
        internal static WebResponse DoOrbRequest(String urlCommand, bool useSecure)
        {
            String urlOrb = null;
            if (useSecure == false)
            {
                urlOrb = String.Format("http://{0}/{1}", Orb.OrbBaseUrl, urlCommand);
            }
            else
            {
                urlOrb = String.Format("https://{0}/{1}", Orb.OrbBaseUrl, urlCommand);
            }

            HttpWebRequest httpwebrequest = (HttpWebRequest)WebRequest.Create(urlOrb);
            // The same user agent string is sent as the userAgent parameter of the login.
            httpwebrequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; ALE)";
            httpwebrequest.KeepAlive = false;

            Orb.AddWebRequest(httpwebrequest);
            WebResponse response = null;
            try
            {
                response = httpwebrequest.GetResponse();
            }
            catch (Exception ee)
            {
                response = null;
                // Logs only the part of the URL before '?', so the sid stays out of the log. Login
                // URLs are not logged at all, because their query carries the password.
                if (!urlOrb.Contains("session.login"))
                {
                    LogFile.LogLine("Orb::DoOrbRequest", "threw an exception url = " + urlOrb.Split('?')[0], ee);
                }
                else
                {
                    LogFile.LogLine("Orb::DoOrbRequest", "threw an exception with login url", ee);
                }
            }
            finally
            {
                Orb.RemoveWebRequest(httpwebrequest);
            }
            return response;
        }


    }

}
