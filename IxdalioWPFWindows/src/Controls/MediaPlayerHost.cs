/*
 * Hosts the Windows Media Player ActiveX control in WPF through a Windows Forms panel, and exposes
 * it as WPF properties and bubbling routed events. Setting Source builds a media item, optionally
 * copies its tag fields into read-only properties, assigns it and starts playback; a null Source
 * closes the player instead. The player's callbacks for opening, buffering, errors, double-clicks,
 * mouse moves and end of media become routed events. PlayState changes made by this class go
 * through SetPlayState, which also raises the matching played, paused or stopped event. A 500 ms
 * timer polls the player position into CurrentSeconds while playing, and Volume and IsMuted are
 * pushed into the player's settings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using AxWMPLib;
using Ixdalio.WPF.Win32;
using WMPLib;

namespace Ixdalio.WPF.Windows.Controls
{
    /// <summary>
    /// The ActiveX player is created only outside design mode, so in the designer _WMPCtl stays
    /// null and only members that check for that, such as MeasureOverride, can run there.
    /// </summary>
    public class MediaPlayerHost : WindowsFormsHost
    {
        // Events
        public static readonly RoutedEvent BufferingEndedEvent =
            EventManager.RegisterRoutedEvent("BufferingEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent BufferingStartedEvent =
                                EventManager.RegisterRoutedEvent("BufferingStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent MediaEndedEvent =
            EventManager.RegisterRoutedEvent("MediaEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        /// <summary>
        /// MediaFailed uses its own delegate so handlers receive MediaFailedRoutedEventArgs, which
        /// carries the exception built from the player's error.
        /// </summary>
        public static readonly RoutedEvent MediaFailedEvent =
            EventManager.RegisterRoutedEvent("MediaFailed", RoutingStrategy.Bubble, typeof(RoutedMediaFailedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent MediaOpenedEvent =
            EventManager.RegisterRoutedEvent("MediaOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent MediaPlayedEvent =
            EventManager.RegisterRoutedEvent("MediaPlayed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent MediaPausedEvent =
            EventManager.RegisterRoutedEvent("MediaPaused", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent MediaStoppedEvent =
            EventManager.RegisterRoutedEvent("MediaStopped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent AudioMediaOpenedEvent =
            EventManager.RegisterRoutedEvent("AudioMediaOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent VideoMediaOpenedEvent =
            EventManager.RegisterRoutedEvent("VideoMediaOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent MouseDoubleClickedEvent =
            EventManager.RegisterRoutedEvent("MouseDoubleClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

        public static readonly RoutedEvent WMPMouseMoveEvent =
            EventManager.RegisterRoutedEvent("WMPMouseMove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaPlayerHost));

       
        // DependencyProperties

        internal static readonly DependencyPropertyKey TotalSecondsPropertyKey =
            DependencyProperty.RegisterReadOnly("TotalSeconds", typeof(double), typeof(MediaPlayerHost), new PropertyMetadata((double)0));

        /// <summary>
        /// The read-only properties are set only through their internal keys by the private Set
        /// methods below, while the public getters read the key's DependencyProperty.
        /// </summary>
        internal static readonly DependencyPropertyKey CurrentSecondsPropertyKey =
            DependencyProperty.RegisterReadOnly("CurrentSeconds", typeof(double), typeof(MediaPlayerHost), new PropertyMetadata(0.0));

        internal static readonly DependencyPropertyKey TitlePropertyKey =
            DependencyProperty.RegisterReadOnly("Title", typeof(string), typeof(MediaPlayerHost), new PropertyMetadata(null)); 

        internal static readonly DependencyPropertyKey DescriptionPropertyKey =
            DependencyProperty.RegisterReadOnly("Description", typeof(string), typeof(MediaPlayerHost), new PropertyMetadata(null));

        internal static readonly DependencyPropertyKey ArtistPropertyKey =
            DependencyProperty.RegisterReadOnly("Artist", typeof(string), typeof(MediaPlayerHost), new PropertyMetadata(null));

        internal static readonly DependencyPropertyKey AlbumTitlePropertyKey =
            DependencyProperty.RegisterReadOnly("AlbumTitle", typeof(string), typeof(MediaPlayerHost), new PropertyMetadata(null));

        internal static readonly DependencyPropertyKey PlayStatePropertyKey =
            DependencyProperty.RegisterReadOnly("PlayState", typeof(PlayState), typeof(MediaPlayerHost), new PropertyMetadata(PlayState.NoMedia));

        /// <summary>
        /// Checked only when Source changes, so toggling it later does not refresh or clear the tag
        /// properties of the current media.
        /// </summary>
        public static readonly DependencyProperty ReadTagInfoProperty =
            DependencyProperty.Register("ReadTagInfo", typeof(bool), typeof(MediaPlayerHost), new PropertyMetadata(true));

        /// <summary>
        /// Changing Source opens and plays the new media at once; setting it to null closes the
        /// player.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(MediaPlayerHost), new PropertyMetadata(null, OnSourceChanged));
                                    
        /// <summary>
        /// Volume runs from 0 to 1 and is scaled to the player's 0 to 100 integer, so 0.5 becomes
        /// 50 and 0.333 truncates to 33. The change callback runs only when the value changes, not
        /// for the default.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume", typeof(double), typeof(MediaPlayerHost), new PropertyMetadata(0.5, OnVolumeChanged));

        /// <summary>
        /// Applied to the player when changed after initialization, and applied again each time
        /// media opens.
        /// </summary>
        public static readonly DependencyProperty IsMutedProperty =
            DependencyProperty.Register("IsMuted", typeof(bool), typeof(MediaPlayerHost), new PropertyMetadata(false, OnIsMutedChanged));

        /// <summary>
        /// Delegate type for MediaFailed, taking the failure args that carry the exception.
        /// </summary>
        public delegate void RoutedMediaFailedEventHandler(object sender, MediaFailedRoutedEventArgs e);

      
        // Non Depednency Fields

        private DispatcherTimer _PlaybackTimer;
        /// <summary>
        /// Read and cleared by HandleOpen; when true, newly opened media is paused once.
        /// </summary>
        private bool _PauseOnOpen;
        /// <summary>
        /// Mirrors the player's last Buffering callback, so a Source change can close an open
        /// BufferingStarted with BufferingEnded.
        /// </summary>
        private bool _Buffering;
        /// <summary>
        /// Stays null in design mode.
        /// </summary>
        private AxWindowsMediaPlayer _WMPCtl = null;
       
        public MediaPlayerHost()
        {
            // The ActiveX control cannot be created in the designer, so the whole player setup is
            // skipped there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(MediaPlayerHost));

                // The black panel fills the host and shows around the video when stretchToFit
                // keeps the aspect ratio.
                Panel player = new Panel();
                player.Dock = System.Windows.Forms.DockStyle.Fill;
               
                player.BackColor = System.Drawing.Color.Black;
                CreateWMPCtrl(resources, player);
                // With no built-in UI and the control's own input disabled, the host is driven
                // only through this class's methods and properties.
                _WMPCtl.uiMode = "none";
                _WMPCtl.stretchToFit = true;
                _WMPCtl.Ctlenabled = false;
                // With autoStart off, assigning currentMedia in OnSourceChanged does not start
                // playback; Play is called explicitly after it.
                _WMPCtl.settings.autoStart = false;
                _WMPCtl.Dock = System.Windows.Forms.DockStyle.Fill;
                
                _WMPCtl.Buffering += new _WMPOCXEvents_BufferingEventHandler(_WMPCtl_Buffering);
                _WMPCtl.OpenStateChange += new _WMPOCXEvents_OpenStateChangeEventHandler(_WMPCtl_OpenStateChange);
                _WMPCtl.PlayStateChange += new _WMPOCXEvents_PlayStateChangeEventHandler(_WMPCtl_PlayStateChange);
                _WMPCtl.MediaError += new _WMPOCXEvents_MediaErrorEventHandler(_WMPCtl_MediaError);
                _WMPCtl.DoubleClickEvent += new _WMPOCXEvents_DoubleClickEventHandler(_WMPCtl_DoubleClickEvent);
                _WMPCtl.MouseMoveEvent += new _WMPOCXEvents_MouseMoveEventHandler(_WMPCtl_MouseMoveEvent);

                // The panel, not the player, is the host's child, so the player fills the panel.
                Child = player;
            }

            // Created in design mode too, so Play, Stop and Close can reach it.
            _PlaybackTimer = new DispatcherTimer();
            // Every 500 ms while playing, the tick copies the player position into CurrentSeconds.
            _PlaybackTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _PlaybackTimer.Tick += new EventHandler(_PlaybackTimer_Tick);
        }

        /// <summary>
        /// Turns the player's mouse moves into the bubbling WMPMouseMove event; the coordinates in
        /// the args are not passed on.
        /// </summary>
        private void _WMPCtl_MouseMoveEvent(object sender, _WMPOCXEvents_MouseMoveEvent e)
        {
            RaiseEvent(new RoutedEventArgs(MediaPlayerHost.WMPMouseMoveEvent, this));
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size s = base.MeasureOverride(constraint);

            // Only an unbounded height with a bounded width is resolved from the video's aspect
            // ratio. Example: 640x360 source in 1280 wide gives 360 * (1280 / 640) = 720 high.
            // In the designer there is no player, so the base size stands.
            if (_WMPCtl != null && _WMPCtl.currentMedia != null)
            {
                if (double.IsInfinity(constraint.Height))
                {
                    if (!double.IsInfinity(constraint.Width))
                    {
                        Size mediaSize = new Size(_WMPCtl.currentMedia.imageSourceWidth, _WMPCtl.currentMedia.imageSourceHeight);
                        // Audio-only media reports zero width and height, so the base height is
                        // kept instead of dividing by zero.
                        if (mediaSize.Width > 0 && mediaSize.Height > 0)
                        {
                            s.Height = mediaSize.Height * (constraint.Width / mediaSize.Width);
                        }
                    }
                }
            }

            return s;
        }

        /// <summary>
        /// Forwards the player's double-click as a MouseDoubleClicked routed event with no click
        /// details.
        /// </summary>
        void _WMPCtl_DoubleClickEvent(object sender, _WMPOCXEvents_DoubleClickEvent e)
        {
            RaiseEvent(new RoutedEventArgs(MediaPlayerHost.MouseDoubleClickedEvent, this));
        }

        /// <summary>
        /// Stops polling and sets Stopped first, so MediaStopped is raised before MediaFailed, and
        /// the error is logged only after the handlers have run.
        /// </summary>
        void _WMPCtl_MediaError(object sender, _WMPOCXEvents_MediaErrorEvent e)
        {
            IWMPMedia2 media2 = e.pMediaObject as IWMPMedia2;

            Exception ex = new Exception(string.Format("Media Error: {0}, error code = {1}",
                        media2.Error.errorDescription, media2.Error.errorCode));

            _PlaybackTimer.Stop();
            SetPlayState(PlayState.Stopped);

            RaiseEvent(new MediaFailedRoutedEventArgs(MediaPlayerHost.MediaFailedEvent, ex, this));
            LogFile.LogLine("MediaPlayerHost::MediaFailed", "", ex);
        }

        /// <summary>
        /// Only the player's end of media is acted on; other state changes the player reports leave
        /// PlayState as this class last set it.
        /// </summary>
        void _WMPCtl_PlayStateChange(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
        {
            WMPPlayState state = (WMPPlayState)e.newState;

            // MediaEnded is raised from a short timer; 10 mS seems to be a number that consistently worked.

            switch (state)
            {
                case WMPPlayState.wmppsMediaEnded:
                    // The last polled position and the total are logged to compare where playback
                    // stopped with the media length.
                    double seconds = CurrentSeconds;
                    double total = TotalSeconds;

                    LogFile.LogLine("MediaPlayerHost::_WMPCtl_PlayStateChange", string.Format("CurrentSeconds = {0}, TotalSeconds = {1}", seconds, total));

                    // A new one-shot timer runs for each end of media, and its Tag carries the
                    // routed event to raise. The state reset and MediaEnded happen on a later
                    // dispatcher tick, after this callback has returned.
                    DispatcherTimer tmr = new DispatcherTimer();
                    tmr.Tick += new EventHandler(tmr_Tick);
                    tmr.Interval = TimeSpan.FromSeconds(0.01);
                    LogFile.LogLine("MediaPlayerHost::_WMPCtl_PlayStateChange", "Sending the MediaEnded event");
                    tmr.Tag = MediaEndedEvent;
                    tmr.Start();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stopping the sender at once makes the timer fire only once. The play state is set to
        /// Stopped, which raises MediaStopped, before the event from Tag is raised, and
        /// CurrentSeconds is refreshed from the player's final position.
        /// </summary>
        void tmr_Tick(object sender, EventArgs e)
        {
            DispatcherTimer tmr = sender as DispatcherTimer;
            tmr.Stop();
            _PlaybackTimer.Stop();
            SetPlayState(PlayState.Stopped);
            SetCurrentSeconds(this.Position.TotalSeconds);

            RaiseEvent(new RoutedEventArgs(tmr.Tag as RoutedEvent, this));
        }

        /// <summary>
        /// Only the media-open state is handled; earlier open stages are ignored.
        /// </summary>
        void _WMPCtl_OpenStateChange(object sender, _WMPOCXEvents_OpenStateChangeEvent e)
        {
            WMPOpenState newState = (WMPOpenState)e.newState;

            switch (newState)
            {
                case WMPOpenState.wmposMediaOpen:
                    HandleOpen();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Runs each time the player reports media open. IsMuted is reapplied here because
        /// OnIsMutedChanged skips the player before the host is initialized.
        /// </summary>
        void HandleOpen()
        {
            _WMPCtl.settings.mute = this.IsMuted;

            SetCurrentSeconds(this.Position.TotalSeconds);

            if (this.NaturalDuration.HasTimeSpan)
            {
                SetTotalSeconds(this.NaturalDuration.TimeSpan.TotalSeconds);
            }

            // MediaOpened is always raised first, then exactly one of VideoMediaOpened or
            // AudioMediaOpened, chosen by HasVideo.
            RaiseEvent(new RoutedEventArgs(MediaPlayerHost.MediaOpenedEvent, this));

            if (this.HasVideo)
            {
                RaiseEvent(new RoutedEventArgs(MediaPlayerHost.VideoMediaOpenedEvent, this));
            }
            else
            {
                RaiseEvent(new RoutedEventArgs(MediaPlayerHost.AudioMediaOpenedEvent, this));
            }

            if (this._PauseOnOpen)
            {
                Pause();
                _PauseOnOpen = false;
            }

            // The video size is now known, so MeasureOverride is run again to size the height from
            // the aspect ratio.
            InvalidateMeasure();
        }

        /// <summary>
        /// The player reports buffering start and end through one callback, and its start flag
        /// decides which routed event is raised.
        /// </summary>
        void _WMPCtl_Buffering(object sender, _WMPOCXEvents_BufferingEvent e)
        {
            _Buffering = e.start;
            if (e.start)
            {
                RaiseEvent(new RoutedEventArgs(MediaPlayerHost.BufferingStartedEvent, this));
            }
            else
            {
                RaiseEvent(new RoutedEventArgs(MediaPlayerHost.BufferingEndedEvent, this));
            }
        }

        /// <summary>
        /// Builds the ActiveX player from its resource state inside BeginInit/EndInit. Failures are
        /// logged and rethrown, so the constructor fails with the player's own error.
        /// </summary>
        private void CreateWMPCtrl(ComponentResourceManager resources, Panel parentPanel)
        {
            // try to hunt down any
            // SEH Exception
            // See: http://msdn.microsoft.com/en-us/library/6dekhbbc(v=VS.90).aspx        

            // See: http://stackoverflow.com/questions/2290090/getting-a-seh-exception-instead-of-enteringcriticalsection-exception-during-page
            try
            {
                // BeginInit and EndInit bracket the OcxState assignment and the move into the
                // panel, so the control is fully set up before it is created.
                this._WMPCtl = new AxWindowsMediaPlayer();
                _WMPCtl.BeginInit();
                // Restores the control's stored state from the class resources under the
                // "_WMP.OcxState" key.
                this._WMPCtl.OcxState = (AxHost.State)resources.GetObject("_WMP.OcxState");
                this._WMPCtl.Dock = DockStyle.Fill;
                parentPanel.Controls.Add(this._WMPCtl);

                _WMPCtl.EndInit();
            }
            catch (Exception ex)
            {
                // The catch logs the failure and then rethrows it unchanged.
                LogFile.LogLine("MSVidCtrlHost::CreateAndSetupMSVidCtl", "threw an exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Raises MediaPlayed through SetPlayState and starts polling the position, whether or not
        /// media has been assigned.
        /// </summary>
        public void Play()
        {
            _WMPCtl.Ctlcontrols.play();
            SetPlayState(PlayState.Playing);
            _PlaybackTimer.Start();
        }

        /// <summary>
        /// Always raises MediaStopped through the NoMedia state, even when nothing was playing.
        /// </summary>
        public void Close()
        {
            LogFile.LogLine("MediaPlayerHost::Close");
            _WMPCtl.close();
            _PlaybackTimer.Stop();
            SetPlayState(PlayState.NoMedia);
        }

        /// <summary>
        /// Pausing is ignored unless this class last set Playing, so a second call raises no event.
        /// </summary>
        public void Pause()
        {
            if (PlayState == PlayState.Playing)
            {
                _WMPCtl.Ctlcontrols.pause();
                SetPlayState(PlayState.Pausing);
            }
        }

        /// <summary>
        /// Does nothing unless playing or paused. MediaStopped is raised before the player is
        /// actually stopped and before CurrentSeconds is reset to 0.
        /// </summary>
        public void Stop()
        {
            if (PlayState == PlayState.Pausing || PlayState == PlayState.Playing)
            {
                LogFile.LogLine("MediaPlayerHost::Close");
                SetPlayState(PlayState.Stopped);
                _WMPCtl.Ctlcontrols.stop();
                SetCurrentSeconds(0);
                _PlaybackTimer.Stop();
            }
        }

        /// <summary>
        /// The player keeps its position in seconds as a double, so it is converted to and from
        /// TimeSpan. For example, 90.5 becomes 00:01:30.5.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                return TimeSpan.FromSeconds(_WMPCtl.Ctlcontrols.currentPosition);
            }
            set
            {
                _WMPCtl.Ctlcontrols.currentPosition = value.TotalSeconds;
            }
        }

        /// <summary>
        /// Built from the current media's duration in seconds.
        /// </summary>
        public Duration NaturalDuration
        {
            get
            {
                return new Duration(TimeSpan.FromSeconds(_WMPCtl.currentMedia.duration));
            }
        }

        /// <summary>
        /// True exactly when the media has no video height attribute, so it is always the inverse
        /// of HasVideo.
        /// </summary>
        public bool HasAudio
        {
            get
            {
                string Height = _WMPCtl.currentMedia.getItemInfo("WM/VideoHeight");
                return (string.IsNullOrEmpty(Height));
            }
        }

        /// <summary>
        /// Video is detected by a non-empty WM/VideoHeight attribute on the current media.
        /// </summary>
        public bool HasVideo
        {
            get
            {
                string Height = _WMPCtl.currentMedia.getItemInfo("WM/VideoHeight");
                return (!string.IsNullOrEmpty(Height));
            }
        }

       
        // Routed Events

        public event RoutedEventHandler BufferingEnded
        {
            add { AddHandler(MediaPlayerHost.BufferingEndedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.BufferingEndedEvent, value); }
        }

        public event RoutedEventHandler BufferingStarted
        {
            add { AddHandler(MediaPlayerHost.BufferingStartedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.BufferingStartedEvent, value); }
        }

        public event RoutedEventHandler MediaEnded
        {
            add { AddHandler(MediaPlayerHost.MediaEndedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.MediaEndedEvent, value); }
        }

        public event RoutedMediaFailedEventHandler MediaFailed
        {
            add { AddHandler(MediaPlayerHost.MediaFailedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.MediaFailedEvent, value); }
        }

        public event RoutedEventHandler MediaOpened
        {
            add { AddHandler(MediaPlayerHost.MediaOpenedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.MediaOpenedEvent, value); }
        }

        public event RoutedEventHandler MediaPlayed
        {
            add { AddHandler(MediaPlayerHost.MediaPlayedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.MediaPlayedEvent, value); }
        }

        public event RoutedEventHandler MediaPaused
        {
            add { AddHandler(MediaPlayerHost.MediaPausedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.MediaPausedEvent, value); }
        }

        public event RoutedEventHandler MediaStopped
        {
            add { AddHandler(MediaPlayerHost.MediaStoppedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.MediaStoppedEvent, value); }
        }

        public event RoutedEventHandler AudioMediaOpened 
        {
            add { AddHandler(MediaPlayerHost.AudioMediaOpenedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.AudioMediaOpenedEvent, value); }
        }

        public event RoutedEventHandler VideoMediaOpened
        {
            add { AddHandler(MediaPlayerHost.VideoMediaOpenedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.VideoMediaOpenedEvent, value); }
        }

        public event RoutedEventHandler MouseDoubleClicked
        {
            add { AddHandler(MediaPlayerHost.MouseDoubleClickedEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.MouseDoubleClickedEvent, value); }
        }

        public event RoutedEventHandler WMPMouseMove
        {
            add { AddHandler(MediaPlayerHost.WMPMouseMoveEvent, value); }
            remove { RemoveHandler(MediaPlayerHost.WMPMouseMoveEvent, value); }
        }

        /// <summary>
        /// Set when media opens, from the player's reported duration.
        /// </summary>
        public double TotalSeconds
        {
            get { return (double)GetValue(MediaPlayerHost.TotalSecondsPropertyKey.DependencyProperty); }
        }

        private void SetTotalSeconds(double seconds)
        {
            this.SetValue(TotalSecondsPropertyKey, seconds);
        }

        /// <summary>
        /// Updated by the playback timer, on open, on end of media, and reset to 0 by Stop.
        /// </summary>
        public double CurrentSeconds
        {
            get { return (double)GetValue(MediaPlayerHost.CurrentSecondsPropertyKey.DependencyProperty); }
        }

        private void SetCurrentSeconds(double seconds)
        {
            this.SetValue(CurrentSecondsPropertyKey, seconds);
        }

        public string Title
        {
            get { return (string)GetValue(MediaPlayerHost.TitlePropertyKey.DependencyProperty); }
        }

        private void SetTitle(string title)
        {
            this.SetValue(TitlePropertyKey, title);
        }

        public string Description
        {
            get { return (string)GetValue(MediaPlayerHost.DescriptionPropertyKey.DependencyProperty); }
        }

        private void SetDescription(string description)
        {
            this.SetValue(DescriptionPropertyKey, description);
        }

        public string Artist
        {
            get { return (string)GetValue(MediaPlayerHost.ArtistPropertyKey.DependencyProperty); }
        }

        private void SetArtist(string artist)
        {
            this.SetValue(ArtistPropertyKey, artist);
        }

        public string AlbumTitle
        {
            get { return (string)GetValue(MediaPlayerHost.AlbumTitlePropertyKey.DependencyProperty); }
        }

        private void SetAlbumTitle(string title)
        {
            this.SetValue(AlbumTitlePropertyKey, title);
        }

        public PlayState PlayState
        {
            get { return (PlayState)GetValue(MediaPlayerHost.PlayStatePropertyKey.DependencyProperty); }
        }

        /// <summary>
        /// Each call raises an event, even when the state is unchanged. Stopped and NoMedia both
        /// map to MediaStopped, so a handler cannot tell Close from Stop by the event alone.
        /// </summary>
        private void SetPlayState(PlayState state)
        {
            this.SetValue(PlayStatePropertyKey, state);

            switch (state)
            {
                case PlayState.Pausing:
                    RaiseEvent(new RoutedEventArgs(MediaPlayerHost.MediaPausedEvent, this));
                    break;
                case PlayState.Stopped:
                case PlayState.NoMedia:
                    RaiseEvent(new RoutedEventArgs(MediaPlayerHost.MediaStoppedEvent, this));
                    break;
                case PlayState.Playing:
                    RaiseEvent(new RoutedEventArgs(MediaPlayerHost.MediaPlayedEvent, this));
                    break;
                default:
                    break;
            }
        }

        /* Read meta data*/

        public bool ReadTagInfo
        {
            get { return (bool)GetValue(ReadTagInfoProperty); }
            set { SetValue(ReadTagInfoProperty, value); }
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Source is assumed to be set on a non-designer host, since _WMPCtl is used directly.
        /// </summary>
        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayerHost MediaPlayerCtl = d as MediaPlayerHost;
            // A buffering run left open by the previous media is closed first, so BufferingStarted
            // and BufferingEnded stay paired.
            if (MediaPlayerCtl._Buffering)
            {
                MediaPlayerCtl.RaiseEvent(new RoutedEventArgs(MediaPlayerHost.BufferingEndedEvent, MediaPlayerCtl));
                MediaPlayerCtl._Buffering = false;
            }
            if (e.NewValue != null)
            {
                // The tags are read from the new media item before it is made current.
                IWMPMedia media = MediaPlayerCtl._WMPCtl.newMedia(((Uri)e.NewValue).ToString());

                /* Lets get the tag info */

                if (MediaPlayerCtl.ReadTagInfo)
                {
                    MediaPlayerCtl.SetTitle(media.getItemInfo("Title"));
                    MediaPlayerCtl.SetDescription(media.getItemInfo("WM/SubTitleDescription"));
                    MediaPlayerCtl.SetAlbumTitle(media.getItemInfo("WM/AlbumTitle"));
                    MediaPlayerCtl.SetArtist(media.getItemInfo("Artist"));

                }

                // Assigning the media does not start it, because autoStart is off; Play below
                // starts playback and the position timer.
                MediaPlayerCtl._WMPCtl.currentMedia = media;

                MediaPlayerCtl.Play();
            }
            else
            {
                // A null Source closes the player, which stops polling and raises MediaStopped.
                MediaPlayerCtl.Close();
            }
        }

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        /// <summary>
        /// Any volume change also sets IsMuted to false, so changing the volume unmutes the player.
        /// </summary>
        static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayerHost MediaPlayerCtl = d as MediaPlayerHost;
            MediaPlayerCtl._WMPCtl.settings.volume = (int)((double)e.NewValue * 100);
            MediaPlayerCtl.IsMuted = false;
        }

        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        static void OnIsMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayerHost MediaPlayerCtl = d as MediaPlayerHost;
            // Before initialization, the new mute value is applied only when media next opens,
            // through HandleOpen.
            if (MediaPlayerCtl.IsInitialized)
            {
                MediaPlayerCtl._WMPCtl.settings.mute = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// Copies the player's position straight into CurrentSeconds on each 500 ms tick.
        /// </summary>
        private void _PlaybackTimer_Tick(object sender, EventArgs e)
        {
            SetCurrentSeconds(_WMPCtl.Ctlcontrols.currentPosition);
        }
    }
}
