/*
 * Shows live TV from one of two sources, the local video control or a stream played through the
 * Orb player, chosen by the IsLocal property, alongside a guide list and view-mode animations.
 * Each change of guide selection restarts a two-second DispatcherTimer, and only when it fires is
 * the chosen channel tuned or streamed. Guide index 0 is a message item whose description is shown
 * in place of video. The EnableTV and IsLocal dependency properties start or stop the active
 * source and bind the guide list to either the local guide or the Orb query items. ViewMode
 * changes swap resource storyboards, while size buttons and double-clicks raise bubbling routed
 * events for the host to act on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Ixdalio.WPF.Windows;
using Ixdalio.WPF.Windows.Controls;

namespace ZaldaRex
{
    /// <summary>
    /// Interaction logic for TVViewerCtrl.xaml
    /// </summary>
    public partial class TVViewerCtrl : UserControl
    {
        /// <summary>
        /// Limits the loading animation to the first guide update. After the first update starts,
        /// later updates return early.
        /// </summary>
        bool _FirstLoad = true;
        LocalTV _LocalTV;
        /// <summary>
        /// Stays null when the main window is not a MainWindow, so the enable and source-switch
        /// paths check it before use.
        /// </summary>
        Orb _Orb;
        // don't connect to live stream if user is quickly moving through the guide
        System.Windows.Threading.DispatcherTimer _SelectionTimer;

        public TVViewerCtrl()
        {
            // Created before InitializeComponent so the property callbacks triggered below can
            // start or stop it.
            _LocalTV = new LocalTV();

            // get the orb object we need
            MainWindow mainWin = Application.Current.MainWindow as MainWindow;
            if (mainWin != null)
            {
                // Handlers are attached only when a MainWindow exists; with no Orb, the loading
                // storyboard is never started from here.
                _Orb = mainWin.Orb;
                _Orb.OrbGuideUpdateStarted += new Orb.OrbGuideUpdateStartedHandler(_Orb_OrbGuideUpdateStarted);
                _Orb.OrbGuideUpdateFinished += new Orb.OrbGuideUpdateFinishedHandler(_Orb_OrbGuideUpdateFinished);
            }

            // The named controls used below do not exist until InitializeComponent has run.
            InitializeComponent();
            // Index 0 is treated everywhere as the message channel, so selection starts there.
            _GuideListing.SelectedIndex = 0;

            // Don't like doing this here
            IsLocal = !Properties.Settings.Default.DisableLocalTV;

            // All three panels start collapsed; the view-mode storyboards are what show the
            // controls for each mode.
            _SmallViewTVCtrls.Visibility = System.Windows.Visibility.Collapsed;
            _SmallDVDControls.Visibility = System.Windows.Visibility.Collapsed;
            _LargeDVDPlayerControls.Visibility = System.Windows.Visibility.Collapsed;

            _ChannelDown.Click += new RoutedEventHandler(_ChannelDown_Click);
            _ChannelUp.Click   += new RoutedEventHandler(_ChannelUp_Click);

            // The small-view buttons share the large-view handlers, so both sets step the same
            // guide selection.
            _ChannelDownSmall.Click += new RoutedEventHandler(_ChannelDown_Click);
            _ChannelUpSmall.Click   += new RoutedEventHandler(_ChannelUp_Click);

            _StopTVBtn.Click += new RoutedEventHandler(_StopTV_Click);
            _StopTV.Click    += new RoutedEventHandler(_StopTV_Click);

            _SwitchFullscreenBtn.Checked   += new RoutedEventHandler(_SwitchFullscreenBtn_Checked);
            _SwitchFullscreenBtn.Unchecked += new RoutedEventHandler(_SwitchFullscreenBtn_Unchecked);

            _SwitchToSmallBtn.Click   += new RoutedEventHandler(_SwitchToSmallBtn_Click);
            _SwitchToLargeBtn.Click   += new RoutedEventHandler(_SwitchToLargeBtn_Click);
            _BackToLargeBtn.Click     += new RoutedEventHandler(_BackToLargeBtn_Click);
            _GuideListing.SelectionChanged += new SelectionChangedEventHandler(_GuideListing_SelectionChanged);

            _OrbTVPlayer.BufferingStarted += new RoutedEventHandler(_OrbTVPlayer_BufferingStarted);
            _OrbTVPlayer.BufferingEnded   += new RoutedEventHandler(_OrbTVPlayer_BufferingEnded);
            _OrbTVPlayer.MediaFailed      += new MediaPlayerHost.RoutedMediaFailedEventHandler(_OrbTVPlayer_MediaFailed);
            _OrbTVPlayer.MouseDoubleClicked += new RoutedEventHandler(_OrbTVPlayer_MouseDoubleClicked);
            _OrbTVPlayer.MediaOpened    += new RoutedEventHandler(_OrbTVPlayer_MediaOpened);
            _OrbTVPlayer.MediaEnded     += new RoutedEventHandler(_OrbTVPlayer_MediaEnded);
            
            // Debounces channel changes. SelectionChanged restarts the timer, and the Tick handler
            // stops it before tuning. For example, three channel-up presses within two seconds
            // tune only the third channel, two seconds after the last press.
            _SelectionTimer = new System.Windows.Threading.DispatcherTimer();
            _SelectionTimer.Interval = TimeSpan.FromSeconds(2.0);
            _SelectionTimer.Tick += new EventHandler(_SelectionTimer_Tick);
        }

        private void _OrbTVPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Reveals the player and hides any loading or error text once the stream actually opens.
        /// </summary>
        void _OrbTVPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            _OrbTVPlayer.Visibility = Visibility.Visible;
            _OrbGuideMessageText.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Double-click toggles between normal and small size for both TV and DVD. Fullscreen modes
        /// match neither branch, so a double-click there does nothing.
        /// </summary>
        void _OrbTVPlayer_MouseDoubleClicked(object sender, RoutedEventArgs e)
        {
            if (ViewMode == ViewMode.NormalDVD || ViewMode == ViewMode.NormalTV)
            {
                RaiseEvent(new RoutedEventArgs(ChangeToSmallViewEvent, this));
            }
            else if (ViewMode == ViewMode.SmallDVD || ViewMode == ViewMode.SmallTV)
            {
                RaiseEvent(new RoutedEventArgs(ChangeToLargeViewEvent, this));
            }
        }

        /// <summary>
        /// Setting Text directly replaces any binding on the message text, such as the description
        /// binding set for the message channel.
        /// </summary>
        void _OrbTVPlayer_MediaFailed(object sender, MediaFailedRoutedEventArgs e)
        {
            _OrbGuideMessageText.Text = (string)this.TryFindResource("StrErrorPlayingTVOrb");
            _OrbGuideMessageText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stopping first makes the timer a one-shot per burst of selections; it runs again only
        /// when a selection restarts it.
        /// </summary>
        void _SelectionTimer_Tick(object sender, EventArgs e)
        {
            _SelectionTimer.Stop();

            // Change to a new Tv item
            Console.WriteLine("Changing Channel");
            if (IsLocal)
            {
                TVGuideItem tvItem = (_GuideListing.SelectedItem as TVGuideItem);
                // A local guide item with channel 0 clears the channel on the local video control
                // instead of tuning it.
                if (tvItem.Channel == 0)
                {
                    // nothing selected
                    _VidCtrl.Channel = null;
                }
                else
                {
                    _VidCtrl.Channel = tvItem;
                }
            }
            else
            {
                // The cast yields null for a non-Orb item, and SelectOrbItem ignores null.
                SelectOrbItem(_GuideListing.SelectedItem as OrbTVGuideItem);
            }
        }

        void _Orb_OrbGuideUpdateFinished(OrbOperationResult result)
        {
            // Removing the storyboard drops its animated values. This needs the storyboard to have
            // been begun as controllable, which the Started handler does.
            Storyboard loadingTimeline = TryFindResource("LoadingStartedTimeline") as Storyboard;
            loadingTimeline.Remove(this);
        }

        void _Orb_OrbGuideUpdateStarted()
        {
            if (!_FirstLoad)
                return;

            // Update Start Message Timeline
            Storyboard loadingTimeline = TryFindResource("LoadingStartedTimeline") as Storyboard;
            // Any exception while querying the storyboard state counts as not active, so the
            // animation is then begun.
            bool isActive = false;
            try
            {
                isActive = loadingTimeline.GetCurrentState(this) == ClockState.Active;
            }
            catch { isActive = false; };
            if (!isActive)
            {
                // Begun controllable (second argument true) so Remove(this) in the Finished
                // handler can stop it.
                loadingTimeline.Begin(this, true);
            }
            _FirstLoad = false;
        }

        void _OrbTVPlayer_BufferingEnded(object sender, RoutedEventArgs e)
        {
            Storyboard bufferingTimeline = TryFindResource("BufferingStartedTimeline") as Storyboard;
            bufferingTimeline.Remove(this);
        }

        /// <summary>
        /// Uses the same guard as the loading storyboard, so repeated buffering notifications do
        /// not restart an animation that is already running.
        /// </summary>
        void _OrbTVPlayer_BufferingStarted(object sender, RoutedEventArgs e)
        {
            Storyboard bufferingTimeline = TryFindResource("BufferingStartedTimeline") as Storyboard;
            bool isActive = false;
            try
            {
                isActive = bufferingTimeline.GetCurrentState(this) == ClockState.Active;
            }
            catch { isActive = false; };
            if (!isActive)
            {
                bufferingTimeline.Begin(this, true);
            }
        }

        /// <summary>
        /// Runs on every selection step. It restarts the debounce timer and updates the screen
        /// right away, while the actual tune waits for the timer.
        /// </summary>
        void _GuideListing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_GuideListing.SelectedItem != null)
            {
                TVGuideItem tvItem = _GuideListing.SelectedItem as TVGuideItem;
                if (tvItem != null)
                {
                    _SelectionTimer.Stop();
                    _SelectionTimer.Start();

                    // For the message channel both players are hidden. The text binds one-way to
                    // the Description of item 0 of whichever guide is active, so it follows that
                    // item's description.
                    if (_GuideListing.SelectedIndex == 0) // this is the message channel
                    {
                        _VidCtrl.Visibility = System.Windows.Visibility.Hidden;
                        _OrbTVPlayer.Visibility = System.Windows.Visibility.Hidden;
                        // Load the message into the screen
                        
                        System.Windows.Data.Binding desBinding = new System.Windows.Data.Binding("Description");
                        if (IsLocal)
                        {
                            desBinding.Source = _LocalTV.LocalGuide[0];
                        }
                        else
                        {
                            desBinding.Source = _Orb.QueryTVItems[0];
                        }
                        desBinding.Mode = BindingMode.OneWay;
                        _OrbGuideMessageText.SetBinding(TextBlock.TextProperty, desBinding);

                        _OrbGuideMessageText.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        if (IsLocal)
                        {
                            _VidCtrl.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            // The previous stream is stopped at once and a loading message
                            // replaces the video until MediaOpened reveals the player. Assigning
                            // Text here replaces the description binding set for index 0.
                            _OrbTVPlayer.Stop();
                            _OrbTVPlayer.Visibility = System.Windows.Visibility.Hidden;
                            // The resource string is a format string; DisplayChannel fills its
                            // first placeholder.
                            _OrbGuideMessageText.Text = string.Format((string)this.TryFindResource("StrLoadingChannel"), tvItem.DisplayChannel);
                            _OrbGuideMessageText.Visibility = System.Windows.Visibility.Visible;
                        }
                        
                    }
                    
                }
            }
        }

        /// <summary>
        /// Stops both sources regardless of IsLocal and clears the Orb player source.
        /// </summary>
        public void Stop()
        {
            _VidCtrl.Stop();
            _OrbTVPlayer.Stop();
            _OrbTVPlayer.Source = null;
        }

        /// <summary>
        /// Only the local source is restarted here. A negative index means no selection, in which
        /// case nothing starts.
        /// </summary>
        public void Start()
        {
            if (_GuideListing.SelectedIndex >= 0)
            {
                if (IsLocal)
                {
                    _VidCtrl.Start();
                }
            }
        }

        void _StopTV_Click(object sender, RoutedEventArgs e)
        {
            // Calls the instance handler directly with (true, false) to run its stop branch. The
            // EnableTV property value itself is left unchanged.
            OnEnableTVChanged(true, false);

            if (IsLocal)
            {
                // Stop the local tv
                _VidCtrl.Stop();
            }
            else
            {
                // Stop the Orb TV
                _OrbTVPlayer.Stop();
                // Clearing Source after Stop leaves the Orb player with no media, as in Stop().
                _OrbTVPlayer.Source = null;   
            }
        }

        void _BackToLargeBtn_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ChangeToLargeViewEvent, this));
        }

        void _SwitchToLargeBtn_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ChangeToLargeViewEvent, this));
        }

        void _NextChapterBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        void _PrevChapterBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        void _DVDMenuBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        void _SwitchToSmallBtn_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ChangeToSmallViewEvent, this));
        }

        /// <summary>
        /// Leaving fullscreen maps FullscreenTV to NormalTV and FullscreenDVD to NormalDVD, then
        /// asks the host for the large view. Setting NormalTV makes OnViewModeChanged set IsChecked
        /// to false, which it already is, so this handler is not re-entered.
        /// </summary>
        void _SwitchFullscreenBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (ViewMode == ViewMode.FullscreenTV)
                ViewMode = ViewMode.NormalTV;
            else if (ViewMode == ViewMode.FullscreenDVD)
                ViewMode = ViewMode.NormalDVD;
            RaiseEvent(new RoutedEventArgs(ChangeToLargeViewEvent, this));
        }

        /// <summary>
        /// Only the Normal modes move to fullscreen; in any other mode ViewMode is left as it is,
        /// but the fullscreen event is still raised.
        /// </summary>
        void _SwitchFullscreenBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewMode == ViewMode.NormalTV)
                ViewMode = ViewMode.FullscreenTV;
            else if (ViewMode == ViewMode.NormalDVD)
               ViewMode = ViewMode.FullscreenDVD;
            RaiseEvent(new RoutedEventArgs(ChangeToFullscreenViewEvent, this));
        }

        /// <summary>
        /// Bounded at the last item: with 5 items, index 4 stays at 4. The resulting
        /// SelectionChanged restarts the tune timer.
        /// </summary>
        void _ChannelUp_Click(object sender, RoutedEventArgs e)
        {
            if (_GuideListing.SelectedIndex < _GuideListing.Items.Count - 1)
                _GuideListing.SelectedIndex += 1;
        }

        /// <summary>
        /// Bounded at index 0, the message channel, so channel-down never leaves the list.
        /// </summary>
        void _ChannelDown_Click(object sender, RoutedEventArgs e)
        {
            if (_GuideListing.SelectedIndex > 0)
                _GuideListing.SelectedIndex -= 1;
        }

        public bool IsLocal
        {
            get { return (bool)GetValue(IsLocalProperty); }
            set { SetValue(IsLocalProperty, value); }
        }

        /// <summary>
        /// Defaults to false. The constructor sets it from settings, so a value of true goes
        /// through OnIsLocalChanged.
        /// </summary>
        public static readonly DependencyProperty IsLocalProperty =
            DependencyProperty.Register("IsLocal", typeof(bool), typeof(TVViewerCtrl),
            new UIPropertyMetadata(false, OnIsLocalChanged));

        /// <summary>
        /// The change callback catches and logs every exception, so a failure while switching
        /// sources does not propagate out of SetValue.
        /// </summary>
        private static void OnIsLocalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TVViewerCtrl)
            {
                TVViewerCtrl viewer = d as TVViewerCtrl;
                try
                {
                    // only switch to local tv if the local tv is enabled
                    if ((bool)e.NewValue == true && Properties.Settings.Default.DisableLocalTV)
                        return;
                    viewer.OnIsLocalChanged((bool)e.OldValue, (bool)e.NewValue);
                }
                catch (Exception em)
                {
                    LogFile.LogLine("TVViewerCtrl::OnIsLocalChanged", "threw an exception", em);
                }
            }
        }

        public bool EnableTV
        {
            get { return (bool)GetValue(EnableTVProperty); }
            set { SetValue(EnableTVProperty, value); }
        }

        public static readonly DependencyProperty EnableTVProperty =
            DependencyProperty.Register("EnableTV", typeof(bool), typeof(TVViewerCtrl),
            new UIPropertyMetadata(false, OnEnableTVChanged));

        /// <summary>
        /// Wraps the instance handler in the same log-and-swallow guard used for IsLocal.
        /// </summary>
        private static void OnEnableTVChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TVViewerCtrl)
            {
                TVViewerCtrl viewer = d as TVViewerCtrl;
                try
                {
                    viewer.OnEnableTVChanged((bool)e.OldValue, (bool)e.NewValue);
                }
                catch (Exception em)
                {
                    LogFile.LogLine("TVViewerCtrl::OnEnableTVChanged", "threw an exception", em);
                }
            }
        }

        public ViewMode ViewMode
        {
            get { return (ViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode", typeof(ViewMode), typeof(TVViewerCtrl),
            new UIPropertyMetadata(ViewMode.NormalTV, OnViewModeChanged));

        /// <summary>
        /// Unlike the other callbacks, this one has no exception guard. A storyboard missing from
        /// resources makes TryFindResource return null, and the Remove or Begin call then throws.
        /// </summary>
        private static void OnViewModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TVViewerCtrl)
            {
                TVViewerCtrl viewer = d as TVViewerCtrl;
                viewer.OnViewModeChanged((ViewMode)e.OldValue, (ViewMode)e.NewValue);
            }
        }

        /// <summary>
        /// Bubbling events let a parent handle the actual resizing; this control only raises them.
        /// </summary>
        public static readonly RoutedEvent ChangeToSmallViewEvent =
            EventManager.RegisterRoutedEvent("ChangeToSmallView", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TVViewerCtrl));

        public event RoutedEventHandler ChangeToSmallView
        {
            add { AddHandler(ChangeToSmallViewEvent, value); }
            remove { RemoveHandler(ChangeToSmallViewEvent, value); }
        }

        public static readonly RoutedEvent ChangeToLargeViewEvent =
            EventManager.RegisterRoutedEvent("ChangeToLargeView", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TVViewerCtrl));

        public event RoutedEventHandler ChangeToLargeView
        {
            add { AddHandler(ChangeToLargeViewEvent, value); }
            remove { RemoveHandler(ChangeToLargeViewEvent, value); }
        }

        public static readonly RoutedEvent ChangeToFullscreenViewEvent =
            EventManager.RegisterRoutedEvent("ChangeToFullscreenView", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TVViewerCtrl));

        public event RoutedEventHandler ChangeToFullscreenView
        {
            add { AddHandler(ChangeToFullscreenViewEvent, value); }
            remove { RemoveHandler(ChangeToFullscreenViewEvent, value); }
        }

        /// <summary>
        /// Acts only while EnableTV is true. A true value hides the Orb player, stops Orb TV,
        /// starts the local source and rebinds the guide to the local list. A false value stops the
        /// local source and, if logged in, starts Orb TV and binds the Orb items. With TV disabled,
        /// the guide is unbound instead.
        /// </summary>
        private void OnIsLocalChanged(bool oldValue, bool newValue)
        {
            bool orbMode = newValue;
            if (EnableTV)
            {
                if (orbMode)
                {
                    _OrbTVPlayer.Visibility = System.Windows.Visibility.Hidden;
                    if (_Orb != null)
                    {
                        _Orb.StopTV();
                    }
                    _LocalTV.Start();

                    SetGuideItemsSource(_LocalTV, "LocalGuide");
                }
                else
                {
                    _VidCtrl.Visibility = System.Windows.Visibility.Hidden;
                    _LocalTV.Stop();
                    if (_Orb != null && _Orb.IsLoggedIn)
                    {
                        _Orb.StartTV();
                    }

                    // Without a login the guide keeps its previous binding, which may still be the
                    // local guide.
                    if (_Orb != null && _Orb.IsLoggedIn)
                    {
                        SetGuideItemsSource(_Orb, "QueryTVItems");
                    }
                }
            }
            else
            {
                // Clearing ItemsSource also lets OnEnableTVChanged rebind later, since it binds
                // only when no source is set.
                _GuideListing.ItemsSource = null;
                _OrbGuideMessageText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The path names a property on the source object; OneWay means the list follows that
        /// collection but never writes back.
        /// </summary>
        private void SetGuideItemsSource(object source, string path)
        {
            Binding tvGuideBinding = new Binding(path);
            tvGuideBinding.Source = source;
            tvGuideBinding.Mode = BindingMode.OneWay;
            // Selection is set to the message channel after the new guide is bound, so a switched
            // source starts on the new list's first item and never keeps an index from the old one.
            _GuideListing.SetBinding(ItemsControl.ItemsSourceProperty, tvGuideBinding);
            _GuideListing.SelectedIndex = 0;
            // Index 0 is the message channel, so its text is made visible to match the new
            // selection.
            _OrbGuideMessageText.Visibility = Visibility.Visible;
        }

        private void OnEnableTVChanged(bool oldValue, bool newValue)
        {
            bool shouldEnable = newValue;

            // Enabling starts the active source and binds a guide only when none is bound. This
            // way an existing binding and its selection survive a disable and re-enable.
            if (shouldEnable)
            {
                if (IsLocal)
                {
                    _OrbGuideMessageText.Visibility = Visibility.Collapsed;
                    _LocalTV.Start();
                    if (_GuideListing.ItemsSource == null)
                    {
                        SetGuideItemsSource(_LocalTV, "LocalGuide");
                    }
                }
                else if (_Orb != null && _Orb.IsLoggedIn)
                {
                    if (_Orb.IsLoggedIn)
                    {
                        _Orb.StartTV();
                    }
                    if (_GuideListing.ItemsSource == null)
                    {
                        SetGuideItemsSource(_Orb, "QueryTVItems");
                    }
                }

                // Restarting the timer re-tunes the current selection two seconds after enabling,
                // the same way a guide change would.
                if (_GuideListing.SelectedItem != null)
                {
                    _SelectionTimer.Stop();
                    _SelectionTimer.Start();
                }
            }
            else // should stop
            {
                // Only the source matching IsLocal is stopped; the guide binding is left in place.
                if (IsLocal)
                {
                    _LocalTV.Stop();
                }
                else if (_Orb != null)
                {
                    _Orb.StopTV();
                }
                _OrbGuideMessageText.Visibility = Visibility.Collapsed;
            }
        }

        private void SelectOrbItem(OrbTVGuideItem item)
        {
            if (item != null)
            {
                // An empty MediumID is treated as no channel: every stream is cancelled and the
                // player is cleared.
                if (string.IsNullOrEmpty(item.OrbItem.MediumID))
                {
                    OrbItem.CancelAnyStream();
                    _OrbTVPlayer.Source = null;
                }
                else
                {
                    // The player Source is bound to the item's Url instead of being copied, so it
                    // follows that property once the async request sets it.
                    System.Windows.Data.Binding desBinding = new System.Windows.Data.Binding("Url");
                    desBinding.Source = item;
                    desBinding.Mode = BindingMode.OneWay;
                    _OrbTVPlayer.SetBinding(MediaPlayerHost.SourceProperty, desBinding);
                    item.GetStreamAsync();
                    // Assigned with =, this replaces any earlier error handler on the item and
                    // shows the same error text as MediaFailed.
                    item.StreamErrored = new OrbTVGuideItem.GetStreamErroredHandler(
                        delegate(string url, GetStreamResult result)
                        {
                            _OrbGuideMessageText.Text = (string)this.TryFindResource("StrErrorPlayingTVOrb");
                            _OrbGuideMessageText.Visibility = Visibility.Visible;
                        });
                }
            }
        }

        /// <summary>
        /// Removes the storyboard of the mode being left so its held values do not compete with the
        /// new mode's storyboard. Each mode's case names the same resource key as in
        /// OnViewModeChanged.
        /// </summary>
        private void ClearOldViewMode(ViewMode oldMode)
        {
            switch (oldMode)
            {
                case ViewMode.NormalTV:
                    Storyboard NormalTVTimeLine = TryFindResource("OnNormalTVViewTimeline") as Storyboard;
                    NormalTVTimeLine.Remove(this);
                    break;
                case ViewMode.SmallTV:
                    Storyboard SmallTVTimeLine = TryFindResource("OnSmallTVViewTimeline") as Storyboard;
                    SmallTVTimeLine.Remove(this);
                    break;
                case ViewMode.FullscreenTV:
                    Storyboard FullscreenTVTimeLine = TryFindResource("OnFullScreenTVViewTimeline") as Storyboard;
                    FullscreenTVTimeLine.Remove(this);
                    break;
                case ViewMode.NormalDVD:
                    Storyboard NormalDVDTimeLine = TryFindResource("OnNormalDVDViewTimeline") as Storyboard;
                    NormalDVDTimeLine.Remove(this);
                    break;
                case ViewMode.FullscreenDVD:
                    Storyboard FullscreenDVDTimeLine = TryFindResource("OnNormalDVDViewTimeline") as Storyboard;
                    FullscreenDVDTimeLine.Remove(this);
                    break;
                case ViewMode.SmallDVD:
                    Storyboard SmallDVDTimeLine = TryFindResource("OnSmallDVDViewTimeline") as Storyboard;
                    SmallDVDTimeLine.Remove(this);
                    break;
            }
        }
        private void OnViewModeChanged(ViewMode oldMode, ViewMode newMode)
        {
            // Clearing runs before the new storyboard begins, so the new animation starts from the
            // base values.
            ClearOldViewMode(oldMode);

            switch (newMode)
            {
                case ViewMode.NormalTV:
                    Storyboard NormalTVTimeLine = TryFindResource("OnNormalTVViewTimeline") as Storyboard;
                    // Begun controllable so ClearOldViewMode can remove it on the next mode
                    // change.
                    NormalTVTimeLine.Begin(this, true);
                    // Keeps the fullscreen toggle unchecked when the control returns to NormalTV
                    // by any route, such as a view-change request from the host.
                    _SwitchFullscreenBtn.IsChecked = false;
                    break;
                case ViewMode.SmallTV:
                    Storyboard SmallTVTimeLine = TryFindResource("OnSmallTVViewTimeline") as Storyboard;
                    SmallTVTimeLine.Begin(this, true);
                    break;
                case ViewMode.FullscreenTV:
                    Storyboard FullscreenTVTimeLine = TryFindResource("OnFullScreenTVViewTimeline") as Storyboard;
                    FullscreenTVTimeLine.Begin(this, true);
                    break;
                case ViewMode.NormalDVD:
                    Storyboard NormalDVDTimeLine = TryFindResource("OnNormalDVDViewTimeline") as Storyboard;
                    NormalDVDTimeLine.Begin(this, true);
                    break;
                case ViewMode.FullscreenDVD:
                    Storyboard FullscreenDVDTimeLine = TryFindResource("OnNormalDVDViewTimeline") as Storyboard;
                    FullscreenDVDTimeLine.Begin(this, true);
                    break;
                case ViewMode.SmallDVD:
                    Storyboard SmallDVDTimeLine = TryFindResource("OnSmallDVDViewTimeline") as Storyboard;
                    SmallDVDTimeLine.Begin(this, true);
                    break;
            }
        }
    }
}
