/*
 * Drives the main window's media browsing, playback and remote Orb library handling. A category
 * change goes through UpdateCategoryContent: it locks the category lists, queries the local search
 * index for local, recorded-TV or removable sources, and then calls SetupView to build the view
 * for the current media type. Orb content is fetched asynchronously by GetOrbFiles.
 * _Orb_OrbQueryFinished stores each kind's result and list view, and rebuilds the screen only when
 * the user is looking at that kind. Playback steps through the track listing or a video view with
 * PlayNextFile and PlayPreviousFile, and PlayCurrentItem hands the actual source change to a timer
 * tick. The window overrides save size and position on close and keep the sidebar column within
 * the client width.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZaldaRex.Properties;
using Ixdalio.WPF.Windows;
using Ixdalio.WPF.Windows.MSSearchDB;
using Ixdalio.WPF.Windows.PluginSupport;
using Ixdalio.WPF.Win32;
using Ixdalio.WPF.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ZaldaRex
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region Private Functions
        /// <summary>
        /// Rebuilds the content area for the current category. On the Home view, or with no
        /// sub-view selected, it only clears the user-opened items. Otherwise both category lists
        /// stay disabled under a wait cursor until SetupView has returned, and are then unlocked.
        /// </summary>
        private void UpdateCategoryContent()
        {
            LogFile.LogLine("UpdateCategoryContent", "Begin");
            // Clearing the user-opened items and nulling their view makes GetVideoView fall back
            // to the library views (_VideoView or _RecordedTVView) from here on.
            _UserOpenedItems.Clear();
            _UserOpenedItemsView = null;

            if ((_ViewState == ViewState.Home) ||
                (_SubViewState == SubViewState.None))
            {
                // do nothing
            }
            else
            {
                _CategoriesList.IsEnabled = false;
                _SubCategoriesList.IsEnabled = false;

                _CategoriesList.Cursor = Cursors.Wait;
                _SubCategoriesList.Cursor = Cursors.Wait;

                LogFile.LogLine("SelectCategory", "Begin");
                SelectCategory();
                LogFile.LogLine("SelectCategory", "End");

                LogFile.LogLine("SetupView", "Begin");
                switch (_SubViewState)
                {
                    case SubViewState.Local:
                    case SubViewState.RecordedTV:
                    case SubViewState.Removable:
                        // _DontQueryDB suppresses exactly one query, because it is reset to false
                        // right after this check. Removable sources are queried even when the
                        // indexer is stopped. For Local and RecordedTV, a stopped indexer shows
                        // the not-running text and the old content stays.
                        if (!_DontQueryDB)
                        {
                            if (_SearchDB.IsIndexerRunning() || (_SubViewState == SubViewState.Removable))
                            {
                                _IndexerNotRunningText.Visibility = Visibility.Collapsed;
                                QueryDB();
                            }
                            else
                            {
                                _IndexerNotRunningText.Visibility = Visibility.Visible;
                            }
                        }

                        // The one-shot skip flag is consumed here, and the Orb login and
                        // down-error panels are hidden because these sources are local.
                        _DontQueryDB = false;
                        _OrbLoginArea.Visibility = Visibility.Collapsed;
                        _OrbDownError.Visibility = Visibility.Collapsed;
                        break;
                    // The Orb sub-view keeps its login and error panels as they are, since
                    // HandleOrbQueryResult and ShowOrbLogin own them; only the indexer message is
                    // hidden.
                    case SubViewState.Orb:
                        _IndexerNotRunningText.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        break;
                }

                // SetupView runs for every sub-view state, including Orb, so the view always
                // matches the selection by the time the lists are re-enabled.
                SetupView();
                LogFile.LogLine("SetupView", "End");

                LogFile.LogLine("UpdateCategoryContent", "End");

                _CategoriesList.IsEnabled = true;
                _SubCategoriesList.IsEnabled = true;

                _CategoriesList.Cursor = null;
                _SubCategoriesList.Cursor = null;
                // Clearing the window cursor as well as the list cursors returns the whole window
                // to the default cursor.
                Cursor = null;
            }
        }

        /// <summary>
        /// Dispatches on the main view state to the per-media setup method. Any other view state
        /// leaves the content untouched.
        /// </summary>
        private void SetupView()
        {
            switch (_ViewState)
            {
                case ViewState.Video:
                    SetupViewsForVideo();
                    break;
                case ViewState.Photo:
                    SetupViewsForPhoto();

                    // -1 means no pending selection. A pending index is applied once, after the
                    // photo view is built, and then cleared. For example, a value of 4 selects
                    // item 4 in the 3D list and resets the field to -1, so a later rebuild does
                    // not jump back.
                    if (_SetItemPosition != -1)
                    {
                        _ItemsList3D.SelectedIndex = _SetItemPosition;
                        _SetItemPosition = -1;
                    }
                    break;
                case ViewState.Music:
                    SetupViewsForMusic();
                    break;
                case ViewState.TV:
                    SetupViewsForTV();
                    break;
            }
        }

        /// <summary>
        /// Maps the stored result of an Orb query onto the Orb panels. None means the query is
        /// still pending, so the login panel is hidden and the loading display is shown.
        /// Server-down and can't-connect show the down error. NotLoggedIntoOrb first logs out a
        /// client that still thinks it is logged in, so the two states agree, and then shows the
        /// login panel. Success only hides the error.
        /// </summary>
        private void HandleOrbQueryResult(OrbOperationResult result)
        {
            switch (result)
            {
                case OrbOperationResult.None:
                    ShowOrbLogin(false);
                    ShowContentLoading();

                    _OrbDownError.Visibility = Visibility.Collapsed;
                    break;
                case OrbOperationResult.OrbServerDownAtPC:
                case OrbOperationResult.CantConnect:
                    ShowOrbLogin(false);
                    _OrbDownError.Visibility = Visibility.Visible;
                    break;
                case OrbOperationResult.NotLoggedIntoOrb:
                    if (_Orb.IsLoggedIn)
                    {
                        _Orb.Logout();
                    }
                    ShowOrbLogin(true);
                    break;
                case OrbOperationResult.Success:
                    _OrbDownError.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// With show true, the login area appears only in the Orb sub-view, while the log-in button
        /// is shown everywhere and the log-out button is hidden. With show false, the log-out
        /// button is shown and the login area, down error and TV-to-go browser are all hidden.
        /// </summary>
        private void ShowOrbLogin(bool show)
        {
            if (show)
            {
                if (_SubViewState == SubViewState.Orb)
                {
                    _OrbLoginArea.Visibility = Visibility.Visible;
                }
                _LogIntoOrbBtn.Visibility = Visibility.Visible;
                _LogoutOrbBtn.Visibility = Visibility.Collapsed;
                _OrbDownError.Visibility = Visibility.Collapsed;
            }
            else
            {
                _OrbLoginArea.Visibility = Visibility.Collapsed;
                _LogIntoOrbBtn.Visibility = Visibility.Collapsed;
                _LogoutOrbBtn.Visibility = Visibility.Visible;
                _OrbDownError.Visibility = Visibility.Collapsed;
                _TVToGoBrowser.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Returns the player from the large view to the small video view through the PlayerState
        /// setter.
        /// </summary>
        private void _BackToSmallBtn_Click(object sender, RoutedEventArgs e)
        {
            PlayerState = PlayerState.SmallVideo;
        }

        /// <summary>
        /// The flat list and the cover-flow list share one ItemsSource. Switching moves the source
        /// to the visible control and nulls it on the hidden one, so only one control is bound at a
        /// time.
        /// </summary>
        private void _ShowFlatListBtn_Checked(object sender, RoutedEventArgs e)
        {
            _ItemsList3DArea.Visibility = Visibility.Collapsed;

            _FilesList.Visibility = Visibility.Visible;
            _FilesList.ItemsSource = _ItemsList3D.ItemsSource;

            _ItemsList3D.ItemsSource = null;
        }

        /// <summary>
        /// Mirror of the flat-list switch: the source moves from _FilesList back to the 3D list,
        /// and _FilesList is unbound.
        /// </summary>
        private void _ShowCoverFlowBtn_Checked(object sender, RoutedEventArgs e)
        {
            Category currentCategory = _CategoriesList.SelectedItem as Category;

            _ItemsList3DArea.Visibility = Visibility.Visible;
            _FilesList.Visibility = Visibility.Collapsed;

            _ItemsList3D.ItemsSource = _FilesList.ItemsSource;
            _FilesList.ItemsSource = null;
        }

        /// <summary>
        /// Auto-login depends on remembered credentials. Checking it forces "remember me" on, and
        /// unchecking "remember me" turns auto-login off again.
        /// </summary>
        private void _AutoLoginChkbox_Checked(object sender, RoutedEventArgs e)
        {
            _RememberMeChkbox.IsChecked = true;
        }

        /// <summary>
        /// Opens the redirect URL for the on-demand information page with the shell's default
        /// handler.
        /// </summary>
        private void _OrbWhatsThis_Click(object sender, RoutedEventArgs e)
        {
            Process proc = Process.Start(Settings.Default.GetRedirectURL(RedirectUrlType.AboutOnDemand));
        }

        /// <summary>
        /// Stops remote playback before logging out. A player source that is not a file is a remote
        /// stream, so it is cleared and any video or small-audio player state is reset to None.
        /// Remote TV is stopped the same way. Afterwards the cached Orb views are dropped and all
        /// three results are set to NotLoggedIntoOrb, so GetOrbFiles queries all three kinds again
        /// after the next login.
        /// </summary>
        private void LogoutOfOrb()
        {
            if ((_Player.Source != null) && !_Player.Source.IsFile)
            {
                _Player.Source = null;

                // this will reset the visibility of the small player
                switch (PlayerState)
                {
                    case PlayerState.FullScreenVideo:
                    case PlayerState.LargeVideo:
                    case PlayerState.SmallVideo:
                    case PlayerState.SmallAudio:
                        PlayerState = PlayerState.None;
                        break;
                }
            }

            if (_TVArea.EnableTV && !_TVArea.IsLocal)
            {
                _TVArea.Stop();

                // this will reset the visibility of the small player
                PlayerState = PlayerState.None;
            }

            _Orb.Logout();
            _OrbMusicView = null;
            _OrbPhotoView = null;
            _OrbVideoView = null;
            _OrbVideoQueryResult = OrbOperationResult.NotLoggedIntoOrb;
            _OrbPhotoQueryResult = OrbOperationResult.NotLoggedIntoOrb;
            _OrbMusicQueryResult = OrbOperationResult.NotLoggedIntoOrb;

            // In the Orb sub-view, SetupView redraws with the logged-out results. Elsewhere only
            // the login button state needs updating.
            if (_SubViewState == SubViewState.Orb)
            {
                SetupView();
            }
            else
            {
                ShowOrbLogin(true);
            }
        }

        private void _LogoutOrbBtn_Click(object sender, RoutedEventArgs e)
        {
            LogoutOfOrb();
        }

        /// <summary>
        /// Opens _UpdateUrl with the shell's default handler.
        /// </summary>
        private void _DoUpdate_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(_UpdateUrl);
        }

        /// <summary>
        /// When the user logs into Orb on this machine
        /// </summary>
        private void _Orb_OrbLoginFinished(OrbLoginResult result, object callbackData)
        {
            // callbackData must be a boxed bool that says whether the login was automatic; the
            // cast throws for anything else. On success, both lists are unbound and all three
            // query results are set to None, so GetOrbFiles re-queries every kind. Only a manual
            // login saves the checkbox choices, and the username and password are stored only when
            // "remember me" is checked.
            bool automaticLogin = (bool)callbackData;

            switch (result)
            {
                case OrbLoginResult.Success:
                    _FilesList.ItemsSource = null;
                    _ItemsList3D.ItemsSource = null;

                    _OrbVideoQueryResult = OrbOperationResult.None;
                    _OrbMusicQueryResult = OrbOperationResult.None;
                    _OrbPhotoQueryResult = OrbOperationResult.None;

                    if (!automaticLogin)
                    {
                        // IsChecked is a nullable bool, and GetValueOrDefault treats the
                        // indeterminate (null) state as false.
                        Settings.Default.AutoOrbLogin = _AutoLoginChkbox.IsChecked.GetValueOrDefault() && _AutoLoginChkbox.IsChecked.HasValue;
                        Settings.Default.RememberOrbLogin = _RememberMeChkbox.IsChecked.GetValueOrDefault() && _RememberMeChkbox.IsChecked.HasValue;

                        if (_RememberMeChkbox.IsChecked.GetValueOrDefault() && _RememberMeChkbox.IsChecked.HasValue)
                        {
                            Settings.Default.Username = _OrbUsernameTextBox.Text;
                            Settings.Default.Password = _OrbPasswordTextBox.Password;
                        }
                    }

                    // In the TV view, the category content and the player configuration are
                    // rebuilt so that remote TV picks up the new login.
                    if (_ViewState == ViewState.TV)
                    {
                        UpdateCategoryContent();
                        ConfigurePlayerState();
                    }

                    if (_SubViewState == SubViewState.Orb)
                    {
                        SetupView();
                    }

                    // try re-querying the orb content
                    GetOrbFiles();
                    break;
                case OrbLoginResult.BadUsernamePassword:
                    // The error text is looked up as a string resource; TryFindResource returns
                    // null when the key is missing, and the cast then gives a null Text.
                    _BadLogin.Text = (string)TryFindResource("StrLoginUsername");
                    _BadLogin.Visibility = Visibility.Visible;
                    break;
                case OrbLoginResult.CantConnect:
                    _BadLogin.Text = (string)TryFindResource("StrCantConnect");
                    _BadLogin.Visibility = Visibility.Visible;
                    break;
            }

            // Only a manual login went through _LoginOrbBtn_Click, which set the wait cursor and
            // disabled the login area, so only that path restores them.
            if (!automaticLogin)
            {
                Cursor = null;
                _OrbLoginArea.IsEnabled = true;
            }

            // auto login doesn't know if we're logged in
            if (!_Orb.IsLoggedIn)
            {
                // Whatever the result, a client that is not logged in at this point has all three
                // results forced back to NotLoggedIntoOrb. This overrides the None set on success,
                // so HandleOrbQueryResult shows the login panel instead of a loading display.
                _OrbVideoQueryResult = OrbOperationResult.NotLoggedIntoOrb;
                _OrbPhotoQueryResult = OrbOperationResult.NotLoggedIntoOrb;
                _OrbMusicQueryResult = OrbOperationResult.NotLoggedIntoOrb;
            }
        }

        /// <summary>
        /// GetOrbFiles re-queries only the kinds whose last result was not Success and marks them
        /// None. SetupView then shows those kinds as loading until _Orb_OrbQueryFinished reports
        /// back.
        /// </summary>
        private void _OrbRetryQueryBtn_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            GetOrbFiles();
            SetupView();
            Cursor = null;
        }

        private void _RememberMeChkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            _AutoLoginChkbox.IsChecked = false;
        }

        private void _HomeWebBtn_Click(object sender, RoutedEventArgs e)
        {
            // The MainTab value is cast to a list index, so the enum order must match the order of
            // the category list items.
            _CategoriesList.SelectedIndex = (int)MainTab.Web;
        }

        private void _HomePhotoBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting SelectedIndex raises the list's selection change on this call, so the wait
            // cursor covers the work done during the switch before it returns to an arrow.
            _HomePhotoBtn.Cursor = Cursors.Wait;
            _CategoriesList.SelectedIndex = (int)MainTab.Photos;
            _HomePhotoBtn.Cursor = Cursors.Arrow;
        }

        private void _HomeMusicBtn_Click(object sender, RoutedEventArgs e)
        {
            _HomeMusicBtn.Cursor = Cursors.Wait;
            _CategoriesList.SelectedIndex = (int)MainTab.Music;
            _HomeMusicBtn.Cursor = Cursors.Arrow;
        }

        private void _HomeVideoBtn_Click(object sender, RoutedEventArgs e)
        {
            _HomeVideoBtn.Cursor = Cursors.Wait;
            _CategoriesList.SelectedIndex = (int)MainTab.Video;
            _HomeVideoBtn.Cursor = Cursors.Arrow;
        }

        private void _HomeTVBtn_Click(object sender, RoutedEventArgs e)
        {
            _HomeTVBtn.Cursor = Cursors.Wait;
            _CategoriesList.SelectedIndex = (int)MainTab.TV;
            _HomeTVBtn.Cursor = Cursors.Arrow;
        }

        private void _HomeAddMediaBtn_Click(object sender, RoutedEventArgs e)
        {
            // Adding media reuses the settings button's handler with the same sender and
            // arguments.
            _SettingsBtn_Click(sender, e);
        }

        private void proc_Exited(object sender, EventArgs e)
        {
            // The sender is cast with 'as'; a sender that is not a Process would give null here.
            Process p = sender as Process;

            if (p.ExitCode != 0)
            {
                // New software updated made changes to the database
                // therefore we need to reload the media.  The reason
                // this needs to be done is because some media didn't show up
                // at all, or some media was not located on the first load
                // of the program, this will fix this issue.
                UpdateCategoryContent();
            }
        }

        private void _LogIntoOrbBtn_Click(object sender, RoutedEventArgs e)
        {
            // The log-in button does not log in by itself. It moves to the Discover sub-tab that
            // hosts the login panel: the Video sub-tab from the video view, and the Photos sub-tab
            // from any other view.
            if (_ViewState == ViewState.Video)
                _SubCategoriesList.SelectedIndex = (int)DiscoverSubTab.Video;
            else
                _SubCategoriesList.SelectedIndex = (int)DiscoverSubTab.Photos;
        }

        private void _OrbUsernameTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focuses the username box each time it becomes visible, so the user can type straight
            // away.
            if (_OrbUsernameTextBox.IsVisible)
            {
                _OrbUsernameTextBox.Focus();
            }
        }

        private void _LoginOrbBtn_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor and the disabled login area stay until _Orb_OrbLoginFinished handles
            // the asynchronous result. The old error text is hidden so that only the new outcome
            // shows.
            Cursor = Cursors.Wait;
            _OrbLoginArea.IsEnabled = false;
            _BadLogin.Visibility = Visibility.Collapsed;

            _Orb.LoginAsync(_OrbUsernameTextBox.Text, _OrbPasswordTextBox.Password, _Tweaks.OrbConnectSpeed, false);
        }
        #endregion

        /// <summary>
        /// Starts asynchronous queries for every Orb kind (video, music, photo) that has not yet
        /// succeeded, and marks each one None (pending) first. Each kind finishes separately in
        /// _Orb_OrbQueryFinished, so the three can complete in any order.
        /// </summary>
        private void GetOrbFiles()
        {
            // need to do this only once
            _Orb.OrbQueryFinished -= new Orb.OrbQueryFinishedHandler(_Orb_OrbQueryFinished);
            // Removing the handler before adding it leaves exactly one subscription however often
            // this method runs. Removing a handler that is not attached does nothing.
            _Orb.OrbQueryFinished += new Orb.OrbQueryFinishedHandler(_Orb_OrbQueryFinished);

            // fire off async loading of all 3 categories
            if (_OrbVideoQueryResult != OrbOperationResult.Success)
            {
                _OrbVideoQueryResult = OrbOperationResult.None;
                _Orb.QueryAsync(new OrbQueryOptions(OrbQueryType.Video, -1, null));
            }

            if (_OrbMusicQueryResult != OrbOperationResult.Success)
            {
                _OrbMusicQueryResult = OrbOperationResult.None;

                // The music query carries a placeholder bitmap from the application's pack
                // resources as its third option argument.
                Uri uri = new Uri("pack://application:,,,/Resources/UnknownArtistAlbum.png");
                BitmapImage image = new BitmapImage(uri);

                _Orb.QueryAsync(new OrbQueryOptions(OrbQueryType.Music, -1, image));
            }

            if (_OrbPhotoQueryResult != OrbOperationResult.Success)
            {
                _OrbPhotoQueryResult = OrbOperationResult.None;

                _Orb.QueryAsync(new OrbQueryOptions(OrbQueryType.Photo, -1, null));
            }
        }

        /// <summary>
        /// Records the result for the finished query kind. The list view is replaced only on
        /// Success, so a failed query leaves the previous view, or null after a logout. The screen
        /// is rebuilt only when the user is in the Orb sub-view of that same media type; otherwise
        /// the stored view is used the next time SetupView runs.
        /// </summary>
        private void _Orb_OrbQueryFinished(OrbQueryOptions options, OrbOperationResult result, OrbItems items)
        {
            switch (options.QueryType)
            {
                case OrbQueryType.Music:
                    _OrbMusicQueryResult = result;
                    if (result == OrbOperationResult.Success)
                        _OrbMusicView = new ListCollectionView(items);

                    if ((_SubViewState == SubViewState.Orb) && (_ViewState == ViewState.Music))
                        SetupView();
                    break;
                case OrbQueryType.Photo:
                    _OrbPhotoQueryResult = result;
                    if (result == OrbOperationResult.Success)
                        _OrbPhotoView = new ListCollectionView(items);

                    if ((_SubViewState == SubViewState.Orb) && (_ViewState == ViewState.Photo))
                        SetupView();
                    break;
                case OrbQueryType.Video:
                    _OrbVideoQueryResult = result;
                    if (result == OrbOperationResult.Success)
                        _OrbVideoView = new ListCollectionView(items);

                    if ((_SubViewState == SubViewState.Orb) && (_ViewState == ViewState.Video))
                        SetupView();
                    break;
            }
        }

        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            // The preview (tunnelling) event reaches the window before any child handles the move,
            // so HandleMouseMove sees every mouse move in the window.
            base.OnPreviewMouseMove(e);
            HandleMouseMove();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Shutdown order: log out of Orb, stop the player, TV and CPU-affinity timer, save the
            // window geometry and state, stop the image thread, and then shut down the
            // application.
            base.OnClosed(e);

            if (_Orb.IsLoggedIn)
            {
                _Orb.Logout();
            }

            _Player.Stop();
            _Player.Source = null;
            _TVArea.Stop();
            _CPUAffinityTimer.Stop();

            Settings.Default.AppWidth = Width;
            Settings.Default.AppHeight = Height;
            Settings.Default.AppPosX = this.Left;
            Settings.Default.AppPosY = this.Top;
            // The saved window state is restored by RestoreWindowPos on the next start, except for
            // Minimized.
            Settings.Default.AppWindowState = WindowState;
            Settings.Default.Save();

            FileItem.ShutdownImageThread();
            Application.Current.Shutdown();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // On restore to Normal, RestoreBounds gives the normal-size width. Two border widths
            // are subtracted from it to get the client width for the sidebar check.
            if (WindowState == System.Windows.WindowState.Normal)
            {
                double clientWidth = RestoreBounds.Width - Win32Methods.GetSystemMetrics(SystemMetric.SM_CXBORDER) * 2;
                CheckSidebarSize(clientWidth);
            }
        }

        /// <summary>
        /// Shrinks the third column when columns 1 and 2 plus the first column's minimum do not
        /// fit. For example, with a client width of 1000, a column 0 minimum of 500, column 1 at 10
        /// and column 2 at 600: 500 + 610 = 1110 &gt; 1000, so column 2 becomes 1000 − 500 − 10 −
        /// 20 = 470. The 20 is extra slack.
        /// </summary>
        private void CheckSidebarSize(double clientWidth)
        {
            double width = LayoutRoot.ColumnDefinitions[1].ActualWidth + LayoutRoot.ColumnDefinitions[2].ActualWidth;
            if (width + LayoutRoot.ColumnDefinitions[0].MinWidth > clientWidth)
            {
                double newWidth = clientWidth - LayoutRoot.ColumnDefinitions[0].MinWidth - LayoutRoot.ColumnDefinitions[1].ActualWidth - 20;
                LayoutRoot.ColumnDefinitions[2].Width = new GridLength(newWidth);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // adjust the 3D list so that it's always bottom positioned
            // remember the margin is actually the 3D offset and not the real margin
            _ItemsList3D.Margin = new Thickness(_ItemsList3D.Margin.Left, -(sizeInfo.NewSize.Width / 3.0), _ItemsList3D.Margin.Right, _ItemsList3D.Margin.Bottom);

            base.OnRenderSizeChanged(sizeInfo);

            // Converts the new outer width to a client width by subtracting a border on each side
            // before checking the sidebar.
            double clientWidth = sizeInfo.NewSize.Width - Win32Methods.GetSystemMetrics(SystemMetric.SM_CXBORDER) * 2;
            CheckSidebarSize(clientWidth);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // Any click outside the expanded favorites list collapses it. Using the preview event
            // means this runs before the clicked element handles the press.
            if (_WebFavorites.IsExpanded && !_WebFavorites.IsMouseOver)
            {
                _WebFavorites.IsExpanded = false;
            }
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Escape leaves full-screen video by unchecking the full-screen toggle, whose own
            // handlers change the player state. It leaves full-screen TV or DVD by switching the
            // TV area back to NormalTV. Other keys pass through untouched.
            switch (e.Key)
            {
                case Key.Escape:
                    if (PlayerState == PlayerState.FullScreenVideo)
                    {
                        _SwitchFullscreenBtn.IsChecked = false;
                    }
                    else if (PlayerState == PlayerState.FullScreenTVDVD)
                    {
                        _TVArea.ViewMode = ViewMode.NormalTV;
                    }
                    break;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs once the window handle exists: the browser loads the home page from _Tweaks and
            // takes focus.
            _WebBrowser.CurrentUrl = _Tweaks.HomePageUrl;
            _WebBrowser.Focus();
        }

        /// <summary>
        /// Compensates for a DPI above 96. LOGPIXELSX of the screen DC divided by 96 gives the
        /// scale; at 120 dpi that is 1.25, so a MinHeight of 800 becomes 640. The window minimums
        /// and the two column minimums are divided by the scale, the window is sized to the new
        /// minimums, and the large-font values are merged into the application resources under the
        /// normal font key names. The DC is released as soon as the value has been read.
        /// </summary>
        private void AdjustForLargeFontsIfNeeded()
        {
            IntPtr hwnd = Win32Methods.GetDC(IntPtr.Zero);
            double dpiScaleX = Win32Methods.GetDeviceCaps(hwnd, GetDeviceCapsFlags.LOGPIXELSX) / 96.0;
            Win32Methods.ReleaseDC(IntPtr.Zero, hwnd);

            if (dpiScaleX > 1)
            {
                this.MinHeight = (MinHeight / dpiScaleX);
                this.MinWidth = (MinWidth / dpiScaleX);

                this.LayoutRoot.ColumnDefinitions[0].MinWidth = (this.LayoutRoot.ColumnDefinitions[0].MinWidth / dpiScaleX);
                this.LayoutRoot.ColumnDefinitions[2].MinWidth = (this.LayoutRoot.ColumnDefinitions[2].MinWidth / dpiScaleX);

                this.Height = MinHeight;
                this.Width = MinWidth;

                ResourceDictionary resourceDictionary = new ResourceDictionary();

                resourceDictionary.Add("CategoryFontSize", TryFindResource("LargeFontCategoryFontSize"));
                resourceDictionary.Add("SubCategoryFontSize", TryFindResource("LargeFontSubCategoryFontSize"));
                resourceDictionary.Add("SideAreaTitleFontSize", TryFindResource("LargeFontSideAreaTitleFontSize"));
                resourceDictionary.Add("ApplicationFontSize", TryFindResource("LargeFontApplicationFontSize"));
                resourceDictionary.Add("ApplicationFontFamily", TryFindResource("LargeFontApplicationFontFamily"));
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        private void HandleMouseMove()
        {
            /* The mouse-moves when we auto scroll the text; and when mouse moves
             * through buttons below the 3d list. We need to detect if; we show the
             * controls, hide them after 3 seconds, not move the mouse for 3 seconds
             * then move the mouse. What do we do about auto scroll and buttons
             * below the 3d list and should we just keep mouse point as a state.
             * Actually I think we only care about the mouse moving while in
             * fullscreen view - only thing is the auto scroll doesn't quite
             * work right
            */
            Point mousePoint = Win32Methods.PointFromUInt(Win32Methods.GetMessagePos());
            // The cursor position comes from GetMessagePos, in screen coordinates. Only in
            // full-screen video, and only when the point has really changed, is the hide timer
            // restarted. The show storyboard then plays just once while the controls are hidden.
            // The previous point is updated on every call, so repeated move events at the same
            // position do not reveal the controls.
            if (_PlayerState == PlayerState.FullScreenVideo && mousePoint != _PreviousMousePoint)
            {
                _HideFullScreenTimer.Start();
                if (!_ShowingFullScreenControls)
                {
                    Storyboard storyboard = TryFindResource("ShowFullScreenControlsTimeline") as Storyboard;
                    storyboard.Begin(this, true);

                    _ShowingFullScreenControls = true;
                    this.Cursor = Cursors.Arrow;
                }
            }
            _PreviousMousePoint = mousePoint;
        }

        /// <summary>
        /// A playing track list takes priority and advances audio. Without one, only the three
        /// video player states advance through the view chosen by GetVideoView. The bounds check
        /// stops at the end: with 5 items and position 4, 4 + 1 &lt; 5 fails and the method returns
        /// false. It returns true only when the move succeeded and playback of the new item was
        /// queued.
        /// </summary>
        private bool PlayNextFile()
        {
            LogFile.LogLine("MainWindow::PlayNextFile", "Playing next item");

            bool hasMoreMediaFilesToPlay = false;

            if (_TrackListing.PlayingTrackItems != null)
            {
                int foundPosition = _TrackListing.PlayingTrackItems.CurrentPosition;
                if (foundPosition >= 0 && foundPosition + 1 < _TrackListing.PlayingTrackItems.Count &&
                        _TrackListing.PlayingTrackItems.MoveCurrentToNext())
                {
                    PlayCurrentItem(true);
                    hasMoreMediaFilesToPlay = true;
                }
            }
            else if ((PlayerState == PlayerState.SmallVideo) ||
                    (PlayerState == PlayerState.LargeVideo) ||
                    (PlayerState == PlayerState.FullScreenVideo))
            {
                ListCollectionView currentView = GetVideoView();

                int foundPosition = currentView.CurrentPosition;
                if (foundPosition >= 0 && foundPosition + 1 < currentView.Count &&
                        currentView.MoveCurrentToNext())
                {
                    PlayCurrentItem(false);
                    hasMoreMediaFilesToPlay = true;
                }
            }

            return hasMoreMediaFilesToPlay;
        }

        /// <summary>
        /// The previous item needs a current position above 0. At position 0, or with no track list
        /// and no video state, the method returns false and the current item is left alone.
        /// </summary>
        private bool PlayPreviousFile()
        {
            LogFile.LogLine("MainWindow::PlayPreviousFile", "Playing previous item");

            bool hasMoreMediaFilesToPlay = false;

            if (_TrackListing.PlayingTrackItems != null)
            {
                if (_TrackListing.PlayingTrackItems.CurrentPosition > 0 &&
                        _TrackListing.PlayingTrackItems.MoveCurrentToPrevious())
                {
                    PlayCurrentItem(true);
                    hasMoreMediaFilesToPlay = true;
                }
            }
            else if ((PlayerState == PlayerState.SmallVideo) ||
                    (PlayerState == PlayerState.LargeVideo) ||
                    (PlayerState == PlayerState.FullScreenVideo))
            {
                ListCollectionView currentView = GetVideoView();

                int position = currentView.CurrentPosition;
                if (currentView.CurrentPosition > 0 && currentView.MoveCurrentToPrevious())
                {
                    PlayCurrentItem(false);
                    hasMoreMediaFilesToPlay = true;
                }
            }

            return hasMoreMediaFilesToPlay;
        }

        /// <summary>
        /// Stops the player and selects the item, but does not start it. With audio true, the item
        /// comes from the track listing and the music icon, title and play marker are updated;
        /// otherwise it is the current item of GetVideoView. The item goes into the timer's Tag and
        /// the timer is restarted, so quick next/previous presses overwrite the Tag and only the
        /// last item is played when the timer ticks.
        /// </summary>
        private void PlayCurrentItem(bool audio)
        {
            _Player.Stop();

            _Player.Source = null;
            _PlayerErrorText.Visibility = Visibility.Collapsed;

            IFileItem itemToPlay;

            if (audio)
            {
                itemToPlay = _TrackListing.PlayingTrackItems.CurrentItem as IFileItem;

                Binding imageBinding = new Binding("Icon");
                imageBinding.Source = itemToPlay;
                imageBinding.Mode = BindingMode.OneWay;

                _MusicIcon.SetBinding(Image.SourceProperty, imageBinding);
                _SongTitle.Text = itemToPlay.ItemNameDisplay;

                _TrackListing.SetCurrentPlayIcon();
            }
            else
            {
                ListCollectionView currentView = GetVideoView();
                itemToPlay = currentView.CurrentItem as IFileItem;

                _VideoNameText.Text = itemToPlay.ItemNameDisplay;
            }

            LogFile.LogLine("MainWindow::PlayCurrentItem", "Starting play timer, selected item to play: " + itemToPlay.ItemNameDisplay);
            _PlayCurrentItemTimer.Stop();
            _PlayCurrentItemTimer.Tag = itemToPlay;
            _PlayCurrentItemTimer.Start();
        }

        private void _PlayCurrentItemTimer_Tick(object sender, EventArgs e)
        {

            // Stopping first makes the timer fire once per PlayCurrentItem call. The player
            // controls stay disabled under a wait cursor while the source changes.
            _PlayCurrentItemTimer.Stop();
            _MediaPlayerControls.IsEnabled = false;
            _LargeMediaPlayerControls.IsEnabled = false;

            _LargeMediaPlayerControls.Cursor = Cursors.Wait;
            _MediaPlayerControls.Cursor = Cursors.Wait;

            IFileItem itemToPlay = _PlayCurrentItemTimer.Tag as IFileItem;

            // The old Source binding is removed before the new one is set, so the player is not
            // left bound to the previous item.
            BindingOperations.ClearBinding(_Player, MediaPlayerHost.SourceProperty);
            _Player.Source = null;

            // Get the media stream for remote items
            if (itemToPlay is OrbItem)
            {
                // Orb items start fetching their stream first. The player is then bound to the
                // item's Url, so the source updates through the one-way binding when the Url
                // changes.
                PlayOrbItem(itemToPlay as OrbItem);
            }

            Binding urlBinding = new Binding("Url");
            urlBinding.Source = itemToPlay;
            urlBinding.Mode = BindingMode.OneWay;

            _Player.SetBinding(MediaPlayerHost.SourceProperty, urlBinding);

            LogFile.LogLine("MainWindow::_PlayCurrentItemTimer_Tick", "Now starting to play item: " + itemToPlay.ItemNameDisplay);

            _MediaPlayerControls.IsEnabled = true;
            _LargeMediaPlayerControls.IsEnabled = true;
            _LargeMediaPlayerControls.Cursor = null;
            _MediaPlayerControls.Cursor = null;
        }

        /// <summary>
        /// Starts the asynchronous stream request for a remote item and sets the error callback.
        /// Only a CantConnect result shows the Orb playback error text; other results change
        /// nothing here.
        /// </summary>
        private void PlayOrbItem(OrbItem orbItem)
        {
            orbItem.GetStreamAsync();

            orbItem.StreamErrored = new OrbItem.GetStreamErroredHandler(delegate(string url, GetStreamResult result)
            {
                if (result == GetStreamResult.CantConnect)
                {
                    _PlayerErrorText.Visibility = Visibility.Visible;
                    _PlayerErrorText.Text = (string)TryFindResource("StrErrorPlayingFileOrb");
                }
            });
        }

        /// <summary>
        /// Chooses the view by the sub-view the video was started from
        /// (_PlayingVideoSubViewSource), not by the one now on screen. For Local and RecordedTV, a
        /// view of user-opened items takes precedence over the library view. Orb uses the Orb video
        /// view, and any other source returns null.
        /// </summary>
        private ListCollectionView GetVideoView()
        {
            ListCollectionView currentView = null;

            switch (_PlayingVideoSubViewSource)
            {
                case SubViewState.Local:
                    if (_UserOpenedItemsView != null)
                    {
                        currentView = _UserOpenedItemsView;
                    }
                    else
                    {
                        currentView = _VideoView;
                    }
                    break;
                case SubViewState.RecordedTV:
                    if (_UserOpenedItemsView != null)
                    {
                        currentView = _UserOpenedItemsView;
                    }
                    else
                    {
                        currentView = _RecordedTVView;
                    }
                    break;
                case SubViewState.Orb:
                    currentView = _OrbVideoView;
                    break;
            }

            return currentView;
        }

        private void StartBufferingAnimation(bool start)
        {
            Storyboard storyboard;
            if (start)
            {
                // The buffering storyboard starts only if it is not already active on this window,
                // so repeated buffering events do not restart it. Any exception while reading its
                // state counts as not started.
                storyboard = TryFindResource("BufferingStartedTimeline") as Storyboard;
                bool bufferingStarted = false;

                try
                {
                    bufferingStarted = (storyboard.GetCurrentState(this) ==
                                ClockState.Active);
                }
                catch
                {
                    bufferingStarted = false;
                }

                if (!bufferingStarted)
                {
                    storyboard.Begin(this, true);
                }
            }
            else
            {
                storyboard = TryFindResource("BufferingStartedTimeline") as Storyboard;
                // Stopping removes the storyboard from this window. This works because Begin was
                // called with the controllable flag set.
                storyboard.Remove(this);
            }
        }

        /// <summary>
        /// Restores the saved geometry. Coordinates of 0 or less are ignored, and the window keeps
        /// its default position on that axis.
        /// </summary>
        private void RestoreWindowPos()
        {
            // must set the position first incase they have multiple monitors
            if (Settings.Default.AppPosX > 0)
            {
                this.Left = Settings.Default.AppPosX;
            }

            if (Settings.Default.AppPosY > 0)
            {
                this.Top = Settings.Default.AppPosY;
            }

            /* We used to reverse these sizings because of a weird
             * distortion that would happen when you went from non-maximized
             * to maximized on an Eyefinity monitor.  If an Eyefinity
             * disabled the real reason for this being in the wrong order
             * can finally be investigated again.
            */
            if (Settings.Default.AppHeight < MaxHeight)
            {
                Width = Settings.Default.AppWidth;
            }

            if (Settings.Default.AppWidth < MaxWidth)
            {
                Height = Settings.Default.AppHeight;
            }

            // A saved Minimized state is skipped, so the window never opens minimized. The Normal
            // and Maximized states are applied after the size has been set.
            if (Settings.Default.AppWindowState != System.Windows.WindowState.Minimized)
            {
                this.WindowState = Settings.Default.AppWindowState;
            }
        }
    }
}
