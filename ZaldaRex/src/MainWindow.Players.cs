/*
 * This part of the main window sets up the music and TV views, runs the player layout state
 * machine, and chooses which media collection the search list shows. Assigning the PlayerState
 * property drives everything else. It keeps the category selection in step, starts or stops the TV
 * area and the media player as playback moves between groups of states, and then uses the Clear
 * helpers to remove the previous layout's storyboards before a SwitchTo helper begins the new one.
 * SwitchToFullScreen saves the window state and Win32 style in _PreviousWindowState and
 * _PreviousWindowStyles, and SwitchToNormalScreen restores them, so the full-screen switch must
 * run before the normal-screen one. QueryDB rebuilds the per-view ListCollectionView fields from
 * the search database, and GetCurrentCollectionView picks one of them from _ViewState and
 * _SubViewState.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

using Ixdalio.WPF.Windows;
using Ixdalio.WPF.Windows.Controls;
using Ixdalio.WPF.Windows.MSSearchDB;
using Ixdalio.WPF.Windows.PluginSupport;
using Ixdalio.WPF.Win32;

using ZaldaRex.Properties;

namespace ZaldaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IComponentConnector, IStyleConnector
    {
        #region Music Management

        /// <summary>
        /// Prepares the flat thumbnail list and the 3D list for music, starts the cover-flow
        /// animation, fills the list with albums or artists depending on the toggle, and reapplies
        /// the stored Orb query result when the Orb sub-view is active.
        /// </summary>
        private void SetupViewsForMusic()
        {
            _FilesList.Style = TryFindResource("ThumbnailFilesListStyle") as Style;
            _FilesList.ItemTemplate = TryFindResource("ThumbnailDataTemplate") as DataTemplate;

            // This evaluates to 27 items in the 3D view.
            _ItemsList3D.ViewSize = 7 * 4 - 1; // 7 images by 4 rows;
            _ItemsList3D.AddMoreItemsCount = 4;
            _ItemsList3D.Radius = 8;
            _ItemsList3D.AngleOffset = 11;
            _ItemsList3D.StartFadingItemsCount = 0;
            _ItemsList3D.RowCount = 3;
            _ItemsList3D.ItemsMesh = TryFindResource("FlatMesh") as MeshGeometry3D;
            // With RowCount set to 3 just above, this selects index 9 once loading finishes, so
            // RowCount must be assigned before this line.
            _ItemsList3D.AfterLoadSelectedIndex = _ItemsList3D.RowCount * 3;
            _ItemsList3D.IsReflectingModels = _Tweaks.Photo3DReflection;
            _ItemsList3D.ItemTemplate = TryFindResource("FolderItem3DTemplate") as DataTemplate;
            _ItemsList3D.ItemContentType = ItemContentType.ContentTemplate;
            // Clears the items left over from the previous view before ShowAlbums or ShowArtists
            // runs below.
            _ItemsList3D.ItemsSource = null;

            _3DListScroller.LargeChange = 15;

            // TryFindResource returns null for a missing key, so this storyboard resource must
            // exist or Begin fails.
            Storyboard sb = TryFindResource("ShowPhotoCoverFlowTimeline") as Storyboard;
            sb.Begin(_ItemsList3D);

            // IsChecked is a nullable bool, so both an unchecked and an indeterminate album button
            // lead to the artist view.
            if (_ShowAlbumBtn.IsChecked == true)
            {
                ShowAlbums();
            }
            else
            {
                ShowArtists();
            }

            // Only the Orb sub-view replays its stored query result; local music relies on the
            // album or artist call above.
            if (_SubViewState == SubViewState.Orb)
            {
                HandleOrbQueryResult(_OrbMusicQueryResult);
            }
        }

        #endregion

        #region TV Management

        /// <summary>
        /// Shows the Orb login prompt only while not logged in, and shows the TV-to-go browser only
        /// in the TVToGo sub-view.
        /// </summary>
        private void SetupViewsForTV()
        {
            ShowOrbLogin(!_Orb.IsLoggedIn);

            if (_SubViewState == SubViewState.TVToGo)
                _TVToGoBrowser.Visibility = Visibility.Visible;
            else
                _TVToGoBrowser.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Groups the three TV/DVD layouts (full screen, large and small) so the PlayerState setter
        /// can tell when the TV area must start or stop.
        /// </summary>
        private Boolean IsPlayingTV(PlayerState state)
        {
            Boolean isPlaying = false;
            switch (state)
            {
                case PlayerState.FullScreenTVDVD:
                case PlayerState.LargeTVDVD:
                case PlayerState.SmallTVDVD:
                    isPlaying = true;
                    break;
                default:
                    isPlaying = false;
                    break;
            }
            return isPlaying;
        }

        /// <summary>
        /// Groups the three video layouts plus small audio; audio has only a small layout, and all
        /// four of these states share the media player.
        /// </summary>
        private Boolean IsPlayingVideoOrMusic(PlayerState state)
        {
            Boolean isPlaying = false;
            switch (state)
            {
                case PlayerState.FullScreenVideo:
                case PlayerState.LargeVideo:
                case PlayerState.SmallVideo:
                case PlayerState.SmallAudio:
                    isPlaying = true;
                    break;
                default:
                    isPlaying = false;
                    break;
            }
            return isPlaying;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Every assignment runs the whole transition, even when the new value equals the old one,
        /// so the Clear and SwitchTo calls below run again.
        /// </summary>
        private PlayerState PlayerState
        {
            get
            {
                return _PlayerState;
            }
            set
            {
                PlayerState previousState = _PlayerState;

                // Growing from the small to the large TV or video player reselects the matching
                // category, found by key, so the category list follows the player. The cast
                // requires the list's source collection to be a Categories instance.
                if ((value == PlayerState.LargeTVDVD) && (PlayerState.SmallTVDVD == previousState))
                    _CategoriesList.SelectedItem = ((Categories)_CategoriesList.Items.SourceCollection).FindByKey("tv");
                else if ((value == PlayerState.LargeVideo) && (PlayerState.SmallVideo == previousState))
                    _CategoriesList.SelectedItem = ((Categories)_CategoriesList.Items.SourceCollection).FindByKey("video");

                // The field is stored before the helpers run because SwitchToSmallPlayer,
                // SwitchToLargePlayer, SwitchToFullScreen and SwitchToNormalScreen all read
                // this.PlayerState and must see the new state.
                _PlayerState = value;

                // The TV area stops only when leaving the TV group and starts only when entering
                // it, so SmallTVDVD to LargeTVDVD, for example, keeps it running.
                if (IsPlayingTV(previousState) && (!IsPlayingTV(_PlayerState)))
                {
                    _TVArea.Stop();
                }

                if (!IsPlayingTV(previousState) && (IsPlayingTV(_PlayerState)))
                {
                    _TVArea.Start();
                }

                // Playback is stopped and its source released only when leaving the video/music
                // group, so SmallVideo to FullScreenVideo keeps playing. This setter never starts
                // the player.
                if (IsPlayingVideoOrMusic(previousState) && (!IsPlayingVideoOrMusic(_PlayerState)))
                {
                    _Player.Stop();
                    _Player.Source = null;
                }

                // Full-screen and small states leave the small-player storyboards in place. Large
                // and None clear all three layouts first. Any state not listed here changes no
                // layout.
                switch ( _PlayerState )
                {
                    case PlayerState.FullScreenVideo:
                    case PlayerState.FullScreenTVDVD:
                        ClearLargePlayer();
                        SwitchToFullScreen();
                        break;
                    case PlayerState.LargeVideo:
                    case PlayerState.LargeTVDVD:
                        ClearLargePlayer();
                        // The previous state has to be passed in because _PlayerState already
                        // holds the new value, and only the old value shows whether the window was
                        // in full screen.
                        ClearFullScreenPlayer(previousState);
                        ClearSmallPlayer();
                        SwitchToLargePlayer();
                        break;
                    case PlayerState.SmallVideo:
                    case PlayerState.SmallAudio:
                    case PlayerState.SmallTVDVD:
                        ClearLargePlayer();
                        SwitchToSmallPlayer();
                        break;
                    case PlayerState.None:
                        ClearLargePlayer();
                        ClearFullScreenPlayer(previousState);
                        ClearSmallPlayer();
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Undoes SwitchToFullScreen with the window state and style it saved, so it must only run
        /// after that method.
        /// </summary>
        void SwitchToNormalScreen()
        {
            WindowState = _PreviousWindowState;
            WindowStyle = WindowStyle.SingleBorderWindow;
            this.Cursor = null;

            WindowInteropHelper hWindow = new WindowInteropHelper(this);

            // Restores the saved style bits. SWP_FRAMECHANGED makes the system redraw the window
            // frame for them, and SWP_NOSIZE and SWP_NOMOVE make it ignore the zero position and
            // size arguments.
            Win32Methods.SetWindowLong(hWindow.Handle, GetWindowLongIndex.GWL_STYLE, _PreviousWindowStyles);

            Win32Methods.SetWindowPos(
                hWindow.Handle,
                IntPtr.Zero,
                0,
                0,
                0,
                0,
                SetWindowPosFlags.SWP_DRAWFRAME | SetWindowPosFlags.SWP_FRAMECHANGED |
                SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);

            // Stops the timer so it cannot act after leaving full screen.
            _HideFullScreenTimer.Stop();

            // Called from the setter, this.PlayerState is the state being entered, so this runs
            // when full-screen video drops back to the large player. Removing both storyboards and
            // clearing the flag resets the full-screen control overlay.
            if (this.PlayerState == PlayerState.LargeVideo)
            {
                Storyboard sbHide = TryFindResource("HideFullScreenControlsTimeline") as Storyboard;
                sbHide.Remove(this);

                Storyboard sbShow = TryFindResource("ShowFullScreenControlsTimeline") as Storyboard;
                sbShow.Remove(this);
                _ShowingFullScreenControls = false;
            }

            // Going back to the large TV layout shows the category content again and switches a
            // small TV or DVD view mode to its normal counterpart.
            if (this.PlayerState == PlayerState.LargeTVDVD)
            {
                Storyboard sbShow = TryFindResource("ShowCategoryContentTimeline") as Storyboard;
                sbShow.Begin(this);

                if (_TVArea.ViewMode == ViewMode.SmallDVD)
                    _TVArea.ViewMode = ViewMode.NormalDVD;
                else if (_TVArea.ViewMode == ViewMode.SmallTV)
                    _TVArea.ViewMode = ViewMode.NormalTV;
            }

        }

        /// <summary>
        /// Moves keyboard focus to the search box once the animation that raised this event has
        /// completed.
        /// </summary>
        void sbShow_Completed( object sender, EventArgs e )
        {
            _SearchText.Focus();
        }

        /// <summary>
        /// Saves the current window state and Win32 style first, so SwitchToNormalScreen can
        /// restore them exactly.
        /// </summary>
        void SwitchToFullScreen()
        {
            _PreviousWindowState = WindowState;

            WindowInteropHelper hWindow = new WindowInteropHelper(this);
            _PreviousWindowStyles = Win32Methods.GetWindowLong(hWindow.Handle, GetWindowLongIndex.GWL_STYLE);

            // Setting Normal before the popup style and then Maximized makes the maximize a real
            // change, so a window that was already maximized is maximized again as a frameless
            // popup and fills the screen.
            WindowState = WindowState.Normal;
            // Replaces the whole style with WS_POPUP alone, removing the caption and border. The
            // unchecked cast keeps the high style bit from causing an overflow error.
            Win32Methods.SetWindowLong(hWindow.Handle, GetWindowLongIndex.GWL_STYLE, unchecked((uint)(WindowStyles.WS_POPUP)));

            Win32Methods.SetWindowPos(
                hWindow.Handle,
                IntPtr.Zero,
                0,
                0,
                0,
                0,
                SetWindowPosFlags.SWP_DRAWFRAME | SetWindowPosFlags.SWP_FRAMECHANGED |
                SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);

            WindowState = WindowState.Maximized;

            // Begins the full-screen TV overlay as controllable (second argument true), which
            // ClearFullScreenPlayer needs so that it can later Remove it.
            if (this.PlayerState == PlayerState.FullScreenTVDVD)
            {
                Storyboard sbShow = TryFindResource("OnFullScreenDVDTVViewTimeline") as Storyboard;
                sbShow.Begin(this, true);
            }
        }

        /// <summary>
        /// Does nothing unless the old state was one of the two full-screen states. For full-screen
        /// TV it also removes the overlay storyboard begun in SwitchToFullScreen.
        /// </summary>
        void ClearFullScreenPlayer(PlayerState previousState)
        {
            if ( (previousState == PlayerState.FullScreenVideo) ||
                 (previousState == PlayerState.FullScreenTVDVD))
            {
                SwitchToNormalScreen();

                if (previousState == PlayerState.FullScreenTVDVD)
                {
                    Storyboard sbShow = TryFindResource("OnFullScreenDVDTVViewTimeline") as Storyboard;
                    sbShow.Remove(this);
                }
            }
        }

        /// <summary>
        /// Removes all three large-layout storyboards, whichever was begun, so the next layout
        /// starts from the base property values.
        /// </summary>
        void ClearLargePlayer()
        {
            Storyboard sbShow = TryFindResource("SwitchToTVDVDLargeTimeline") as Storyboard;
            sbShow.Remove(this);
            
            sbShow = TryFindResource("SwitchToLargePlayerTimeline") as Storyboard;
            sbShow.Remove(this);

            sbShow = TryFindResource("SwitchToTVDVDLargeLocalOnlyTimeline") as Storyboard;
            sbShow.Remove(this);
        }

        /// <summary>
        /// Begins the small-layout storyboard matching the new state and sets the player
        /// visibility. Audio hides the video surface and the back-to-large button, and TV hides the
        /// media player because the TV area shows the picture.
        /// </summary>
        void SwitchToSmallPlayer()
        {
            Storyboard sb;

            switch (this.PlayerState)
            {
                case PlayerState.SmallAudio:
                    sb = TryFindResource("SwitchToSmallAudioPlayerTimeline") as Storyboard;
                    sb.Begin(this, true);
                    _Player.Visibility = Visibility.Collapsed;
                    _BackToLargeVideoBtn.Visibility = Visibility.Collapsed;
                    break;
                case PlayerState.SmallTVDVD:
                    sb = TryFindResource("SwitchToSmallTVDVDDPlayerTimeline") as Storyboard;
                    sb.Begin(this, true);

                    // Moves the TV area into its small view mode. SwitchToNormalScreen makes the
                    // reverse mapping when returning to the large TV layout.
                    if (_TVArea.ViewMode == ViewMode.NormalDVD)
                        _TVArea.ViewMode = ViewMode.SmallDVD;
                    else if (_TVArea.ViewMode == ViewMode.NormalTV)
                        _TVArea.ViewMode = ViewMode.SmallTV;
                    
                    _Player.Visibility = Visibility.Collapsed;
                    break;
                case PlayerState.SmallVideo:
                    sb = TryFindResource("SwitchToSmallPlayerTimeline") as Storyboard;
                    sb.Begin(this, true);
                    _Player.Visibility = Visibility.Visible;
                    break;
            }

            // For small video and small TV only: with no category selected, or with small TV while
            // the TV view is open, it selects the first category. Otherwise, in the video view, it
            // goes back.
            if (this.PlayerState != PlayerState.SmallAudio)
            {
                if ((_CategoriesList.SelectedIndex == -1) || ((this.PlayerState == PlayerState.SmallTVDVD) && (_ViewState == ViewState.TV)))
                {
                    _CategoriesList.SelectedIndex = 0;
                }
                else if (_ViewState == ViewState.Video)
                {
                    VideoGoBack();
                }
            }
        }

        /// <summary>
        /// Undoes every small-layout storyboard and re-shows the back-to-large button, which the
        /// small audio layout had collapsed.
        /// </summary>
        void ClearSmallPlayer()
        {
            Storyboard sbShow = TryFindResource("SwitchToSmallAudioPlayerTimeline") as Storyboard;
            sbShow.Remove(this);

            sbShow = TryFindResource("SwitchToSmallTVDVDDPlayerTimeline") as Storyboard;
            sbShow.Remove(this);

            sbShow = TryFindResource("SwitchToSmallPlayerTimeline") as Storyboard;
            sbShow.Remove(this);

            _BackToLargeVideoBtn.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Drops the item sources of both lists before the large layout takes over the content
        /// area.
        /// </summary>
        void SwitchToLargePlayer()
        {
             _ItemsList3D.ItemsSource = null; 
             _FilesList.ItemsSource = null;

            switch (this.PlayerState)
            {
                case PlayerState.LargeVideo:
                    ClearCategoryListContent();                   
                    Storyboard sbShow = TryFindResource("SwitchToLargePlayerTimeline") as Storyboard;
                    sbShow.Begin(this, true);
                    _Player.Visibility = Visibility.Visible;
                    break;
                case PlayerState.LargeTVDVD:
                    // Uses the local-only layout when Orb or Orb TV is disabled but local TV is
                    // not. For example, DisableOrbTV true with DisableLocalTV false takes this
                    // branch, and everything else takes the full layout below.
                    if ((Settings.Default.DisableOrb || Settings.Default.DisableOrbTV) && !Settings.Default.DisableLocalTV)
                    {
                        sbShow = TryFindResource("SwitchToTVDVDLargeLocalOnlyTimeline") as Storyboard;
                        sbShow.Begin(this, true);
                        _Player.Visibility = Visibility.Collapsed;    
                    }
                    else
                    {
                        sbShow = TryFindResource("SwitchToTVDVDLargeTimeline") as Storyboard;
                        sbShow.Begin(this, true);
                        _Player.Visibility = Visibility.Collapsed;    
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets what the browse area shows for the current view. Music, video and photo show either
        /// the 3D list or the flat list, never both, depending on the flat-list button. TV
        /// collapses the media browsing controls, and any other view shows only the flat list.
        /// </summary>
        void SelectCategory()
        {
            switch (_ViewState)
            {
                case ViewState.Music:
                    _FilesList.Style = TryFindResource("ThumbnailFilesListStyle") as Style;
                    _FilesList.ItemTemplate = TryFindResource("ThumbnailDataTemplate") as DataTemplate;
                    _ViewStyles.Visibility = Visibility.Visible;
                    _PhotoViewToggleArea.Visibility = Visibility.Collapsed;
                    _MusicArtistAlbumToggle.Visibility = Visibility.Visible;
                    _ItemsList3DArea.Visibility = (_ShowFlatListBtn.IsChecked == true) ? Visibility.Collapsed : Visibility.Visible;
                    _FilesList.Visibility = (_ShowFlatListBtn.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
                    _MediaControlsArea.Visibility = Visibility.Visible;
                    _BrowseForMediaBtn.Visibility = Visibility.Visible;
                    
                    // With DisableOrb set, the subcategory list is left as it was rather than
                    // collapsed.
                    if (!Settings.Default.DisableOrb)
                    {
                        _SubCategoriesList.Visibility = Visibility.Visible;   
                    }

                    _SubcategoryArea.Visibility = Visibility.Visible;
                    _TVToGoBrowser.Visibility = Visibility.Collapsed;
                    break;
                case ViewState.Video:
                    _FilesList.Style = TryFindResource("ThumbnailFilesListStyle") as Style;
                    _FilesList.ItemTemplate = TryFindResource("ThumbnailDataTemplate") as DataTemplate;
                    _ViewStyles.Visibility = Visibility.Visible;
                    _PhotoViewToggleArea.Visibility = Visibility.Collapsed;
                    _MusicArtistAlbumToggle.Visibility = Visibility.Collapsed;
                    _ItemsList3DArea.Visibility = (_ShowFlatListBtn.IsChecked == true) ? Visibility.Collapsed : Visibility.Visible;
                    _FilesList.Visibility = (_ShowFlatListBtn.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
                    _MediaControlsArea.Visibility = Visibility.Visible;
                    _BrowseForMediaBtn.Visibility = Visibility.Visible;
                    if (!Settings.Default.DisableOrb)
                    {
                        _SubCategoriesList.Visibility = Visibility.Visible;   
                    }
                    _SubcategoryArea.Visibility = Visibility.Visible;
                    _TVToGoBrowser.Visibility = Visibility.Collapsed;
                    break;
                // This branch leaves the photo view toggle area's visibility unchanged.
                case ViewState.Photo:
                    _FilesList.Style = TryFindResource("ThumbnailFilesListStyle") as Style;
                    _FilesList.ItemTemplate = TryFindResource("ThumbnailDataTemplate") as DataTemplate;
                    _ViewStyles.Visibility = Visibility.Visible;
                    _MusicArtistAlbumToggle.Visibility = Visibility.Collapsed;
                    _ItemsList3DArea.Visibility = (_ShowFlatListBtn.IsChecked == true) ? Visibility.Collapsed : Visibility.Visible;
                    _FilesList.Visibility = (_ShowFlatListBtn.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
                    _MediaControlsArea.Visibility = Visibility.Visible;
                    _BrowseForMediaBtn.Visibility = Visibility.Visible;
                    if (!Settings.Default.DisableOrb)
                    {
                        _SubCategoriesList.Visibility = Visibility.Visible;   
                    }
                    _SubcategoryArea.Visibility = Visibility.Visible;
                    _TVToGoBrowser.Visibility = Visibility.Collapsed;
                    break;
                case ViewState.TV:
                    _ViewStyles.Visibility = Visibility.Collapsed;
                    _MusicArtistAlbumToggle.Visibility = Visibility.Collapsed;
                    _ItemsList3DArea.Visibility = Visibility.Collapsed;
                    _FilesList.Visibility = Visibility.Collapsed;
                    _PhotoViewToggleArea.Visibility = Visibility.Collapsed;
                    _MusicArtistAlbumToggle.Visibility = Visibility.Collapsed;
                    _MediaControlsArea.Visibility = Visibility.Collapsed;
                    _BrowseForMediaBtn.Visibility = Visibility.Collapsed;

                    // With only local TV available, the whole subcategory area is hidden. With
                    // only Orb TV, just the list inside it is hidden. Any other mix of settings
                    // shows the area.
                    if (!Settings.Default.DisableLocalTV && (Settings.Default.DisableOrb || Settings.Default.DisableOrbTV))
                    {
                        _SubcategoryArea.Visibility = Visibility.Collapsed;
                    }
                    else if (Settings.Default.DisableLocalTV && !Settings.Default.DisableOrb && !Settings.Default.DisableOrbTV)
                    {
                        _SubCategoriesList.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        _SubcategoryArea.Visibility = Visibility.Visible;
                    }
                    break;
                default:
                    _MusicArtistAlbumToggle.Visibility = Visibility.Collapsed;
                    _PhotoViewToggleArea.Visibility = Visibility.Collapsed;
                    _ViewStyles.Visibility = Visibility.Collapsed;
                    _ItemsList3DArea.Visibility = Visibility.Collapsed;
                    _FilesList.Visibility = Visibility.Visible;
                    _TVToGoBrowser.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Used as a filter predicate. An item that is not a Task is always accepted, and a Task is
        /// accepted only when its CategoryKey equals the key of the selected category, which must
        /// then be a Category.
        /// </summary>
        private Boolean FilterWebsites(Object sender)
        {
            Boolean accepted = true;

            Task task = sender as Task;
            Category curCategory = _CategoriesList.SelectedItem as Category;
            if (task != null)
            {
                if (task.CategoryKey == curCategory.Key)
                    accepted = true;
                else
                    accepted = false;
            }
            return accepted;
        }
        #region Searching

        // whenever the ViewState changes we need to see what search collection we should show.
        // be it our local music, or our online music or something else.
        private ListCollectionView GetCurrentCollectionView()
        {
            ListCollectionView collectionView = null;

            // If the UserOpenedItems is set, always use that.
            if (_UserOpenedItemsView != null)
            {
                collectionView = _UserOpenedItemsView;
            }
            else
            {
                // Sub-view combinations not listed here, such as Music with Removable or any other
                // view state, leave the result null.
                switch (_ViewState)
                {
                    case ViewState.Music:
                        switch (_SubViewState)
                        {
                            case SubViewState.Local:
                                collectionView = _MusicView;
                                break;
                            case SubViewState.Orb:
                                collectionView = _OrbMusicView;
                                break;
                        }
                        break;
                    case ViewState.Photo:
                        switch (_SubViewState)
                        {
                            case SubViewState.Local:
                            case SubViewState.Removable:
                                collectionView = _PhotoView;
                                break;
                            case SubViewState.Orb:
                                collectionView = _OrbPhotoView;
                                break;
                        }
                        break;
                    case ViewState.Video:
                        switch (_SubViewState)
                        {
                            case SubViewState.Local:
                                collectionView = _VideoView;
                                break;
                            case SubViewState.Orb:
                                collectionView = _OrbVideoView;
                                break;
                            case SubViewState.RecordedTV:
                                collectionView = _RecordedTVView;
                                break;
                        }
                        break;
                }
            }

            // The track filter is attached only when the view has none, so an existing filter is
            // never replaced and a null view is returned unchanged.
            if (collectionView != null &&
                collectionView.Filter == null)
            {
                collectionView.Filter = new Predicate<Object>( this.FilterTracks );
            }

            return collectionView;
        }

        /// <summary>
        /// Runs a search database query for the current view and replaces the matching collection
        /// view field, so any filter set on the old view is not carried over. View states not
        /// listed run no query.
        /// </summary>
        private void QueryDB()
        {
            BitmapImage bitmap;
            FileItems items;

            switch (_ViewState)
            {
                case ViewState.Music:
                    // The icon is loaded from the application's own resources through a pack URI
                    // and handed to the query along with the configured file extensions.
                    bitmap = new BitmapImage(new Uri("pack://application:,,,/Resources/MusicFileIcon.png"));
                    items = _SearchDB.Query(new QueryOptions(FindKind.Audio, bitmap, 100, QueryFlags.And, Settings.Default.MusicFileExts));
                    _MusicView = new ListCollectionView(items);
                    break;

                case ViewState.Video:
                    bitmap = new BitmapImage(new Uri("pack://application:,,,/Resources/VideoFileIcon.png"));
                    // Any video sub-view other than Local, Orb included, queries recorded TV and
                    // refreshes _RecordedTVView.
                    if (_SubViewState == SubViewState.Local)
                    {
                        items = _SearchDB.Query(new QueryOptions(FindKind.Video, bitmap, 100, QueryFlags.And, Settings.Default.VideoFileExts));
                        _VideoView = new ListCollectionView(items);
                    }
                    else
                    {
                        items = _SearchDB.Query(new QueryOptions(FindKind.RecordedTV, bitmap, 100, QueryFlags.And, Settings.Default.VideoFileExts));
                        _RecordedTVView = new ListCollectionView(items);
                    }
                    break;

                case ViewState.Photo:
                    bitmap = new BitmapImage(new Uri("pack://application:,,,/Resources/PhotoFileIcon.png"));
                    // Removable drives and the local index both fill the same _PhotoView field, so
                    // whichever was queried last is what the photo view shows.
                    if (_SubViewState == SubViewState.Removable)
                    {
                        items = _SearchDB.QueryRemovableDrives(new QueryOptions(FindKind.Photo, bitmap, 96, QueryFlags.And, Settings.Default.PhotoFileExts));
                        _PhotoView = new ListCollectionView(items);
                    }
                    else
                    {
                        items = _SearchDB.Query(new QueryOptions(FindKind.Photo, bitmap, 96, QueryFlags.And, Settings.Default.PhotoFileExts));
                        _PhotoView = new ListCollectionView(items);
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Both accessors are Synchronized, so adding or removing a handler takes a lock on this
        /// window instance.
        /// </summary>
        public event UpdateCheckFinishedHandler UpdateCheckFinished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _UpdateCheckFinished += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _UpdateCheckFinished -= value;
            }
        }

        /// <summary>
        /// Uses the large player frame's visibility rather than PlayerState, so it reports false
        /// whenever that frame is not rendered, including while the window itself is hidden.
        /// </summary>
        private Boolean IsPlayingLarge()
        {
            return _LargeMediaPlayerFrame.IsVisible;
        }
    }
}
