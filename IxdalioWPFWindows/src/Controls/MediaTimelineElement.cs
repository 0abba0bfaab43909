namespace Ixdalio.WPF.Windows.Controls
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Ixdalio.WPF.Windows.Helpers;

    /// <summary>
    /// This is a simple media player control that provides simple playback functionality
    /// similar to the addin control for IE for silverlight. This control works at a high
    /// level based off the MediaElement and MediaTimeline.
    /// </summary>
    public class MediaTimelineElement : Control
    {
        #region Private Members

        /// <summary>
        /// The player
        /// </summary>
        private MediaElement _MediaElement;

        /// <summary>
        /// Whether the mediaElement has been openned.
        /// </summary>
        private bool _MediaOpened;

        /// <summary>
        /// Whether playback has been started.
        /// </summary>
        private bool _PlayHasStarted;

        /// <summary>
        /// This grid is used to host the physical 2D media element. Everything else is basically behind the scene
        /// since that is all that is required.
        /// </summary>
        private Grid _MediaElementParent;

        /// <summary>
        /// The timer used to determine when media has started
        /// </summary>
        private DispatcherTimer _Timer;

        /// <summary>
        /// Keep a count to uniquely name the storyboards.
        /// </summary>
        private ulong _Count;
        #endregion

        #region CTOR
        /// <summary>
        /// Default CTOR
        /// </summary>
        public MediaTimelineElement()
        {
            // Playback is never started directly. StartPlay enables this timer, and the first tick
            // raises the start event about half a second later. The tick disables the timer again,
            // so it acts as a one-shot delay.
            _Timer = new DispatcherTimer();
            _Timer.Interval = TimeSpan.FromSeconds(0.5);
            _Timer.IsEnabled = false;
            _Timer.Tick += _Timer_Tick;

            _MediaOpened = false;
            _PlayHasStarted = false;

            _MediaElementParent = new Grid();
            // The grid is the single logical and visual child. GetVisualChild, VisualChildrenCount
            // and LogicalChildren all assume there is exactly one.
            this.AddLogicalChild(_MediaElementParent);
            this.AddVisualChild(_MediaElementParent);
            this.InvalidateMeasure();
        }
        #endregion

        #region Event handlers
        void _Timer_Tick(object sender, EventArgs e)
        {
            _Timer.IsEnabled = false;
            // The start event is raised on the inner media element, not on this control, because
            // the EventTriggers that begin the storyboard sit in that element's Triggers. Raising
            // it on the control would never reach them, since bubbling only goes upward. The event
            // still bubbles through the grid and this control to the host.
            _MediaElement.RaiseEvent(new RoutedEventArgs(PlayStartedEvent, this));
            _PlayHasStarted = true;
        }

        void _MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            _MediaOpened = true;

            // A pause requested before the media opened was ignored by OnIsPausedChanged, since
            // that handler waits for _MediaOpened. So once the media opens after playback has
            // started, the pause event is raised again to bring the storyboard into line with
            // IsPaused.
            if (_PlayHasStarted)
            {
                _MediaElement.RaiseEvent(new RoutedEventArgs(MediaOpenedEvent, this));

                if (IsPaused == true)
                {
                    _MediaElement.RaiseEvent(new RoutedEventArgs(PlayPausedEvent, this));
                }
            }
        }

        void _MediaElement_MediaError(object sender, ExceptionRoutedEventArgs e)
        {
            // A failed open removes the storyboard and leaves playback in the not-started state.
            ClearMediaIfNeeded();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// End initializing override. Need to create the media element if necessary
        /// </summary>
        public override void EndInit()
        {
            // The order below matters. Clearing must run while the old element still exists,
            // because it raises the stop event on that element. The element is then destroyed so
            // the timeline can be rebuilt from the current TimelineSource and converter.
            base.EndInit();

            if (_MediaElement != null)
            {
                // On a first EndInit the element is still null, and CreateMediaElement copies
                // IsMuted itself.
                _MediaElement.IsMuted = IsMuted;
            }

            // clear the involved storyboards
            ClearMediaIfNeeded();

            // destroy the media player so we can recreate it
            DestroyMediaElement();

            // create the new playback player
            CreateMediaTimelineIfNeeded();

            // After a rebuild, playback is started again only when StartPlayback is set.
            if (StartPlayback == true)
            {
                StartPlay();
            }

        }

        /// <summary>
        /// Measure Override
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // The control takes its desired size from the hosting grid, which is its only child.
            _MediaElementParent.Measure(constraint);
            return _MediaElementParent.DesiredSize;
        }

        /// <summary>
        /// Arrange Override
        /// </summary>
        /// <param name="arrangeSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            _MediaElementParent.Arrange(new Rect(arrangeSize));
            return arrangeSize;
        }

        /// <summary>
        /// Gets a visual children for this widget
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        protected override Visual GetVisualChild(int index)
        {
            // only 1 visual child
            if (index != 0)
            {
                // Only index 0 is valid, which matches VisualChildrenCount returning 1.
                throw new ArgumentOutOfRangeException("index", index, "MediaElementPlayer.GetVisualChild index is out of range");
            }

            return this._MediaElementParent;
        }

        /// <summary>
        /// Logical children getter
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get { return new SingleItemEnumerator(_MediaElementParent); }
        }

        /// <summary>
        /// Count the visual children
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Media URL
        /// </summary>
        public static readonly DependencyProperty TimelineSourceProperty = DependencyProperty.Register("TimelineSource", typeof(Uri),
            typeof(MediaTimelineElement), new UIPropertyMetadata(null, new PropertyChangedCallback(OnTimelineSourceChanged)));

        /// <summary>
        /// Gets/sets the Media URL
        /// </summary>
        public Uri TimelineSource
        {
            get { return (Uri)GetValue(TimelineSourceProperty); }
            set { SetValue(TimelineSourceProperty, value); }
        }

        /// <summary>
        /// Gets a "source" and creates a "timeline" from it
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnTimelineSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaTimelineElement player = d as MediaTimelineElement;

            // Before EndInit the source is parsed by EndInit itself. IsInitialized, not IsLoaded: an
            // element drawn through a brush (a 3D list item) is never loaded.
            if (player.IsInitialized)
            {
                // clear the previous one
                player.ClearMediaIfNeeded();

                // remove the callbacks of the old media player
                player.DestroyMediaElement();

                // create a new video playback
                player.CreateMediaTimelineIfNeeded();

                // should we start playback
                if (player.StartPlayback == true)
                {
                    player.StartPlay();
                }
            }
        }

        /// <summary>
        /// Gets/sets whether the media is muted
        /// </summary>
        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        /// <summary>
        /// Muted
        /// </summary>
        public static readonly DependencyProperty IsMutedProperty = DependencyProperty.Register("IsMuted", typeof(bool),
            typeof(MediaTimelineElement), new PropertyMetadata(false, new PropertyChangedCallback(OnIsMutedChanged)));

        /// <summary>
        /// Gets a "muted" value and updates the media element if necessary
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnIsMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaTimelineElement player = d as MediaTimelineElement;
            if (player._MediaElement != null)
            {
                // just update the value
                player._MediaElement.IsMuted = (bool)player.GetValue(IsMutedProperty);
            }
        }

        /// <summary>
        /// Gets/sets whether the play back is paused
        /// </summary>
        public bool IsPaused
        {
            get { return (bool)GetValue(IsPausedProperty); }
            set { SetValue(IsPausedProperty, value); }
        }

        /// <summary>
        /// Gets paused
        /// </summary>
        public static readonly DependencyProperty IsPausedProperty = DependencyProperty.Register("IsPaused", typeof(bool),
            typeof(MediaTimelineElement), new PropertyMetadata(false, new PropertyChangedCallback(OnIsPausedChanged)));

        /// <summary>
        /// Pause or resume gets fired when this value changes, but only internal logic to re-trigger media timeline
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnIsPausedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaTimelineElement player = d as MediaTimelineElement;

            // don't pause unless initialied and the MediaElement has loaded (changing property during load causes issues)
            if ((player.IsInitialized == true) && (player._MediaOpened == true))
            {
                player.PauseOrResume();
            }
        }

        /// <summary>
        /// Gets/sets whether to start playing on load
        /// </summary>
        public bool StartPlayback
        {
            get { return (bool)GetValue(StartPlaybackProperty); }
            set { SetValue(StartPlaybackProperty, value); }
        }

        /// <summary>
        /// Whether to start playback on load
        /// </summary>
        public static readonly DependencyProperty StartPlaybackProperty = DependencyProperty.Register("StartPlayback", typeof(bool),
            typeof(MediaTimelineElement), new PropertyMetadata(false, new PropertyChangedCallback(OnStartPlaybackChanged)));

        /// <summary>
        /// Gets a "StartPlayback" value and starts playback if true
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnStartPlaybackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaTimelineElement player = d as MediaTimelineElement;

            // only fire after initialization; EndInit starts playback set before it
            if (player.IsInitialized == true)
            {
                if (player.StartPlayback == true)
                {
                    player.StartPlay();
                }
                else
                {
                    player.ClearMediaIfNeeded();
                }
            }
        }

        /// <summary>
        /// Gets/sets a converter for the source
        /// </summary>
        public IValueConverter SourceConverter
        {
            get { return (IValueConverter)GetValue(SourceConverterProperty); }
            set { SetValue(SourceConverterProperty, value); }
        }

        /// <summary>
        /// Converter for the source
        /// </summary>
        public static readonly DependencyProperty SourceConverterProperty = DependencyProperty.Register("SourceConverter", typeof(IValueConverter),
            typeof(MediaTimelineElement), new PropertyMetadata(null));
        #endregion

        #region Public Events

        /// <summary>
        /// Bubble Pause event 
        /// </summary>
        public static readonly RoutedEvent PlayPausedEvent = EventManager.RegisterRoutedEvent("PlayPaused", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MediaTimelineElement));

        /// <summary>
        /// CLR Wrapper for Pause
        /// </summary>
        public event RoutedEventHandler PlayPaused
        {
            add { this.AddHandler(PlayPausedEvent, value); }
            remove { this.RemoveHandler(PlayPausedEvent, value); }
        }

        /// <summary>
        /// Bubble Play Resumed event 
        /// </summary>
        public static readonly RoutedEvent PlayResumedEvent = EventManager.RegisterRoutedEvent("PlayResumed", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MediaTimelineElement));

        /// <summary>
        /// CLR Wrapper for Play Resumed
        /// </summary>
        public event RoutedEventHandler PlayResumed
        {
            add { this.AddHandler(PlayResumedEvent, value); }
            remove { this.RemoveHandler(PlayResumedEvent, value); }
        }

        /// <summary>
        /// Bubble Start event 
        /// </summary>
        public static readonly RoutedEvent PlayStartedEvent = EventManager.RegisterRoutedEvent("PlayStarted", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MediaTimelineElement));

        /// <summary>
        /// CLR Wrapper for Play Started
        /// </summary>
        public event RoutedEventHandler PlayStarted
        {
            add { this.AddHandler(PlayStartedEvent, value); }
            remove { this.RemoveHandler(PlayStartedEvent, value); }
        }

        /// <summary>
        /// Bubble Media Opened event 
        /// </summary>
        public static readonly RoutedEvent MediaOpenedEvent = EventManager.RegisterRoutedEvent("MediaOpened", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MediaTimelineElement));

        /// <summary>
        /// CLR Wrapper for Media Opened
        /// </summary>
        public event RoutedEventHandler MediaOpened
        {
            add { this.AddHandler(MediaOpenedEvent, value); }
            remove { this.RemoveHandler(MediaOpenedEvent, value); }
        }

        /// <summary>
        /// Bubble Stop event 
        /// </summary>
        public static readonly RoutedEvent PlayStoppedEvent = EventManager.RegisterRoutedEvent("PlayStopped", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MediaTimelineElement));

        /// <summary>
        /// CLR Wrapper for Play Stopped
        /// </summary>
        public event RoutedEventHandler PlayStopped
        {
            add { this.AddHandler(PlayStoppedEvent, value); }
            remove { this.RemoveHandler(PlayStoppedEvent, value); }
        }
        #endregion

        #region Private Logic
        /// <summary>
        /// Pauses or resumes playback of the underlying media element
        /// </summary>
        private void PauseOrResume()
        {
            // just fire the bubble events
            if (IsPaused == true)
            {
                _MediaElement.RaiseEvent(new RoutedEventArgs(PlayPausedEvent, this));
            }
            else
            {
                _MediaElement.RaiseEvent(new RoutedEventArgs(PlayResumedEvent, this));
            }
        }

        /// <summary>
        /// Clears the media if needed
        /// </summary>
        private void ClearMediaIfNeeded()
        {
            // This is reset on every path, so pause and resume requests are ignored until the next
            // MediaOpened.
            _MediaOpened = false;

            // The stop event only has a listener once the triggers exist and playback has begun.
            // Otherwise a start may still be pending on the timer, and disabling it keeps that
            // delayed start from firing.
            if ((IsMediaTimelineCreated == true) && (_PlayHasStarted == true))
            {
                // This fires the RemoveStoryboard trigger, which ends the looping timeline on the
                // media element.
                _MediaElement.RaiseEvent(new RoutedEventArgs(PlayStoppedEvent, this));

                LogFile.LogLine("MediaTimelineElement::ClearMedia", "Source = " + TimelineSource);
                // This flag is cleared so a later StartPlay can enable the timer again.
                _PlayHasStarted = false;
            }
            else
            {
                // media trigger isn't activated so stop the timer instead
                if (_Timer.IsEnabled == true)
                {
                    _Timer.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Starts Playing
        /// </summary>
        private void StartPlay()
        {
            CreateMediaTimelineIfNeeded();

            // don't run this until we have a media element
            if ((IsMediaTimelineCreated == true)
                && (this.IsInitialized == true)
                && (_PlayHasStarted == false))
            {
                _Timer.IsEnabled = true;
            }
        }

        /// <summary>
        /// Whether the media player has been created
        /// </summary>
        private bool IsMediaTimelineCreated
        {
            get
            {
                // created when player is created AND triggers are added
                return _MediaElement != null && _MediaElement.Triggers.Count > 0;
            }
        }

        /// <summary>
        /// Creates the MediaTimeline
        /// </summary>
        private void CreateMediaTimelineIfNeeded()
        {
            // Nothing is built before initialization or without a source. Once triggers exist,
            // nothing is rebuilt until the element is destroyed.
            if ((this.IsInitialized == true) && (TimelineSource != null) && (IsMediaTimelineCreated == false))
            {
                Uri resolved;

                // pull the URI from the converter
                if (SourceConverter != null)
                {
                    // If the converter returns null or something that is not a Uri, the "as" cast
                    // gives null and no media element or timeline is created.
                    resolved = SourceConverter.Convert(TimelineSource, typeof(Uri), null, CultureInfo.InvariantCulture) as Uri;
                }
                else
                {
                    resolved = this.TimelineSource;
                }

                // The media element is only created for a usable Uri, so a null result leaves
                // _MediaElement null.
                if (resolved != null)
                {
                    // create the Media Element
                    CreateMediaElement();

                    EventTrigger startTrigger = new EventTrigger(PlayStartedEvent);
                    MediaTimeline timeline = new MediaTimeline();
                    // The timeline repeats forever, which gives the endless loop. It only ends
                    // through the RemoveStoryboard action raised by the stop event.
                    timeline.RepeatBehavior = RepeatBehavior.Forever;
                    timeline.Source = resolved;
                    // Freezing makes the timeline read-only, so it can no longer be changed after
                    // it is handed to the storyboard.
                    timeline.Freeze();

                    LogFile.LogLine("MediaTimelineElement::CreateMediaTimeline", "Source = " + TimelineSource.ToString());

                    // Create the storyboard
                    var beginStoryboard = new BeginStoryboard();
                    // The counter suffix keeps each BeginStoryboard name distinct, because
                    // RegisterName throws if a name is already registered in the same name scope.
                    // For example, the first build registers "PlaybackTimeline_Begin0" and the
                    // next one "PlaybackTimeline_Begin1".
                    beginStoryboard.Name = "PlaybackTimeline_Begin" + _Count.ToString();
                    // The pause, resume and stop actions find this BeginStoryboard by name. It has
                    // to be registered in the media element's own name scope, which
                    // CreateMediaElement sets up.
                    _MediaElement.RegisterName(beginStoryboard.Name, beginStoryboard);

                    // because I am creating a new trigger each time, need to ensure the name is unqiue or this will crash.
                    _Count++;

                    // the media element will never be removed, so just always start on reset times on updates.
                    var storyboard = new Storyboard() { SlipBehavior = SlipBehavior.Slip };
                    storyboard.Children.Add(timeline);
                    // The storyboard is frozen once its child has been added, because a frozen
                    // storyboard can no longer accept children.
                    storyboard.Freeze();

                    // set the properties of BeginStoryboard
                    beginStoryboard.Storyboard = storyboard;

                    // add the begin to the trigger action
                    startTrigger.Actions.Add(beginStoryboard);

                    // add actions that can stop and resume via storyboards with given names
                    EventTrigger pauseTrigger = new EventTrigger(PlayPausedEvent);
                    // The pause, resume and stop actions all point at the same BeginStoryboard
                    // name, so they act on the timeline that the start trigger began.
                    PauseStoryboard pause = new PauseStoryboard();
                    pause.BeginStoryboardName = beginStoryboard.Name;
                    pauseTrigger.Actions.Add(pause);

                    EventTrigger playTrigger = new EventTrigger(PlayResumedEvent);
                    ResumeStoryboard resume = new ResumeStoryboard();
                    resume.BeginStoryboardName = beginStoryboard.Name;
                    playTrigger.Actions.Add(resume);

                    EventTrigger stopTrigger = new EventTrigger(PlayStoppedEvent);
                    RemoveStoryboard stop = new RemoveStoryboard();
                    stop.BeginStoryboardName = beginStoryboard.Name;
                    stopTrigger.Actions.Add(stop);

                    // Trigger order follows the event names rather than any ordering rule. Having
                    // at least one trigger here is what makes IsMediaTimelineCreated true.
                    _MediaElement.Triggers.Add(startTrigger);
                    _MediaElement.Triggers.Add(pauseTrigger);
                    _MediaElement.Triggers.Add(playTrigger);
                    _MediaElement.Triggers.Add(stopTrigger);
                }
            }
        }

        /// <summary>
        /// Creates the MediaElement
        /// </summary>
        private void CreateMediaElement()
        {
            _MediaElement = new MediaElement();
            _MediaElement.IsMuted = IsMuted;
            _MediaElement.Stretch = Stretch.UniformToFill;
            _MediaElement.HorizontalAlignment = HorizontalAlignment.Center;
            _MediaElement.VerticalAlignment = VerticalAlignment.Center;

            // <Storyboard.TargetName> requires there to be a name scope created, missing in .NET code that is in this link
            // http://stackoverflow.com/questions/12556085/c-sharp-animate-datatrigger-with-beginstoryboard-and-storyboard-targetname
            NameScope.SetNameScope(_MediaElement, new NameScope());

            // Register callbacks
            _MediaElement.MediaOpened += new RoutedEventHandler(_MediaElement_MediaOpened);
            _MediaElement.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(_MediaElement_MediaError);

            // add it to the grid
            _MediaElementParent.Children.Add(_MediaElement);
        }

        /// <summary>
        /// Destroys the MediaElement
        /// </summary>
        private void DestroyMediaElement()
        {
            if (_MediaElement != null)
            {
                // Unregister callbacks and stuff
                _MediaElement.MediaOpened -= new RoutedEventHandler(_MediaElement_MediaOpened);
                _MediaElement.MediaFailed -= new EventHandler<ExceptionRoutedEventArgs>(_MediaElement_MediaError);

                // clear any children
                _MediaElementParent.Children.Clear();

                // free the element
                _MediaElement = null;
            }
        }
        #endregion
    }
}
