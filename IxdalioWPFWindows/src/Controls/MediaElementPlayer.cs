/*
 * Wraps one MediaElement in a control that drives it manually and re-exposes its state as
 * dependency properties and bubbling routed events. Setting Source loads the media and starts
 * playback, and Play, Pause and Stop then move a PlayState value; each time it is set, the
 * matching played, paused or stopped event is raised. Handlers on the inner element update
 * CurrentSeconds and TotalSeconds and raise the opened, ended and failed events, while a
 * half-second timer refreshes CurrentSeconds in between. The _BufferingStarted flag is shared by
 * Play, the Source callback and the inner handlers, and it keeps BufferingStarted and
 * BufferingEnded strictly alternating.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Ixdalio.WPF.Windows.Helpers;

namespace Ixdalio.WPF.Windows.Controls
{
    public class MediaElementPlayer : Control
    {
        //Events
        public static readonly RoutedEvent BufferingEndedEvent = EventManager.RegisterRoutedEvent("BufferingEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementPlayer));
        /// <summary>
        /// Every event bubbles, so handlers on any ancestor of the player receive it. MediaFailed
        /// is the only one that uses its own args type, which carries the exception.
        /// </summary>
        public static readonly RoutedEvent BufferingStartedEvent = EventManager.RegisterRoutedEvent("BufferingStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementPlayer));
        public static readonly RoutedEvent MediaEndedEvent = EventManager.RegisterRoutedEvent("MediaEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementPlayer));
        public static readonly RoutedEvent MediaFailedEvent = EventManager.RegisterRoutedEvent("MediaFailed", RoutingStrategy.Bubble, typeof(RoutedMediaFailedEventHandler), typeof(MediaElementPlayer));
        public static readonly RoutedEvent MediaOpenedEvent = EventManager.RegisterRoutedEvent("MediaOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementPlayer));
        public static readonly RoutedEvent MediaPlayedEvent = EventManager.RegisterRoutedEvent("MediaPlayed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementPlayer));
        public static readonly RoutedEvent MediaPausedEvent = EventManager.RegisterRoutedEvent("MediaPaused", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementPlayer));
        public static readonly RoutedEvent MediaStoppedEvent = EventManager.RegisterRoutedEvent("MediaStopped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementPlayer));
        public static readonly RoutedEvent AudioMediaOpenedEvent = EventManager.RegisterRoutedEvent("AudioMediaOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementPlayer));
        public static readonly RoutedEvent VideoMediaOpenedEvent = EventManager.RegisterRoutedEvent("VideoMediaOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementPlayer));

        /// <summary>
        /// The keys are internal, so code outside this assembly can only read these values through
        /// the public getters. The seconds values start at 0 and the text values start at null.
        /// </summary>
        internal static readonly DependencyPropertyKey TotalSecondsPropertyKey =
            DependencyProperty.RegisterReadOnly("TotalSeconds", typeof(double),
            typeof(MediaElementPlayer), new PropertyMetadata((double)0));

        internal static readonly DependencyPropertyKey CurrentSecondsPropertyKey =
        DependencyProperty.RegisterReadOnly("CurrentSeconds", typeof(double),
        typeof(MediaElementPlayer), new PropertyMetadata((double)0));

        internal static readonly DependencyPropertyKey TitlePropertyKey =
        DependencyProperty.RegisterReadOnly("Title", typeof(string),
        typeof(MediaElementPlayer), new PropertyMetadata(null));

        internal static readonly DependencyPropertyKey DescriptionPropertyKey =
        DependencyProperty.RegisterReadOnly("Description", typeof(string),
        typeof(MediaElementPlayer), new PropertyMetadata(null));

        internal static readonly DependencyPropertyKey ArtistPropertyKey =
        DependencyProperty.RegisterReadOnly("Artist", typeof(string),
        typeof(MediaElementPlayer), new PropertyMetadata(null));

        internal static readonly DependencyPropertyKey AlbumTitlePropertyKey =
        DependencyProperty.RegisterReadOnly("AlbumTitle", typeof(string),
        typeof(MediaElementPlayer), new PropertyMetadata(null));

        /// <summary>
        /// PlayState starts as NoMedia, and the constructor sets it again so that MediaStopped is
        /// raised.
        /// </summary>
        internal static readonly DependencyPropertyKey PlayStatePropertyKey =
        DependencyProperty.RegisterReadOnly("PlayState", typeof(PlayState),
        typeof(MediaElementPlayer), new PropertyMetadata(PlayState.NoMedia));

        public static readonly DependencyProperty ReadTagInfoProperty =
        DependencyProperty.Register("ReadTagInfo", typeof(bool), typeof(MediaElementPlayer),
        new PropertyMetadata(true));

        #region Source Property

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElementPlayer),
            new PropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// A non-null Uri is handed to the inner element and playback starts at once through Play,
        /// so assigning Source also raises MediaPlayed and, if none is pending, BufferingStarted. A
        /// null value closes the media, stops the timer and reports NoMedia, which raises
        /// MediaStopped. It also closes any open buffering pair, so listeners are not left waiting
        /// for BufferingEnded. CurrentSeconds and TotalSeconds keep their last values.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaElementPlayer player = d as MediaElementPlayer;
            if (player.Source != null)
            {
                player._MediaElement.Source = player.Source;
                player.Play();
            }
            else
            {
                player._MediaElement.Close();
                player._PlaybackTimer.Stop();
                player.SetPlayState(PlayState.NoMedia);
                if (player._BufferingStarted)
                {
                    player.RaiseEvent(new RoutedEventArgs(MediaElementPlayer.BufferingEndedEvent, player));
                    player._BufferingStarted = false;
                }
            }
        }

        public Uri Source
        {
            get { return GetValue(SourceProperty) as Uri; }
            set { SetValue(SourceProperty, value); }
        }
        #endregion

        #region Volume Property
        /// <summary>
        /// Volume Dependency Property
        /// </summary>
        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume", typeof(double), typeof(MediaElementPlayer),
                new PropertyMetadata((double)0.5,
                    new PropertyChangedCallback(OnVolumeChanged)));

        /// <summary>
        /// Gets or sets the Volume property.
        /// </summary>
        public double Volume
        {
            get 
            {
                // The getter reads the inner element, not VolumeProperty, so it returns the value
                // that OnVolumeChanged last forwarded.
                return (double)_MediaElement.GetValue(MediaElement.VolumeProperty); 
            }
            set 
            {
                SetValue(VolumeProperty, value);  
            }
        }

        /// <summary>
        /// Handles changes to the Volume property.
        /// </summary>
        private static void OnVolumeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            MediaElementPlayer player = d as MediaElementPlayer;
            // This callback runs only when the value actually changes, so the initial 0.5 is never
            // forwarded; it matches the MediaElement default of 0.5.
            player._MediaElement.Volume = (double)player.GetValue(VolumeProperty);
        }
        #endregion
        #region IsMuted Property

        public static readonly DependencyProperty IsMutedProperty =
            DependencyProperty.Register("IsMuted", typeof(bool), typeof(MediaElementPlayer),
            new PropertyMetadata(false, OnIsMutedChanged));

        // Handles presentation properties of the dp changing
        private static void OnIsMutedChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            MediaElementPlayer player = d as MediaElementPlayer;

            // Before initialization the change is not forwarded here; EndInit hands the value set
            // until then to the inner element.
            if (player.IsInitialized)
            {
                player._MediaElement.IsMuted = (bool)player.GetValue(IsMutedProperty);
            }
        }

        public bool IsMuted
        {
            // The getter reads the inner element, so before EndInit a value that was just set is
            // not yet visible here.
            get { return (bool)_MediaElement.GetValue(MediaElement.IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        #endregion

        private MediaElement _MediaElement;
        private DispatcherTimer _PlaybackTimer;
        /// <summary>
        /// When this flag is set, the next MediaOpened pauses playback once and then clears it.
        /// </summary>
        private bool _PauseOnOpen; 
        /// <summary>
        /// The flag is true from a raised BufferingStarted until its matching BufferingEnded, and
        /// every place that raises either event checks and flips it first.
        /// </summary>
        private bool _BufferingStarted;

        /// <summary>
        /// With LoadedBehavior set to Manual, the inner element plays only when Play is called, and
        /// UnloadedBehavior Close releases the media on unload. The element is added as both a
        /// logical and a visual child so that it inherits properties and renders, and the overrides
        /// below report it as the only child. The final SetPlayState(NoMedia) raises MediaStopped
        /// during construction, before any instance handler can be attached.
        /// </summary>
        public MediaElementPlayer()
        {
            _MediaElement = new MediaElement();
            _MediaElement.LoadedBehavior = MediaState.Manual;
            _MediaElement.UnloadedBehavior = MediaState.Close;
            AddLogicalChild(_MediaElement);
            AddVisualChild(_MediaElement);

            InvalidateMeasure();

            _PlaybackTimer = new DispatcherTimer();
            // The interval is 500 ms, so CurrentSeconds can lag the real position by up to half a
            // second while the timer runs.
            _PlaybackTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _PlaybackTimer.Tick += new System.EventHandler(_PlaybackTimer_Tick);
            _MediaElement.MediaOpened +=new RoutedEventHandler(_MediaElement_MediaOpened);
            _MediaElement.MediaEnded += new RoutedEventHandler(_MediaElement_MediaEnded);
            _MediaElement.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(_MediaElement_MediaFailed);
            _MediaElement.BufferingStarted += new RoutedEventHandler(_MediaElement_BufferingStarted);
            _MediaElement.BufferingEnded +=new RoutedEventHandler(_MediaElement_BufferingEnded);
            SetPlayState(PlayState.NoMedia);
        }

        /// <summary>
        /// The inner element is called unconditionally, so this also resumes playback after Pause.
        /// Each call sets Playing and raises MediaPlayed, even when the player is already playing.
        /// BufferingStarted is raised here in advance and is closed later by MediaOpened, the inner
        /// BufferingEnded, a failure or a null Source.
        /// </summary>
        public void Play()
        {
            _MediaElement.Play();
            SetPlayState(PlayState.Playing);
            _PlaybackTimer.Start();
            if (!_BufferingStarted)
            {
                RaiseEvent(new RoutedEventArgs(MediaElementPlayer.BufferingStartedEvent, this));
                _BufferingStarted = true;
            }
        }

        /// <summary>
        /// Nothing happens unless the state is Playing, so a second Pause, or a Pause with no
        /// media, raises nothing. The timer keeps ticking while paused and re-reads an unchanged
        /// position.
        /// </summary>
        public void Pause()
        {
            if (PlayState == PlayState.Playing)
            {
                _MediaElement.Pause();
                SetPlayState(PlayState.Pausing);
            }
        }

        /// <summary>
        /// Stops the inner element and the timer and reports Stopped, which raises MediaStopped;
        /// only acts while playing or paused.
        /// </summary>
        public void Stop()
        {
            if (PlayState == PlayState.Pausing || PlayState == PlayState.Playing)
            {
                _MediaElement.Stop();
                _PlaybackTimer.Stop();
                SetPlayState(PlayState.Stopped);
            }
        }

        #region Events

        // Declare a routed event
        public event RoutedEventHandler BufferingEnded
        {
            add { AddHandler(BufferingEndedEvent, value); }
            remove { RemoveHandler(BufferingEndedEvent, value); }
        }
        // Declare a routed event
        public event RoutedEventHandler BufferingStarted
        {
            add { AddHandler(BufferingStartedEvent, value); }
            remove { RemoveHandler(BufferingStartedEvent, value); }
        }

        public event RoutedEventHandler MediaEnded
        {
            add { AddHandler(MediaEndedEvent, value); }
            remove { RemoveHandler(MediaEndedEvent, value); }
        }

        /// <summary>
        /// This is the handler type for MediaFailed; its args carry the ErrorException from the
        /// inner element.
        /// </summary>
        public delegate void RoutedMediaFailedEventHandler(object sender, MediaFailedRoutedEventArgs e);
        public event RoutedMediaFailedEventHandler MediaFailed
        {
            add { AddHandler(MediaFailedEvent, value); }
            remove { RemoveHandler(MediaFailedEvent, value); }
        }

        public event RoutedEventHandler MediaOpened
        {
            add { AddHandler(MediaOpenedEvent, value); }
            remove { RemoveHandler(MediaOpenedEvent, value); }
        }

        // Declare a routed event
        public event RoutedEventHandler MediaPlayed
        {
            add { AddHandler(MediaPlayedEvent, value); }
            remove { RemoveHandler(MediaPlayedEvent, value); }
        }
        // Declare a routed event
        public event RoutedEventHandler MediaPaused
        {
            add { AddHandler(MediaPausedEvent, value); }
            remove { RemoveHandler(MediaPausedEvent, value); }
        }
        // Declare a routed event
        public event RoutedEventHandler MediaStopped
        {
            add { AddHandler(MediaStoppedEvent, value); }
            remove { RemoveHandler(MediaStoppedEvent, value); }
        }

        public event RoutedEventHandler AudioMediaOpened
        {
            add { AddHandler(AudioMediaOpenedEvent, value); }
            remove { RemoveHandler(AudioMediaOpenedEvent, value); }
        }

        public event RoutedEventHandler VideoMediaOpened
        {
            add { AddHandler(VideoMediaOpenedEvent, value); }
            remove { RemoveHandler(VideoMediaOpenedEvent, value); }
        }
        #endregion Events

        /// <summary>
        /// Setting the position seeks the inner element directly. CurrentSeconds shows the new
        /// position only at the next timer tick or the next opened or ended event, and no ticks
        /// arrive after Stop.
        /// </summary>
        public TimeSpan Position
        {
            get { return _MediaElement.Position; }
            set { _MediaElement.Position = value; }
        }

        /// <summary>
        /// Until media opens this is not a TimeSpan, and MediaOpened copies it into TotalSeconds
        /// only when HasTimeSpan is true.
        /// </summary>
        public Duration NaturalDuration
        {
            get { return _MediaElement.NaturalDuration; }
        }

        public bool HasAudio
        {
            get { return _MediaElement.HasAudio; }
        }

        public bool HasVideo
        {
            get { return _MediaElement.HasVideo; }
        }

        /// <summary>
        /// base.EndInit runs first so that IsInitialized is already true; from then on, IsMuted
        /// changes go through OnIsMutedChanged.
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();
            _MediaElement.IsMuted = (bool)GetValue(IsMutedProperty);
        }

        #region Element override

        /// <summary>
        /// The player adds nothing of its own, so its desired size is whatever the inner element
        /// wants under the same constraint.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _MediaElement.Measure(constraint);
            return _MediaElement.DesiredSize;
        }

        /// <summary>
        /// The inner element always fills the whole arranged rectangle, starting at 0,0.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            _MediaElement.Arrange(new Rect(arrangeSize));
            return arrangeSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the only valid index, which matches a VisualChildrenCount of 1.
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index", index, "MediaElementPlayer.GetVisualChild index is out of range");
            }
            return _MediaElement;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new SingleItemEnumerator(_MediaElement); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        #endregion Element override

        #region Properties

        /// <summary>
        /// Total Seconds property.
        /// </summary>
        public double TotalSeconds
        {
            get { return (double)GetValue(TotalSecondsPropertyKey.DependencyProperty); }
        }

        /// <summary>
        /// This setter is private, and only MediaOpened calls it.
        /// </summary>
        private void SetTotalSeconds(double seconds) { SetValue(TotalSecondsPropertyKey, seconds); }
        
        public double CurrentSeconds
        {
            get { return (double)GetValue(CurrentSecondsPropertyKey.DependencyProperty); }
        }

        /// <summary>
        /// The timer tick, MediaOpened and MediaEnded call this setter.
        /// </summary>
        private void SetCurrentSeconds(double seconds) { SetValue(CurrentSecondsPropertyKey, seconds); }

        #endregion Properties

        #region Properties from Win Media Player Plugin

        public string Title
        {
            get 
            { 
                return (string)GetValue(TitlePropertyKey.DependencyProperty); 
            }
        }

        private void SetTitle(string title) { SetValue(TitlePropertyKey, title); }

        public string Description
        {
            get { return (string)GetValue(DescriptionPropertyKey.DependencyProperty); }
        }

        private void SetDescription(string description) { SetValue(DescriptionPropertyKey, description); }

        public string Artist
        {
            get { return (string)GetValue(ArtistPropertyKey.DependencyProperty); }
        }

        private void SetArtist(string artist) { SetValue(ArtistPropertyKey, artist); }

        public string AlbumTitle
        {
            get { return (string)GetValue(AlbumTitlePropertyKey.DependencyProperty); }
        }

        private void SetAlbumTitle(string title) { SetValue(AlbumTitlePropertyKey, title); }

        public PlayState PlayState
        {
            get { return (PlayState)GetValue(PlayStatePropertyKey.DependencyProperty); }
        }
        /// <summary>
        /// SetValue runs first, so handlers already see the new PlayState. An event is raised on
        /// every call, not only when the state changes; for example, calling Play twice raises
        /// MediaPlayed twice. Stopped and NoMedia both map to MediaStopped, so handlers must read
        /// PlayState to tell them apart. Any other state raises nothing.
        /// </summary>
        private void SetPlayState(PlayState state) 
        { 
            SetValue(PlayStatePropertyKey, state);
            switch(state)
            {
                case PlayState.Pausing:
                    this.RaiseEvent(new RoutedEventArgs(MediaPausedEvent, this));
                    break;
                case PlayState.Stopped:
                case PlayState.NoMedia:
                    this.RaiseEvent(new RoutedEventArgs(MediaStoppedEvent, this));
                    break;
                case PlayState.Playing:
                    this.RaiseEvent(new RoutedEventArgs(MediaPlayedEvent, this));
                    break;
            }
        }

        public bool ReadTagInfo
        {
            get { return (bool)GetValue(ReadTagInfoProperty); }
            set { SetValue(ReadTagInfoProperty,value);}
        }
        #endregion Properties from Win Media Player Plugin

        #region Private Events
        /// <summary>
        /// The tick runs on the dispatcher thread, so it may read the inner element. Play starts
        /// the timer, and Stop, a failure or a null Source stops it.
        /// </summary>
        private void _PlaybackTimer_Tick(object sender, System.EventArgs e)
        {
            SetCurrentSeconds(_MediaElement.Position.TotalSeconds);
        }

        /// <summary>
        /// Stop runs first, so PlayState is already Stopped and MediaStopped has been raised before
        /// MediaEnded. CurrentSeconds is read after Stop because the timer no longer refreshes it.
        /// </summary>
        void _MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            this.Stop();
            SetCurrentSeconds(this.Position.TotalSeconds);
            this.RaiseEvent(new RoutedEventArgs(MediaElementPlayer.MediaEndedEvent, this));
        }

        /// <summary>
        /// The order is: the seconds values, then MediaOpened, then exactly one of VideoMediaOpened
        /// or AudioMediaOpened, then the optional pause, then BufferingEnded. Media without video
        /// is reported as audio even when HasAudio is false. If the duration has no TimeSpan,
        /// TotalSeconds keeps its previous value, possibly one from an earlier Source.
        /// </summary>
        void _MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            SetCurrentSeconds(this.Position.TotalSeconds);
            if (this.NaturalDuration.HasTimeSpan)
            {
                SetTotalSeconds(this.NaturalDuration.TimeSpan.TotalSeconds);
            }
            this.RaiseEvent(new RoutedEventArgs(MediaElementPlayer.MediaOpenedEvent, this));

            if (_MediaElement.HasVideo)
            {
                this.RaiseEvent(new RoutedEventArgs(MediaElementPlayer.VideoMediaOpenedEvent, this));
            }
            else
            {
                this.RaiseEvent(new RoutedEventArgs(MediaElementPlayer.AudioMediaOpenedEvent, this));
            }
            // Pause takes effect here because the Play issued when Source was set has left the
            // state at Playing.
            if (_PauseOnOpen)
            {
                Pause();
                _PauseOnOpen = false;
            }
            if (_BufferingStarted)
            {
                _BufferingStarted = false;
                this.RaiseEvent(new RoutedEventArgs(MediaElementPlayer.BufferingEndedEvent, this));
            }
        }

        /// <summary>
        /// Setting Stopped raises MediaStopped before MediaFailed. The inner element is not closed
        /// and Source is not cleared, so assigning the same Uri again does not rerun
        /// OnSourceChanged, because the property value does not change. The logging call comes
        /// after all events have been raised.
        /// </summary>
        void _MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            _PlaybackTimer.Stop();
            this.SetPlayState(PlayState.Stopped);
            this.RaiseEvent(new MediaFailedRoutedEventArgs(MediaElementPlayer.MediaFailedEvent, e.ErrorException, this));
            if (_BufferingStarted)
            {
                _BufferingStarted = false;
                this.RaiseEvent(new RoutedEventArgs(MediaElementPlayer.BufferingEndedEvent, this));
            }
            LogFile.LogLine("MediaElementPlayer::MediaFailed", "", e.ErrorException);
        }

        /// <summary>
        /// The inner BufferingEnded is passed on only when a BufferingStarted was raised and has
        /// not yet been closed.
        /// </summary>
        void _MediaElement_BufferingEnded(object sender, RoutedEventArgs e)
        {
            if (_BufferingStarted)
            {
                _BufferingStarted = false;
                this.RaiseEvent(new RoutedEventArgs(MediaElementPlayer.BufferingEndedEvent, this));
            }
        }

        /// <summary>
        /// The inner BufferingStarted is passed on only if Play has not already raised one that is
        /// still open.
        /// </summary>
        void _MediaElement_BufferingStarted(object sender, RoutedEventArgs e)
        {
            if (!_BufferingStarted)
            {
                _BufferingStarted = true;
                this.RaiseEvent(new RoutedEventArgs(MediaElementPlayer.BufferingStartedEvent, this));
            }
        }
        #endregion Private Events
    }

    /// <summary>
    /// These args ask handlers whether an item may be played. CanPlay starts false and a handler
    /// may set it, while Item and WasPlaying are fixed at construction.
    /// </summary>
    public class CanPlayItemRoutedEventArgs : RoutedEventArgs
    {
        private bool _WasPlaying;
        private bool _CanPlay;
        private object _Item;

        public CanPlayItemRoutedEventArgs(RoutedEvent routedEvent, object source, object item, bool wasPlaying)
            : base(routedEvent, source)
        {
            _WasPlaying = wasPlaying;
            _CanPlay = false;
            _Item = item;
        }

        public bool WasPlaying
        {
            get
            {
                return _WasPlaying;
            }
        }

        public bool CanPlay
        {
            get
            {
                return _CanPlay;
            }
            set
            {
                _CanPlay = value;
            }
        }
        public object Item
        {
            get
            {
                return _Item;
            }
        }


    }
}
