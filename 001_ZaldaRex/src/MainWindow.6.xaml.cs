using System;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace ZaldaRex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Top-level view the window is showing; None means no view is selected yet.
        /// </summary>
        private enum ViewState {None, Photo, Video, Music, Web, TV, Home};
        /// <summary>
        /// Source of the items in the current view. Local is the indexed files on this PC, Orb is
        /// the remote sharing service, and Removable is attached drives.
        /// </summary>
        private enum SubViewState {None, Local, Orb, RecordedTV, TVToGo, Removable};
        /// <summary>
        /// Positions in the category list, in the order of MainCategories.
        /// </summary>
        private enum MainTab {Home, Web, Photos, Music, Video, TV};
        /// <summary>
        /// Position of the Orb entry in the sub-category list of the Photo and the Video view.
        /// </summary>
        private enum DiscoverSubTab {Photos = 1, Video = 2};

        #region -   Named layout elements   -

        /// <summary>
        /// Fields for the named elements of the XAML layout. Renaming one without changing the
        /// x:Name in the markup breaks the link between them.
        /// </summary>
        internal MainWindow Window;
        internal BeginStoryboard NavigatedWebTimeline_BeginStoryboard;
        internal BeginStoryboard NavigatingWebTimeline_BeginStoryboard;
        internal BeginStoryboard MediaPlayedTimeline_BeginStoryboard;
        internal BeginStoryboard MediaPausedTimeline_BeginStoryboard;
        internal BeginStoryboard MediaStoppedTimeline_BeginStoryboard;
        internal BeginStoryboard SwitchToFullScreenTimeline_BeginStoryboard;
        internal BeginStoryboard SwitchToNormalScreenTimeline_BeginStoryboard;
        internal Grid LayoutRoot;
        internal ColumnDefinition columnDefinition;
        internal Grid _Background;
        internal Grid _BackgroundTop;
        internal System.Windows.Shapes.Rectangle rectangle1;
        internal Image _MusicIcon;
        internal Image _LANLETRALogo;
        internal Image _MusicIconReflection;
        internal Image _LANLETRALogoReflection;
        internal Grid _RightControls;
        internal Grid _SmallMediaPlayerFrame;
        internal StackPanel _MediaPlayerControls;
        internal Border _SongTitleBorder;
        internal TextBlock _SongTitle;
        internal TextBlock _CurrentTime;
        /// <summary>
        /// The small player and the large player each have their own playback slider, volume slider
        /// and transport buttons. A change to one set usually has to be made to the other as well.
        /// </summary>
        internal Ixdalio.WPF.Windows.Controls.ScrubSlider _PlaybackSlider;
        internal Button _BackToLargeVideoBtn;
        internal ToggleButton _MuteVolumeToggle;
        internal Ixdalio.WPF.Windows.Controls.ScrubSlider _VolumeSlider;
        internal Button _PlayBtn;
        internal Button _PauseBtn;
        internal Button _StopBtn;
        internal Button _PrevBtn;
        internal Button _NextBtn;
        internal Grid _SidebarArea;
        internal ContentControl _SidebarContent;
        internal Expander _SupportExpander;
        internal Button _HelpBtn;
        internal Button _OnlineSupportBtn;
        internal Button _AboutBtn;
        internal Expander _ExperienceAMDLIVEExpander;
        internal ListBox _MediaWebsites;
        internal Grid _ContentArea;
        internal Ixdalio.WPF.Windows.Controls.WebBrowserFrame _TVToGoBrowser;
        internal Grid _HomeViewer;
        internal TextBlock _HomeWelcomeText;
        internal Grid _HomeContent;
        internal Button _HomeWebBtn;
        internal Button _HomePhotoBtn;
        internal Button _HomeMusicBtn;
        internal Button _HomeVideoBtn;
        internal System.Windows.Shapes.Path _HomeTVIcon;
        internal Button _HomeTVBtn;
        internal System.Windows.Shapes.Path _HomeAddMediaIcon;
        internal Button _HomeAddMediaBtn;
        internal Canvas _HomeUpToDateIcon;
        internal TextBlock _HomeUpToDateText;
        internal Canvas _HomeNeedUpdateIcon;
        internal Button _HomeUpdateBtn;
        internal Grid _WebViewer;
        internal Ixdalio.WPF.Windows.Controls.IEHostFrame _WebBrowser;
        internal Ixdalio.WPF.Windows.Controls.HwndHostSnapshotImage _WebSnapshot;
        internal Border _WebControls;
        internal Grid _BrowserControls;
        internal Button _AddWebFavoriteBtn;
        internal Button _GoWebHomeBtn;
        internal Button _ShowWebSettingsBtn;
        internal Button _BackBtn;
        internal Button _ForwardBtn;
        internal Ixdalio.WPF.Windows.Controls.SelectAllOnFocusTextBox _AddressEditBox;
        internal Grid _WebIcon;
        internal Grid _BusyWeb;
        internal Image _IEIcon;
        internal Button _GoBtn;
        internal Button _StopWebBtn;
        internal Ixdalio.WPF.Windows.Controls.InfoTextBox _SearchWebTextbox;
        internal Button _SearchWebBtn;
        internal Border _WebStatusBar;
        internal TextBlock _WebStatusText;
        internal Image _WebSecureImg;
        internal ComboBox _WebZoomComboBox;
        internal Expander _WebFavorites;
        internal Border Border1;
        internal Button _CloseFavoritesBtn;
        internal TreeView _IEFavTreeView;
        internal Grid _LargeMediaPlayerFrame;
        internal Border border;
        internal Button _LargePlayerBackBtn;
        internal TextBlock _VideoNameText;
        internal ToggleButton _SwitchFullscreenBtn;
        internal Button _BackToSmallBtn;
        internal Grid _LargePlayerArea;
        internal Grid _LargePluginArea;
        internal Border _CategoryContent;
        internal Grid _OnlineWebsites;
        internal Grid _MediaContent;
        internal ListBox _FilesList;
        internal Grid _ItemsList3DArea;
        internal Ixdalio.WPF.Windows.Controls.ArcList3D _ItemsList3D;
        internal PerspectiveCamera _ArcListCamera;
        internal TextBlock _TitleText3D;
        internal TextBlock _DescriptionText3D;
        internal ScrollBar _3DListScroller;
        internal StackPanel _ViewStyles;
        internal RadioButton _ShowFlatListBtn;
        internal RadioButton _ShowCoverFlowBtn;
        internal StackPanel _MediaControlsArea;
        internal Button _FolderBackBtn;
        internal StackPanel _PhotoViewToggleArea;
        internal RadioButton _GroupByDirectoryBtn;
        internal RadioButton _GroupByDateBtn;
        internal RadioButton _ShowAllPhotosBtn;
        internal StackPanel _MusicArtistAlbumToggle;
        internal RadioButton _ShowArtistBtn;
        internal RadioButton _ShowAlbumBtn;
        internal Ixdalio.WPF.Windows.Controls.InfoTextBox _SearchText;
        internal Grid _OrbLoginArea;
        internal Button _LoginOrbBtn;
        internal Ixdalio.WPF.Windows.Controls.SelectAllOnFocusTextBox _OrbUsernameTextBox;
        internal Button _OrbWhatsThis;
        internal PasswordBox _OrbPasswordTextBox;
        internal CheckBox _RememeberMeChkbox;
        internal CheckBox _AutoLoginChkbox;
        internal TextBlock _BadLogin;
        internal StackPanel _OrbDownError;
        internal Button _OrbRetryQueryBtn;
        internal Border _LoadingStatusArea;
        internal Border _Loading;
        internal StackPanel _LoadingItems;
        internal System.Windows.Shapes.Path _InitiallyVisibleLoading;
        internal System.Windows.Shapes.Path _InitiallyOffscreenLoading;
        internal TextBlock _LoadingText;
        internal TextBlock _IndexerNotRunningText;
        internal TextBlock _NoItemsToDisplayText3DList;
        internal TextBlock _NoItemsToDisplayText;
        internal Grid _SubcategoryArea;
        internal Button _LogIntoOrbBtn;
        internal TextBlock _LoginIntoOrbText;
        internal ListBox _SubCategoriesList;
        internal Button _BrowseForMediaBtn;
        internal Button _LogoutOrbBtn;
        internal Grid _NoConnectionToOrb;
        internal Border _PhotoViewer;
        internal PictureContentControl _ImageContentCtrl;
        internal Button _PhotoViewerBackBtn;
        internal Button _PreviousPhotoBtn;
        internal Button _NextPhotoBtn;
        internal TextBlock _FileNameText;
        internal TextBlock _ImageLoadErrorText;
        internal TrackListingCtrl _TrackListing;
        internal Grid _TopControls;
        internal ListBox _CategoriesList;
        internal Button _SettingsBtn;
        internal ContentGridSplitter gridSplitter;
        internal Grid _MediaPlayer;
        /// <summary>
        /// Windows Media Player host. It plays the ASX playlist file that OrbItem writes for remote
        /// streams.
        /// </summary>
        internal Ixdalio.WPF.Windows.Controls.MediaPlayerHost _Player;
        internal TVViewerCtrl _TVArea;
        internal TextBlock _PlayerErrorText;
        internal Border _BufferingStatusArea;
        internal Border _Buffering;
        internal StackPanel _BufferingItems;
        internal System.Windows.Shapes.Path _InitiallyVisible;
        internal System.Windows.Shapes.Path _InitiallyOffscreen;
        internal TextBlock _BufferingText;
        internal Border _LargeMediaPlayerControls;
        /// <summary>
        /// Large-player copies of the small player's time text, mute toggle and volume slider. They
        /// are separate controls, so they do not stay in sync by themselves.
        /// </summary>
        internal TextBlock _CurrentTime1;
        internal Ixdalio.WPF.Windows.Controls.ScrubSlider _LargePlaybackSlider;
        internal ToggleButton _MuteVolumeToggle1;
        internal Ixdalio.WPF.Windows.Controls.ScrubSlider _VolumeSlider1;
        internal Button _LargePlayBtn;
        internal Button _LargePauseBtn;
        internal Button _LargeStopBtn;
        internal Button _LargePrevBtn;
        internal Button _LargeNextBtn;

        #endregion

        /// <summary>
        /// Extra event wiring runs after base initialisation, so the named elements from the layout
        /// are already assigned by this point.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The field stays null if the layout does not create this element. The check prevents
            // a NullReferenceException during startup.
            if (_BackToSmallBtn != null)
            {
                _BackToSmallBtn.Click += new RoutedEventHandler(_BackToSmallBtn_Click);
            }
        }
    }
}
