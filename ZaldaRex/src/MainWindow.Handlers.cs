/*
 * Connects the main window's controls, media player, timers, storyboards and system power events
 * to their handlers, and implements handlers for the web browser, media playback, photo, music, TV
 * and settings areas. SetupEventHandlers must run once, after the named controls and resources
 * exist, because each += adds one more subscription. The handlers share window state: _ViewState
 * and _SubViewState pick the behaviour, PlayerState switches the player layout, and _TrackListing
 * with the current collection view holds what is playing. Playback chains through media events: an
 * ended or failed item moves on through PlayNextFile, and the 3D list asks _Tweaks before it may
 * preview a video.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Ixdalio.WPF.Windows.Controls;
using Ixdalio.WPF.Windows;
using Ixdalio.WPF.Windows.MSSearchDB;
using Ixdalio.WPF.Windows.PluginSupport;
using Ixdalio.WPF.Win32;
using ZaldaRex.Properties;

using Microsoft.Win32;

namespace ZaldaRex
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        #region Private methods

        /// <summary>
        /// Subscribes every handler in one place; calling it a second time would attach each
        /// handler twice, so a single click would run its handler twice.
        /// </summary>
        void SetupEventHandlers()
        {
            _CategoriesList.SelectionChanged += new SelectionChangedEventHandler(_CategoriesList_SelectionChanged);
            _SubCategoriesList.SelectionChanged += new SelectionChangedEventHandler(_SubCategoriesList_SelectionChanged);
            _ShowCoverFlowBtn.Checked += new RoutedEventHandler(_ShowCoverFlowBtn_Checked);
            _ShowFlatListBtn.Checked += new RoutedEventHandler(_ShowFlatListBtn_Checked);

            _GoBtn.Click += new RoutedEventHandler(_GoBtn_Click);
            _BackBtn.Click += new RoutedEventHandler(_BackBtn_Click);
            _ForwardBtn.Click += new RoutedEventHandler(_ForwardBtn_Click);
            _StopWebBtn.Click += new RoutedEventHandler(_StopWebBtn_Click);
            _GoWebHomeBtn.Click += new RoutedEventHandler(_GoWebHomeBtn_Click);
            _SearchWebBtn.Click += new RoutedEventHandler(_SearchWebBtn_Click);
            _ShowWebSettingsBtn.Click += new RoutedEventHandler(_ShowWebSettingsBtn_Click);

            _SearchWebTextbox.PreviewKeyDown += new KeyEventHandler(_SearchWebTextbox_PreviewKeyDown);

            _FilesList.MouseLeftButtonUp += new MouseButtonEventHandler(_FilesList_MouseLeftButtonUp);

            _ItemsList3D.ItemClicked += new ItemClickedEventHandler(_ItemsList3D_ItemClicked);
            _ItemsList3D.CanPlayItem += new CanPlayItemEventHandler(_ItemsList3D_CanPlayItem);
            _ItemsList3D.ClearPlayItems += new RoutedEventHandler(_ItemsList3D_ClearPlayItems);

            _OrbUsernameTextBox.IsVisibleChanged += new DependencyPropertyChangedEventHandler(_OrbUsernameTextBox_IsVisibleChanged);

            _LogIntoOrbBtn.Click += new RoutedEventHandler(_LogIntoOrbBtn_Click);
            _BrowseForMediaBtn.Click += new RoutedEventHandler(_BrowseForMediaBtn_Click);
            _ItemsList3DArea.MouseWheel += new MouseWheelEventHandler(_ItemsList3DArea_MouseWheel);

            _LogoutOrbBtn.Click += new RoutedEventHandler(_LogoutOrbBtn_Click);

            _HomeUpdateBtn.Click += new RoutedEventHandler(_DoUpdate_Click);

            _HomeWebBtn.Click += new RoutedEventHandler(_HomeWebBtn_Click);
            _HomePhotoBtn.Click += new RoutedEventHandler(_HomePhotoBtn_Click);
            _HomeMusicBtn.Click += new RoutedEventHandler(_HomeMusicBtn_Click);
            _HomeVideoBtn.Click += new RoutedEventHandler(_HomeVideoBtn_Click);
            _HomeTVBtn.Click += new RoutedEventHandler(_HomeTVBtn_Click);
            _HomeAddMediaBtn.Click += new RoutedEventHandler(_HomeAddMediaBtn_Click);

            _OrbWhatsThis.Click += new RoutedEventHandler(_OrbWhatsThis_Click);
            _RememberMeChkbox.Unchecked += new RoutedEventHandler(_RememberMeChkbox_Unchecked);
            _AutoLoginChkbox.Checked += new RoutedEventHandler(_AutoLoginChkbox_Checked);
            _LoginOrbBtn.Click += new RoutedEventHandler(_LoginOrbBtn_Click);

            _FolderBackBtn.Click += new RoutedEventHandler(_FolderBackBtn_Click);
            _PhotoViewerBackBtn.Click += new RoutedEventHandler(_PhotoViewerBackBtn_Click);
            _TrackListing.GoBack += new RoutedEventHandler(_TrackListing_GoBack);

            _SwitchFullscreenBtn.Checked += new RoutedEventHandler(_SwitchFullscreenBtn_Checked);
            _SwitchFullscreenBtn.Unchecked += new RoutedEventHandler(_SwitchFullscreenBtn_Unchecked);
            _ShowArtistBtn.Checked += new RoutedEventHandler(_ShowArtistBtn_Checked);
            _ShowAlbumBtn.Checked += new RoutedEventHandler(_ShowAlbumBtn_Checked);
            _GroupByDateBtn.Checked += new RoutedEventHandler(_GroupByDateBtn_Checked);
            _GroupByDirectoryBtn.Checked += new RoutedEventHandler(_GroupByDirectoryBtn_Checked);
            _ShowAllPhotosBtn.Checked += new RoutedEventHandler(_ShowAllPhotosBtn_Checked);

            _WebFavorites.Expanded += new RoutedEventHandler(_WebFavorites_Expanded);
            _WebFavorites.Collapsed += new RoutedEventHandler(_WebFavorites_Collapsed);

            _CloseFavoritesBtn.Click += new RoutedEventHandler(_CloseFavoritesBtn_Click);
            _AddWebFavoriteBtn.Click += new RoutedEventHandler(_AddWebFavoriteBtn_Click);

            _WebZoomComboBox.SelectionChanged += new SelectionChangedEventHandler(_WebZoomComboBox_SelectionChanged);

            _IEFavTreeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<Object>(_IEFavTreeView_SelectedItemChanged);

            _PauseBtn.Click += new RoutedEventHandler(_PauseBtn_Click);
            _StopBtn.Click += new RoutedEventHandler(_StopBtn_Click);
            _PlayBtn.Click += new RoutedEventHandler(_PlayBtn_Click);
            _NextBtn.Click += new RoutedEventHandler(_NextBtn_Click);
            _PrevBtn.Click += new RoutedEventHandler(_PrevBtn_Click);

            // The large player's transport buttons reuse the small player's handlers, so both
            // layouts share one code path for play, pause, stop, next and previous.
            _LargePlayBtn.Click += new RoutedEventHandler(_PlayBtn_Click);
            _LargePauseBtn.Click += new RoutedEventHandler(_PauseBtn_Click);
            _LargeStopBtn.Click += new RoutedEventHandler(_StopBtn_Click);
            _LargeNextBtn.Click += new RoutedEventHandler(_NextBtn_Click);
            _LargePrevBtn.Click += new RoutedEventHandler(_PrevBtn_Click);

            _BackToLargeVideoBtn.Click += new RoutedEventHandler(_BackToLargeVideoBtn_Click);
            _LargePlayerBackBtn.Click += new RoutedEventHandler(_LargePlayerBackBtn_Click);

            _MediaWebsites.MouseLeftButtonUp += new MouseButtonEventHandler(_MediaWebsites_MouseLeftButtonUp);

           
            _AddressEditBox.KeyDown += new KeyEventHandler(_AddressEditBox_KeyDown);

            _Player.MediaEnded += new RoutedEventHandler(_Player_MediaEnded);
            _Player.MediaFailed += new MediaPlayerHost.RoutedMediaFailedEventHandler(_Player_MediaFailed);
            _Player.BufferingStarted += new RoutedEventHandler(_Player_BufferingStarted);
            _Player.BufferingEnded += new RoutedEventHandler(_Player_BufferingEnded);
            _Player.MouseDoubleClicked += new RoutedEventHandler(_Player_MouseDoubleClicked);
            _Player.WMPMouseMove += new RoutedEventHandler(_Player_WMPMouseMove);

            // Both timers start disabled and only fire once something else sets IsEnabled; this
            // one ticks every 10 seconds.
            _HideFullScreenTimer = new DispatcherTimer();
            _HideFullScreenTimer.IsEnabled = false;
            _HideFullScreenTimer.Tick += new EventHandler(_HideFullScreenTimer_Tick);
            _HideFullScreenTimer.Interval = TimeSpan.FromSeconds(10);

            // Ticks every second when enabled, calling _PlayCurrentItemTimer_Tick.
            _PlayCurrentItemTimer = new DispatcherTimer();
            _PlayCurrentItemTimer.IsEnabled = false;
            _PlayCurrentItemTimer.Interval = TimeSpan.FromSeconds(1);
            _PlayCurrentItemTimer.Tick += new EventHandler(_PlayCurrentItemTimer_Tick);

            _PlaybackSlider.MouseUpValueChanged += new RoutedPropertyChangedEventHandler<double>(_PlaybackSlider_MouseUpValueChanged);
            // Both sliders share one handler, which reads the slider from sender rather than from
            // a fixed field.
            _LargePlaybackSlider.MouseUpValueChanged += new RoutedPropertyChangedEventHandler<double>(_PlaybackSlider_MouseUpValueChanged);

            _SearchText.TextChanged += new TextChangedEventHandler(_SearchText_TextChanged);

            _NextPhotoBtn.Click += new RoutedEventHandler(_NextPhotoBtn_Click);
            _PreviousPhotoBtn.Click += new RoutedEventHandler(_PreviousPhotoBtn_Click);
            _OrbRetryQueryBtn.Click += new RoutedEventHandler(_OrbRetryQueryBtn_Click);
            _TrackListing.StartPlay += new RoutedEventHandler(_TrackListing_StartPlay);

            _SettingsBtn.Click += new RoutedEventHandler(_SettingsBtn_Click);

			_TVArea.ChangeToFullscreenView += new RoutedEventHandler(_TVArea_ChangeToFullscreenView);
			_TVArea.ChangeToLargeView += new RoutedEventHandler(_TVArea_ChangeToLargeView);
            _TVArea.ChangeToSmallView += new RoutedEventHandler(_TVArea_ChangeToSmallView);
            
            _HelpBtn.Click += new RoutedEventHandler(_HelpBtn_Click);
            _OnlineSupportBtn.Click += new RoutedEventHandler(_OnlineSupportBtn_Click);
            _AboutBtn.Click += new RoutedEventHandler(_AboutBtn_Click);

            // The storyboard lookups are dereferenced directly, so both resources must be findable
            // from this window or subscribing throws.
            Storyboard showPage = TryFindResource("ShowCategoryContentTimeline") as Storyboard;
            showPage.Completed += new EventHandler(sbShow_Completed);

            Storyboard showWeb = TryFindResource("ShowWebViewerTimeline") as Storyboard;
            showWeb.Completed += new EventHandler(sbShowWeb_Completed);

            // SystemEvents.PowerModeChanged is a static event, so the subscription holds a
            // reference to this window for as long as it stays attached.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }
        #endregion

        #region SystemEvents
        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {

            // Previews are only paused and resumed while local videos or recorded TV are listed;
            // in any other view the suspend and resume notices are ignored here.
            if (_ViewState == ViewState.Video && (_SubViewState == SubViewState.Local || _SubViewState == SubViewState.RecordedTV))
            {
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        _ItemsList3D.StopPreview();
                        break;

                    case PowerModes.Resume:
                        _ItemsList3D.ResumePreview();
                        break;
                }
            }

            // Logout happens on every suspend while logged in, whatever view is showing, and
            // nothing here logs back in on resume.
            if (_Orb.IsLoggedIn && e.Mode == PowerModes.Suspend)
            {
                LogoutOfOrb();
            }
        }

        #endregion

        #region Components

        void sbShowWeb_Completed(object sender, EventArgs e)
        {
            _AddressEditBox.Focus();
        }

        void _BackToLargeVideoBtn_Click(object sender, RoutedEventArgs e)
        {
            PlayerState = PlayerState.LargeVideo;
        }

        void _SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // _DontRefreshFilter lets code change the search text without the filter being rebuilt
            // for each change.
            if (!_DontRefreshFilter)
            {
                RefreshFilter();
            }
        }

        void _ItemsList3D_ClearPlayItems(object sender, RoutedEventArgs e)
        {
            // Resets the per-type play usage that _ItemsList3D_CanPlayItem adds to through
            // AddVideo.
            _Tweaks.ClearVideoPlayUsage();
        }

        /// <summary>
        /// Decides whether the 3D list may play a preview of an item and, when it may, records the
        /// play in _Tweaks so later requests count against it. Items that are not FileItem are
        /// never played.
        /// </summary>
        void _ItemsList3D_CanPlayItem(object sender, CanPlayItemRoutedEventArgs e)
        {
            if (e.Item is FileItem)
            {
                FileItem fi = e.Item as FileItem;
                bool isHDVideo = fi.IsHDVideo;
                bool isDVDVideo = fi.IsDVDVideo;

                // An item counts as SD only when it is neither HD nor DVD, so each FileItem falls
                // into at least one class.
                bool isSDVideo = !isHDVideo && !isDVDVideo;

                // The selected item always plays, even when the usage limits in _Tweaks would
                // refuse it; its play is still counted below.
                if (e.Item == _ItemsList3D.SelectedItem)
                {
                    e.CanPlay = true;
                }
                else
                {
                    bool isRecordedTV = (_SubViewState == SubViewState.RecordedTV);

                    // Each class asks _Tweaks with the matching VideoType and whether recorded TV
                    // is shown; if a file is flagged both HD and DVD, either answer allows it.
                    e.CanPlay = (isHDVideo && _Tweaks.CanPlayVideo(VideoType.HD, isRecordedTV)) ||
                                (isSDVideo && _Tweaks.CanPlayVideo(VideoType.SD, isRecordedTV)) ||
                                (isDVDVideo && _Tweaks.CanPlayVideo(VideoType.DVD, isRecordedTV));

                }

                // Usage is booked under one type only, HD taking priority over DVD, so a file
                // flagged both is counted as HD even if only the DVD check allowed it.
                if (e.CanPlay)
                {
                    if (isHDVideo)
                    {
                        _Tweaks.AddVideo(VideoType.HD);
                    }
                    else if (isDVDVideo)
                    {
                        _Tweaks.AddVideo(VideoType.DVD);
                    }
                    else
                    {
                        _Tweaks.AddVideo(VideoType.SD);
                    }
                }
            }
            else
            {
                e.CanPlay = false;
            }
        }


        /// <summary>
        /// The web view must be showing before navigation to the support page.
        /// </summary>
        void _OnlineSupportBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_CategoriesList.SelectedIndex != (int)MainTab.Web)
            {
                _CategoriesList.SelectedIndex = (int)MainTab.Web;
            }

            _WebBrowser.Navigate(Settings.Default.GetRedirectURL(RedirectUrlType.ALESupport));
        }

        void _HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            LaunchHelp();
        }


        /// <summary>
        /// Opens the compiled help file from the Help folder beside the entry assembly, choosing
        /// the file name from the language settings.
        /// </summary>
        internal void LaunchHelp()
        {
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);

            string helpDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string helpPath = Path.Combine(helpDirectory, "Help");
            string helpFile = "AMDLIVEExplorer";

            // Any PrimaryLanguage not starting with "en" adds a suffix: "de-DE" gives the base
            // name plus "_de-DE.chm", while "en-US" gives the base name plus ".chm".
            if (!Settings.Default.PrimaryLanguage.StartsWith("en"))
                helpFile += "_" + Settings.Default.PrimaryLanguage + ".chm";
            else
                helpFile += ".chm";

            // A zero handle from HtmlHelp means the first file did not open; the retry uses
            // Settings.Default.Language instead, and its result is not checked, so there is no
            // further fallback.
            if (Win32Methods.HtmlHelp(IntPtr.Zero, Path.Combine(helpPath, helpFile), 0, 0) == IntPtr.Zero)
            {
                // can't find the help in the primary language so look in the chosen language
                helpDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                helpPath = Path.Combine(helpDirectory, "Help");
                helpFile = "AMDLIVEExplorer";

                helpFile += "_" + Settings.Default.Language + ".chm";

                Win32Methods.HtmlHelp(IntPtr.Zero, Path.Combine(helpPath, helpFile), 0, 0);
            }
        }

        void _AboutBtn_Click(object sender, RoutedEventArgs e)
        {
            Dialogs.AboutDlg aboutDlg = new Dialogs.AboutDlg();
            aboutDlg.Owner = this;
            aboutDlg.ShowDialog();
        }       

        /// <summary>
        /// Cancels the pending image load for a FileItem once its Image element is unloaded, so
        /// loading does not go on for an element no longer in the tree. The sender is assumed to be
        /// an Image.
        /// </summary>
        private void Image_Unloaded(object sender, RoutedEventArgs e)
        {
            Image image = sender as Image;
            if (image.DataContext is ItemModelData)
            {
                ItemModelData imd = image.DataContext as ItemModelData;
                if (imd.Data is FileItem)
                {
                    FileItem fi = imd.Data as FileItem;
                    fi.CancelImageLoad();
                }
            }
        }

        void _StopWebBtn_Click(object sender, RoutedEventArgs e)
        {
            _WebBrowser.Stop();
        }

        void _TVArea_ChangeToFullscreenView(object sender, RoutedEventArgs e)
        {
            // Full screen is only entered from the large TV/DVD layout; from any other state the
            // request is ignored.
            if (this.PlayerState == PlayerState.LargeTVDVD)
            {
                PlayerState = PlayerState.FullScreenTVDVD;
            }
        }

        void _TVArea_ChangeToSmallView(object sender, RoutedEventArgs e)
        {
            PlayerState = PlayerState.SmallTVDVD;
        }

        void _TVArea_ChangeToLargeView(object sender, RoutedEventArgs e)
        {
            // Outside the TV view the handler selects the "tv" category instead of changing
            // PlayerState, leaving the layout to the category change.
            if (_ViewState == ViewState.TV)
            {
                PlayerState = PlayerState.LargeTVDVD;
            }
            else
            {
                _CategoriesList.SelectedItem = (_CategoriesList.Items.SourceCollection as Categories).FindByKey("tv");
            }
            
        }

        void _LargePlayerBackBtn_Click(object sender, RoutedEventArgs e)
        {
            VideoGoBack();
        }

        /// <summary>
        /// Returns from the large video player to the category content. _DontQueryDB is set before
        /// the refresh calls, and in the Video view the current position is kept in
        /// _SetItemPosition so it is available when the content is rebuilt.
        /// </summary>
        private void VideoGoBack()
        {
            _DontQueryDB = true;

            if (_ViewState == ViewState.Video)
                _SetItemPosition = this.GetCurrentCollectionView().CurrentPosition;

            ShowCategoryContent();
            UpdateCategoryContent();
            // Unlike MusicOrPhotoGoBack, this path also reconfigures the player state after the
            // content is updated.
            ConfigurePlayerState();
            SetFocusAfterCategoryChange();
        }

        void _ShowAllPhotosBtn_Checked(object sender, RoutedEventArgs e)
        {
            ShowAllFiles();
        }

        void _GroupByDirectoryBtn_Checked(object sender, RoutedEventArgs e)
        {
            ShowPhotoFolders();
        }

        void _GroupByDateBtn_Checked(object sender, RoutedEventArgs e)
        {
            ShowPhotoFoldersByYear();
        }

        void _SettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingsDlg settingsDlg = new SettingsDlg();
            settingsDlg.Owner = this;
            settingsDlg.ShowDialog();
            // Pumps pending Windows Forms messages after the modal dialog closes, before its
            // results are read.
            System.Windows.Forms.Application.DoEvents();

            if (settingsDlg.WasOkClicked)
            {
                // The login checkboxes are refreshed from settings, since the dialog may have
                // changed the same values.
                _AutoLoginChkbox.IsChecked = Settings.Default.AutoOrbLogin;
                _RememberMeChkbox.IsChecked = Settings.Default.RememberOrbLogin;

                RefreshFilter();

                // Refreshing the filter regroups the view, so an open track listing is rebuilt
                // from the group whose name matches its own, ignoring case. A view without groups
                // (files opened by the user) has none to match. If no group matches, the listing
                // keeps its group data but has no items.
                if (_TrackListing.Visibility == Visibility.Visible)
                {
                    TrackListingData tld = _TrackListing.DataContext as TrackListingData;
                    GroupData gd = tld.Data;

                    ListCollectionView cv = GetCurrentCollectionView();

                    CollectionViewGroup cvg = null;
                    if (cv != null && cv.Groups != null && gd != null)
                    {
                        foreach (CollectionViewGroup cvt in cv.Groups)
                        {
                            if ((cvt.Name as GroupData).Name.Equals(gd.Name, StringComparison.CurrentCultureIgnoreCase))
                            {
                                cvg = cvt;
                                break;
                            }
                        }
                    }

                    if (cvg != null)
                    {
                        _TrackListing.DataContext = new TrackListingData(cvg.Name as GroupData, cvg.Items);
                    }
                    else
                    {
                        _TrackListing.DataContext = new TrackListingData(gd, null);
                    }


                }
            }

            // A changed index location only triggers a content update while local files are shown;
            // other sub views keep their content.
            if (settingsDlg.IsIndexLocationChanged && _SubViewState == SubViewState.Local)
            {
                UpdateCategoryContent();
            }

        }

        void _TrackListing_StartPlay(object sender, RoutedEventArgs e)
        {
            // The player is switched to the small audio layout first, so playback starts in the
            // layout meant for tracks.
            if (PlayerState != PlayerState.SmallAudio)
            {
                PlayerState = PlayerState.SmallAudio;
            }
            PlayCurrentItem(true);
        }

        void _TrackListing_GoBack(object sender, RoutedEventArgs e)
        {
            MusicOrPhotoGoBack();
        }

        /// <summary>
        /// Returns from the track listing or photo viewer to the category content, keeping the
        /// current position in _SetItemPosition; it assumes GetCurrentCollectionView returns a
        /// view, and unlike VideoGoBack it does not reconfigure the player.
        /// </summary>
        private void MusicOrPhotoGoBack()
        {
            _DontQueryDB = true;
            _SetItemPosition = this.GetCurrentCollectionView().CurrentPosition;

            ShowCategoryContent();
            UpdateCategoryContent();

            SetFocusAfterCategoryChange();
        }

        void _ShowAlbumBtn_Checked(object sender, RoutedEventArgs e)
        {
            ShowAlbums();
        }

        void _ShowArtistBtn_Checked(object sender, RoutedEventArgs e)
        {
            ShowArtists();
        }

        void _ItemsList3DArea_MouseWheel(object sender, MouseWheelEventArgs e)
        {


            int selectIdx = _ItemsList3D.SelectedIndex;
            // Each wheel notch moves by one row: scrolling down (negative Delta) goes forward.
            // With SelectedIndex 5, RowCount 3 and Delta -120 the result is 8.
            selectIdx += (e.Delta < 0 ? 1 : -1) * _ItemsList3D.RowCount;

            // The result is clamped to the list bounds; with Count 10, index 12 becomes 9. With an
            // empty list the first clamp gives 0 and the second gives -1.
            if (selectIdx < 0)
            {
                selectIdx = 0;
            }

            if (selectIdx >= _ItemsList3D.Count)
            {
                selectIdx = _ItemsList3D.Count - 1;
            }

            _ItemsList3D.SelectedIndex = selectIdx;
        }

        void _Player_MediaFailed(object sender, MediaFailedRoutedEventArgs e)
        {

            // The log entry includes the exception only when the player supplied one; both
            // branches assume Source is not null.
            if (e.Exception != null)
            {
                LogFile.LogLine("MainWindow::_Player_MediaFailed", "Source = " + _Player.Source.ToString(), e.Exception);
            }
            else
            {
                LogFile.LogLine("MainWindow::_Player_MediaFailed", "Source = " + _Player.Source.ToString());
            }

            // bErrorMessage stays true only for local files other than the on-demand stream file;
            // stream failures and non-file sources set it false so the next item is tried first.
            bool bErrorMessage = true;
            if (_Player.Source.IsFile)
            {
                string name = Path.GetFileName(_Player.Source.ToString());
                if (name.Equals("__ALEOnDemandStream.asx"))
                {
                    // store content failed, just stop the video and lay down the error message
                    bErrorMessage = false;
                }
            }
            else
            {
                bErrorMessage = false;
            }

            // A true bErrorMessage shows the error without moving on; otherwise the error is shown
            // only when PlayNextFile reports there is nothing further to play.
            if (bErrorMessage || !PlayNextFile())
            {
                LogFile.LogLine("MainWindow::_Player_MediaFailed", "We are able to play the next item");

                _TrackListing.ClearPlayIcon();

                _PlayerErrorText.Visibility = Visibility.Visible;
                // The message is picked from the failed source: non-file sources get the Orb text
                // and files get the local text, so a failed on-demand stream file shows the local
                // text.
                if (!_Player.Source.IsFile)
                {
                    _PlayerErrorText.Text = (string)TryFindResource("StrErrorPlayingFileOrb");
                }
                else
                {
                    _PlayerErrorText.Text = (string)TryFindResource("StrErrorPlayingFileLocal");
                }
            }
        }

        void _Player_MouseDoubleClicked(object sender, RoutedEventArgs e)
        {
            // Double-click toggles between the small and large video layouts; every other player
            // state ignores it.
            if (this.PlayerState == PlayerState.SmallVideo)
            {
                this.PlayerState = PlayerState.LargeVideo;
            }
            else if (this.PlayerState == PlayerState.LargeVideo)
            {
                this.PlayerState = PlayerState.SmallVideo;
            }
        }

        void _Player_BufferingStarted(object sender, RoutedEventArgs e)
        {
            StartBufferingAnimation(true);
            // A new buffering phase hides any error text left from an earlier failure.
            _PlayerErrorText.Visibility = Visibility.Collapsed;
        }

        void _Player_BufferingEnded(object sender, RoutedEventArgs e)
        {
            StartBufferingAnimation(false);
        }

        void _Player_MediaEnded(object sender, RoutedEventArgs e)
        {
            LogFile.LogLine("MainWindow::_Player_MediaEnded", "Media ended now playing next item");
            // When there is no next item, playback ends there and the play icon in the track
            // listing is cleared.
            if (!PlayNextFile())
            {
                LogFile.LogLine("MainWindow::_Player_MediaEnded", "Could not play next item");
                _TrackListing.ClearPlayIcon();
            }
        }

        void _PrevBtn_Click(object sender, RoutedEventArgs e)
        {

            PlayPreviousFile();
        }

        void _NextBtn_Click(object sender, RoutedEventArgs e)
        {

            PlayNextFile();
        }

        void _PlayBtn_Click(object sender, RoutedEventArgs e)
        {

            // A paused player always resumes in place. Otherwise, with a visible track listing and
            // a selected track, playback starts from the listing: through the listing itself when
            // nothing has been loaded, or through PlayCurrentItem when a source exists.
            if (_Player.PlayState != PlayState.Pausing &&
                _TrackListing.Visibility == Visibility.Visible && _TrackListing.IsItemSelected)
            {
                if (_Player.Source == null)
                {
                    _TrackListing.Play(false);
                }
                else
                {
                    PlayCurrentItem(true);
                }
            }
            else
            {
                // Covers a paused player and any case with no visible listing or no selected
                // track.
                _Player.Play();
            }
        }

        void _StopBtn_Click(object sender, RoutedEventArgs e)
        {
            _Player.Stop();
            // The play icon is only cleared while the track listing is shown.
            if (_TrackListing.Visibility == Visibility.Visible)
            {
                _TrackListing.ClearPlayIcon();
            }
        }

        void _PauseBtn_Click(object sender, RoutedEventArgs e)
        {
            _Player.Pause();
        }


        void _PlaybackSlider_MouseUpValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrubSlider slider = sender as ScrubSlider;
            // The slider value is taken as seconds and truncated, so 75.8 becomes 75 and seeks to
            // 00:01:15.
            int secondsChanged = (int)slider.Value;
            TimeSpan span = new TimeSpan(0, 0, 0, secondsChanged);
            _Player.Position = span;
        }

        void _Player_WMPMouseMove(object sender, RoutedEventArgs e)
        {
            HandleMouseMove();
        }

        void _SearchWebTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return with non-empty text runs a search URL built by the settings; Return with
            // empty text does nothing.
            if (e.Key == Key.Return)
            {
                if (!String.IsNullOrEmpty(_SearchWebTextbox.Text))
                {
                    _WebBrowser.CurrentUrl = Settings.Default.GetSearchUrl(_SearchWebTextbox.Text);
                    _WebBrowser.Focus();
                }
            }
            else if (e.Key == Key.F1)
            {
                LaunchHelp();
            }
        }

        void _SearchWebBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button, unlike the Return key, builds the search URL even when the text is
            // empty.
            _WebBrowser.CurrentUrl = Settings.Default.GetSearchUrl(_SearchWebTextbox.Text);

            _WebBrowser.Focus();
        }

        void _ShowWebSettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            _WebBrowser.ShowIESettingsDlg();
        }

        void _GoWebHomeBtn_Click(object sender, RoutedEventArgs e)
        {
            _WebBrowser.GoHome();
        }

        void _AddWebFavoriteBtn_Click(object sender, RoutedEventArgs e)
        {
            Ixdalio.WPF.Windows.IESupport.Favorites favorites = TryFindResource("IEFavorites") as Ixdalio.WPF.Windows.IESupport.Favorites;

            AddFavoriteDlg addFavoriteDlg = new AddFavoriteDlg();
            addFavoriteDlg.Owner = this;
            addFavoriteDlg.Favorites = favorites;
            addFavoriteDlg.FavoriteUrl = _WebBrowser.CurrentUrl;
            string title = _WebBrowser.DocumentTitle;
            if (!String.IsNullOrEmpty(title))
                addFavoriteDlg.FavoriteName = title;
            addFavoriteDlg.ShowDialog();
        }

        void _CloseFavoritesBtn_Click(object sender, RoutedEventArgs e)
        {
            _WebFavorites.IsExpanded = false;
        }

        void _IEFavTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_IEFavTreeView.SelectedItem != null)
            {
                Ixdalio.WPF.Windows.IESupport.Favorite fav = _IEFavTreeView.SelectedItem as Ixdalio.WPF.Windows.IESupport.Favorite;
                // Folder entries only expand in the tree; a link navigates, and collapsing the
                // panel then triggers _WebFavorites_Collapsed, which removes the overlay.
                if (!fav.IsFolder)
                {
                    _WebBrowser.CurrentUrl = fav.Url;
                    _WebBrowser.Focus();
                    _WebFavorites.IsExpanded = false;
                }
            }
        }

        void _WebFavorites_Collapsed(object sender, RoutedEventArgs e)
        {
            Storyboard showOverlay = TryFindResource("ShowItemOverWebpage") as Storyboard;
            // Remove only works because the storyboard was begun as controllable in
            // _WebFavorites_Expanded.
            showOverlay.Remove(this);
        }

        void _WebFavorites_Expanded(object sender, RoutedEventArgs e)
        {
            Ixdalio.WPF.Windows.IESupport.Favorites favorites = TryFindResource("IEFavorites") as Ixdalio.WPF.Windows.IESupport.Favorites;
            // Favorites are reloaded on each expand, so entries added since the last open appear.
            favorites.Load();

            if (_WebBrowser.IsVisible)
            {
                Storyboard showOverlay = TryFindResource("ShowItemOverWebpage") as Storyboard;
                // The overlay storyboard runs only while the browser is visible, and is started as
                // controllable so the collapse handler can remove it.
                showOverlay.Begin(this, true);
            }
        }

        void _ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            _WebBrowser.GoForward();
        }

        void _BackBtn_Click(object sender, RoutedEventArgs e)
        {
            _WebBrowser.GoBack();
        }

        void _GoBtn_Click(object sender, RoutedEventArgs e)
        {
            _WebBrowser.Navigate(_AddressEditBox.Text);
        }

        void _AddressEditBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _WebBrowser.CurrentUrl = _AddressEditBox.Text;
                _WebBrowser.Focus();
            }
        }

        void _WebZoomComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection indexes map to zoom levels from largest to smallest: 0 gives 400, 1 gives
            // 200, 2 gives 150, 3 gives 125, 4 gives 100 and 5 gives 75; any other index leaves
            // the zoom unchanged.
            switch (_WebZoomComboBox.SelectedIndex)
            {
                case 0:
                    _WebBrowser.OpticalZoom = 400;
                    break;

                case 1:
                    _WebBrowser.OpticalZoom = 200;
                    break;

                case 2:
                    _WebBrowser.OpticalZoom = 150;
                    break;

                case 3:
                    _WebBrowser.OpticalZoom = 125;
                    break;

                case 4:
                    _WebBrowser.OpticalZoom = 100;
                    break;

                case 5:
                    _WebBrowser.OpticalZoom = 75;
                    break;
            }
        }
        #endregion
    }
}
