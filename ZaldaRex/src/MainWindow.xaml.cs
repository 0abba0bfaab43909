/*
 * Builds and wires up the media explorer's main window. The constructor creates the search
 * database and Orb objects, loads the XAML and the app launcher list, and builds the extra
 * categories. It hands UI strings and icons to the search and Orb code, applies settings that hide
 * TV and Orb features, and may start an Orb login. It then starts two pieces of background work
 * whose results come back separately: a timer that keeps the process on all processors, and an
 * optional update check. The update check runs on its own thread and posts its result to the UI
 * thread, where OnUpdateCheckFinished shows the update button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;

namespace ZaldaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        private Ixdalio.WPF.Windows.MSSearchDB.DesktopSearch _SearchDB;

        private DispatcherTimer _HideFullScreenTimer;
        private DispatcherTimer _PlayCurrentItemTimer;
        private Tweaks _Tweaks;
        private uint _PreviousWindowStyles = 0u;
        private WindowState _PreviousWindowState = WindowState.Normal;

        private Orb _Orb;
        /// <summary>
        /// Stays null until the constructor assigns an empty list near its end.
        /// </summary>
        private List<Ixdalio.WPF.Windows.MSSearchDB.FileItem> _UserOpenedItems = null;
        private ListCollectionView _UserOpenedItemsView = null;

        private bool _ShowingFullScreenControls = false;
        private System.Windows.Point _PreviousMousePoint = new System.Windows.Point();

        private GroupType _ShowGroupType = GroupType.None;
        private string _ShowGroupKey = null;
        private int _SetItemPosition = -1;
        private bool _DontQueryDB = false;
        private bool _DontRefreshFilter = false;

        /// <summary>
        /// Player state
        /// </summary>
        private PlayerState _PlayerState = PlayerState.None;

        /// <summary>
        /// XML based sub category definition
        /// </summary>
        private Ixdalio.WPF.Windows.PluginSupport.Categories _SubCategories = null;


        /// <summary>
        /// RecordedTV category
        /// </summary>
        private Ixdalio.WPF.Windows.PluginSupport.Category _RecordedTVCategory = null;


        /// <summary>
        /// ToGo category
        /// </summary>
        private Ixdalio.WPF.Windows.PluginSupport.Category _TVToGoCategory = null;

        /// <summary>
        /// RemovableMedia category
        /// </summary>
        private Ixdalio.WPF.Windows.PluginSupport.Category _RemovableMedia = null;

        /// <summary>
        /// Current view state
        /// </summary>
        private ViewState _ViewState = ViewState.None;

        /// <summary>
        /// Current sub view state
        /// </summary>
        private SubViewState _SubViewState = SubViewState.None;

        /// <summary>
        /// Primary Sub view state which the current sub view was played
        /// </summary>
        private SubViewState _PlayingVideoSubViewSource = SubViewState.None;

        /// <summary>
        /// Returns the single Orb instance created in the constructor; the login-finished handler
        /// is attached to this same object.
        /// </summary>
        public Orb Orb
        {
            get { return _Orb; }
        }

        // The Windows CollectionViews for each media category
        private System.Windows.Data.ListCollectionView _PhotoView = null;
        private System.Windows.Data.ListCollectionView _MusicView = null;
        private System.Windows.Data.ListCollectionView _VideoView = null;
        private System.Windows.Data.ListCollectionView _RecordedTVView = null;

        // The Windows CollectionViews for Orb
        private System.Windows.Data.ListCollectionView _OrbPhotoView = null;
        private System.Windows.Data.ListCollectionView _OrbMusicView = null;
        private System.Windows.Data.ListCollectionView _OrbVideoView = null;

        // The results of the last Orb queries for each media category
        private OrbOperationResult _OrbPhotoQueryResult = OrbOperationResult.NotLoggedIntoOrb;
        /// <summary>
        /// Each category starts as NotLoggedIntoOrb, before any Orb query has run.
        /// </summary>
        private OrbOperationResult _OrbMusicQueryResult = OrbOperationResult.NotLoggedIntoOrb;
        private OrbOperationResult _OrbVideoQueryResult = OrbOperationResult.NotLoggedIntoOrb;

        public MainWindow()
        {
            // Both service objects are created before InitializeComponent, so they exist before
            // any XAML-driven code runs.
            Ixdalio.WPF.Windows.LogFile.LogLine("LANLETRA LIVE! Explorer starting");
            _Orb = new Orb();
            _SearchDB = new Ixdalio.WPF.Windows.MSSearchDB.DesktopSearch();            

            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                Ixdalio.WPF.Windows.LogFile.LogLine("MainWindow", "Error loading XAML", e);
                // Logs the XAML failure and rethrows it, so the window is never constructed
                // half-loaded.
                throw e;
            }

            _Tweaks = new Tweaks();

            AdjustForLargeFontsIfNeeded();

            // The mask is rebuilt from zero with one bit per logical processor. For example, with
            // 4 processors the loop sets bits 0 to 3, giving 1+2+4+8 = 15.
            _CPUBitMask = (IntPtr)0;

            // just bits all the way down
            //
            for (int i = 0; i < Environment.ProcessorCount; ++i)
            {
                _CPUBitMask = (IntPtr)((int)_CPUBitMask | (1 << i));
            }

            // Runs after InitializeComponent because it looks up the MainTasks resource and the
            // _MediaWebsites and _ExperienceAMDLIVEExpander controls.
            LoadAppLaunchers();

            // Create source for sub categories
            _SubCategories = TryFindResource("SubCategories") as Ixdalio.WPF.Windows.PluginSupport.Categories;

            // Create RecordedTV category
            _RecordedTVCategory = new Ixdalio.WPF.Windows.PluginSupport.Category();
            // TryFindResource returns null when the key is missing, and the "as string" cast also
            // gives null for a non-string resource, so Name can end up null here and at the
            // removable-media category.
            _RecordedTVCategory.Name = TryFindResource("StrRecordedTV") as string;
            _RecordedTVCategory.Key = "RecordedTV";

            _TVToGoCategory = new Ixdalio.WPF.Windows.PluginSupport.Category();
            // Unlike the other two categories, this name is a fixed string and is not taken from a
            // resource.
            _TVToGoCategory.Name = "TV To Go";
            _TVToGoCategory.Key = "TVToGo";

            _RemovableMedia = new Ixdalio.WPF.Windows.PluginSupport.Category();
            _RemovableMedia.Name = TryFindResource("StrRemovableDrive") as string;
            _RemovableMedia.Key = "RM";
                      
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, every
            // 3000 ms while it is started.
            _CPUAffinityTimer = new System.Timers.Timer();
            _CPUAffinityTimer.Elapsed += new System.Timers.ElapsedEventHandler(_CPUAffinityTimer_Elapsed);
            _CPUAffinityTimer.Interval = 3000; // 3 seconds
            _CPUAffinityTimer.Start();

            // Category content and the TV area start collapsed; the home viewer shown later is the
            // first visible page.
            _CategoryContent.Visibility = Visibility.Collapsed;
            _TVArea.Visibility = Visibility.Collapsed;

            // Tell search database and Orb API about specific strings used by UI
            string strUnknown = TryFindResource("StrUnknownAlbum") as string;
            // Both the search database and Orb get the same localized text for missing album and
            // artist values, so items from either source show the same label.
            Ixdalio.WPF.Windows.MSSearchDB.DesktopSearch.UnknownAlbumText = strUnknown;
            Orb.UnknownAlbumText = strUnknown;
            strUnknown = TryFindResource("StrUnknownArtist") as string;
            Ixdalio.WPF.Windows.MSSearchDB.DesktopSearch.UnknownArtistText = strUnknown;
            Orb.UnknownArtistText = strUnknown;
            Orb.RemotePathText = TryFindResource("StrRemoteDevice") as string;
            Orb.DefaultMusicIcon = new Uri("Resources/MusicFileIcon.png", UriKind.Relative);
            Orb.DefaultPhotoIcon = new Uri("Resources/PhotoFileIcon.png", UriKind.Relative);
            Orb.DefaultVideoIcon = new Uri("Resources/VideoFileIcon.png", UriKind.Relative);
            Orb.OrbBaseUrl = Properties.Settings.Default.OrbServer;

            // Show disabled buttons as disabled
            ToolTipService.SetShowOnDisabled(_BackBtn, true);
            ToolTipService.SetShowOnDisabled(_ForwardBtn, true);

            // The checkboxes mirror the saved settings, whether or not an automatic login follows.
            _AutoLoginChkbox.IsChecked = Properties.Settings.Default.AutoOrbLogin;
            _RememberMeChkbox.IsChecked = Properties.Settings.Default.RememberOrbLogin;
            
            // The handler is attached before any LoginAsync call below, so the finish event of an
            // automatic login cannot be missed.
            _Orb.OrbLoginFinished += new ZaldaRex.Orb.OrbLoginFinishedHandler(_Orb_OrbLoginFinished);

            Ixdalio.WPF.Windows.LogFile.LogLine("MainWindow", "UI XAML setup complete");

            // The TV category is removed only when local TV is disabled and remote Orb TV is also
            // unavailable, either because Orb or Orb TV is disabled. The login button is hidden
            // whenever Orb is disabled.
            if (Properties.Settings.Default.DisableOrb || Properties.Settings.Default.DisableOrbTV)
            {
                // Remove TV category if no local TV tuner and no access to remote Orb TV
                if (Properties.Settings.Default.DisableLocalTV)
                {
                    Ixdalio.WPF.Windows.PluginSupport.Categories cats = TryFindResource("MainCategories") as Ixdalio.WPF.Windows.PluginSupport.Categories;
                    cats.Remove(cats.FindByKey("TV"));
                }

                if (Properties.Settings.Default.DisableOrb)
                {
                    _LogIntoOrbBtn.Visibility = Visibility.Collapsed;
                }
            }

            // Uses the same condition as the category removal above, so the home page drops its TV
            // button and wording exactly when the TV category is gone.
            if (Properties.Settings.Default.DisableLocalTV && (Properties.Settings.Default.DisableOrb || Properties.Settings.Default.DisableOrbTV))
            {
                _HomeWelcomeText.Text = TryFindResource("StrWelcomeTextNoTV") as string;
                _HomeTVBtn.Visibility = Visibility.Collapsed;
                _HomeTVIcon.Visibility = Visibility.Collapsed;
            }

            // Automatic Orb login
            if (Properties.Settings.Default.Password != null && Properties.Settings.Default.Username != null && !Properties.Settings.Default.DisableOrb)
            {
                if (Properties.Settings.Default.AutoOrbLogin)
                {
                    Ixdalio.WPF.Windows.LogFile.LogLine("MainWindow", "Attempting to auto login to Orb");
                    string username = Properties.Settings.Default.Username;
                    string password = Properties.Settings.Default.Password;
                    _OrbUsernameTextBox.Text = username;
                    _OrbPasswordTextBox.Password = password;
                    // The login panel is hidden before the asynchronous login starts; the outcome
                    // arrives through _Orb_OrbLoginFinished.
                    ShowOrbLogin(false);
                    _Orb.LoginAsync(username, password, _Tweaks.OrbConnectSpeed, true);
                }
                else if (Properties.Settings.Default.RememberOrbLogin)
                {
                    _OrbUsernameTextBox.Text = Properties.Settings.Default.Username;
                    _OrbPasswordTextBox.Password = Properties.Settings.Default.Password;
                }
            }

            _UserOpenedItems = new List<Ixdalio.WPF.Windows.MSSearchDB.FileItem>();

            // Selects the first category so a category is selected from startup.
            _CategoriesList.SelectedIndex = 0;

            // Build the URLs so we can show the help windows
            string strAppDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The help pages are located next to the executing assembly, while the help-folder
            // check below uses the entry assembly's location.
            string offlineUrl = Path.Combine(strAppDir, "OfflinePage\\Index.htm");
            string loadPageUrl = Path.Combine(strAppDir, "LoadPage.htm"); 
    
            // The browser first points at the local load page; the offline page is stored for the
            // browser control to use.
            _WebBrowser.CurrentUrl = loadPageUrl;
            _WebViewer.Visibility = Visibility.Collapsed;

            _WebBrowser.OfflinePage = offlineUrl;

            _SearchWebTextbox.TextBoxInfo = Properties.Settings.Default.SearchWebName;

            ShowHomeViewer();
            // The flag is reset after ShowHomeViewer, so startup always begins with full-screen
            // controls marked as not shown.
            _ShowingFullScreenControls = false;

            SetupEventHandlers();
            RestoreWindowPos();

            // The up-to-date indicators start collapsed; OnUpdateCheckFinished only touches them
            // when an update is found.
            _HomeUpToDateIcon.Visibility = System.Windows.Visibility.Collapsed;
            _HomeUpToDateText.Visibility = System.Windows.Visibility.Collapsed;

            strAppDir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            strAppDir = System.IO.Path.Combine(strAppDir, "Help\\");

            // Check for help folder. If not found, hide help button
            if (!System.IO.Directory.Exists(strAppDir))
            {
                // Without a Help folder beside the entry assembly, the help button is removed from
                // the layout.
                _HelpBtn.Visibility = System.Windows.Visibility.Collapsed;
            }

            // See if we need to check for an update, and if so launch the check in the background
            if( Properties.Settings.Default.UpdateCheckNeeded() )
            {
               // The check runs off the UI thread so the web request does not block window
               // startup.
               Thread workerThread = new System.Threading.Thread(UpdateCheckThreadProc);
               workerThread.Start();
            }

            Ixdalio.WPF.Windows.LogFile.LogLine("MainWindow", "LANLETRA LIVE! Explorer started");
        }

        // OnUpdateCheckFinished: This is an external event handler to receive the results of the check on the provider update URL file.
        // The return values are the state of having an update available or not, and the URL.
        public delegate void UpdateCheckFinishedHandler(bool result, string strUrl);

        /// <summary>
        /// Runs on the UI thread, posted there by UpdateCheckThreadProc. When result is false
        /// nothing changes. When it is true, the up-to-date indicators are hidden (still taking
        /// layout space), the update button and icon appear, and the URL is kept in _UpdateUrl.
        /// </summary>
        private void OnUpdateCheckFinished(bool result, string strUrl)
        {
            if (result)
            {
                string strMessage = String.Format(TryFindResource("StrUpdateAvailable") as string, Environment.NewLine);

                // Show the update button in Home page:
                _HomeUpToDateIcon.Visibility = Visibility.Hidden;
                _HomeUpToDateText.Visibility = Visibility.Hidden;

                _HomeUpdateBtn.Visibility = Visibility.Visible;
                _HomeNeedUpdateIcon.Visibility = Visibility.Visible;

                _UpdateUrl = strUrl;
            }
        }

        // Update check thread proc: This proc requests the URL file contents and displays the results with an event handler.
        private UpdateCheckFinishedHandler _UpdateCheckFinished;

        /// <summary>
        /// Fetches the XML file at the upgrade-check URL and scans every element. An element named
        /// "status" with code attribute 0 marks success, and the text of an "upgradeurl" element
        /// becomes the URL. An update is reported only when both are found. For example, code "0"
        /// with a non-empty URL gives true, and code "1" gives false. Any exception, such as a
        /// network error, bad XML, or a missing or non-numeric code, is swallowed, so no result is
        /// posted and the home page stays unchanged.
        /// </summary>
        private void UpdateCheckThreadProc()
        {
            // This thread dispatches update status (true/false) to main thread's OnUpdateCheckFinished.
            System.Net.WebResponse response = null;
            try
            {
                //create the web request
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Properties.Settings.Default.GetUpgradeCheckURL());
                // Keep-alive is turned off because this is a single request.
                request.KeepAlive = false;

                //get response
                response = request.GetResponse();

                //create the XML reader from the response
                System.IO.Stream stream = response.GetResponseStream();

                System.IO.StreamReader reader = new System.IO.StreamReader(stream);

                XmlReader r = XmlReader.Create(reader);
                string strUrl = "";
                bool bStatusOk = false;

                // Just read the status node and all the urlupdate child nodes: 
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.Element)
                    {
                        // For each element the loop tests its own name first, then moves through
                        // its attributes with MoveToNextAttribute and tests each name in turn
                        // until none remain.
                        do
                        {
                            if (r.Name.Equals("status", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Int32.Parse throws if the code attribute is absent or not a
                                // number, which ends the whole check in the catch block.
                                Int32 nCode = Int32.Parse(r.GetAttribute("code"));
                                if (nCode == 0)
                                    bStatusOk = true;
                            }
                            else if (r.Name.Equals("upgradeurl", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // ReadString returns the element's text content, so a later
                                // upgradeurl element overwrites an earlier one.
                                strUrl = r.ReadString();
                            }
                        } while (r.MoveToNextAttribute()); // Read the attributes.
                    }
                }

                bool bUpdateAvailable = false;

                if (bStatusOk && strUrl.Length > 0)
                {
                    bUpdateAvailable = true;
                }

                // WPF controls may only be touched from their dispatcher thread, so the result is
                // posted there at Send priority instead of calling OnUpdateCheckFinished directly.
                // This line is reached only if the whole file was read without an exception.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new UpdateCheckFinishedHandler(OnUpdateCheckFinished), bUpdateAvailable, strUrl);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closing the response closes its stream and the readers made on it.
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Loads Apps\List.xaml beside the entry assembly as a ResourceDictionary. It appends each
        /// launch task from its "Apps" entry that ShouldShow allows for the saved region and
        /// language to the MainTasks resource. It then sorts the media website list by Priority
        /// descending, then by Name. Any failure is logged and swallowed, and because the sort sits
        /// in the same try block, a failure while loading also skips the sort.
        /// </summary>
        private void LoadAppLaunchers()
        {
            XmlTextReader xmlReader = null;

            try
            {
                string strAppDir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                xmlReader = new XmlTextReader(System.IO.Path.Combine(strAppDir, "Apps\\List.xaml"));

                ResourceDictionary dict = System.Windows.Markup.XamlReader.Load(xmlReader) as ResourceDictionary;

                if (dict != null)
                {
                    // A missing "Apps" key makes appsTasks null, and the foreach then throws,
                    // which ends up in the catch block.
                    Ixdalio.WPF.Windows.PluginSupport.Tasks appsTasks = dict["Apps"] as Ixdalio.WPF.Windows.PluginSupport.Tasks;
                    Ixdalio.WPF.Windows.PluginSupport.Tasks mainTasks = TryFindResource("MainTasks") as Ixdalio.WPF.Windows.PluginSupport.Tasks;

                    // The ele could be a normal task or group task
                    foreach (Ixdalio.WPF.Windows.PluginSupport.LaunchTask temp in appsTasks)
                    {
                        if (temp.ShouldShow(Properties.Settings.Default.SystemRegion, Properties.Settings.Default.PrimaryLanguage))
                            mainTasks.Add(temp);
                    }

                    // Count covers MainTasks as a whole, so the expander stays visible if the
                    // resource already held tasks before any were added.
                    if (mainTasks.Count == 0)
                        _ExperienceAMDLIVEExpander.Visibility = Visibility.Collapsed;
                }

                ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(_MediaWebsites.ItemsSource);
                // Sort order follows the order the descriptions are added: Priority first, then
                // Name for items with equal priority.
                dataView.SortDescriptions.Add(new SortDescription("Priority", ListSortDirection.Descending));
                dataView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            catch (Exception err)
            {
                Ixdalio.WPF.Windows.LogFile.LogLine("MainWindow::LoadAppLaunchers", "threw an exception", err);
            }
            finally
            {
                if (xmlReader != null)
                {
                    // Closing the reader in finally releases the file whether or not
                    // XamlReader.Load succeeded.
                    xmlReader.Close();
                }
            }
        }

        /// <summary>
        /// Created and started in the constructor; its Elapsed handler restores the affinity mask
        /// built there.
        /// </summary>
        private System.Timers.Timer _CPUAffinityTimer = null;
        private IntPtr _CPUBitMask = (System.IntPtr)0;
        /// <summary>
        /// Holds the download URL from the last successful update check; it stays null until an
        /// update is reported.
        /// </summary>
        private String _UpdateUrl = null;

        /// <summary>
        /// Checks every 3 seconds that the process still runs on every processor in _CPUBitMask and
        /// restores the mask if it has changed. The timer is stopped while the check runs, so ticks
        /// cannot overlap on thread-pool threads. The next 3-second interval starts only after the
        /// check finishes.
        /// </summary>
        private void _CPUAffinityTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _CPUAffinityTimer.Stop();
  
         
            Process p = Process.GetCurrentProcess();

            if (p.ProcessorAffinity != _CPUBitMask)
            {
                Ixdalio.WPF.Windows.LogFile.LogLine("Had to reset CPU affinity!!!!");
                p.ProcessorAffinity = _CPUBitMask;
            }
            // The Process object returned by GetCurrentProcess is disposed on each tick, so each
            // check uses a new one.
            p.Dispose();
        

     
            _CPUAffinityTimer.Start();
        }
    }
}
