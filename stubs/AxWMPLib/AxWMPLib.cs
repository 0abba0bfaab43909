// Stand-in for the Windows Media Player ActiveX control (AxWMPLib.AxWindowsMediaPlayer): a black
// Windows Forms control shaped like the AxHost wrapper, with the members WPFCommonUI calls. It
// keeps the player's state and raises its events (buffering, open, play state, error), and moves the
// position on while playing, ending media of a known length at its end; it decodes and shows
// nothing.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WMPLib;

namespace AxWMPLib
{
    public class _WMPOCXEvents_BufferingEvent
    {
        public bool start;
        public _WMPOCXEvents_BufferingEvent(bool start) { this.start = start; }
    }

    public class _WMPOCXEvents_OpenStateChangeEvent
    {
        public int newState;
        public _WMPOCXEvents_OpenStateChangeEvent(int newState) { this.newState = newState; }
    }

    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;
        public _WMPOCXEvents_PlayStateChangeEvent(int newState) { this.newState = newState; }
    }

    public class _WMPOCXEvents_MediaErrorEvent
    {
        public object pMediaObject;
        public _WMPOCXEvents_MediaErrorEvent(object pMediaObject) { this.pMediaObject = pMediaObject; }
    }

    public class _WMPOCXEvents_DoubleClickEvent
    {
    }

    public class _WMPOCXEvents_MouseMoveEvent
    {
    }

    public delegate void _WMPOCXEvents_BufferingEventHandler(object sender, _WMPOCXEvents_BufferingEvent e);
    public delegate void _WMPOCXEvents_OpenStateChangeEventHandler(object sender, _WMPOCXEvents_OpenStateChangeEvent e);
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);
    public delegate void _WMPOCXEvents_MediaErrorEventHandler(object sender, _WMPOCXEvents_MediaErrorEvent e);
    public delegate void _WMPOCXEvents_DoubleClickEventHandler(object sender, _WMPOCXEvents_DoubleClickEvent e);
    public delegate void _WMPOCXEvents_MouseMoveEventHandler(object sender, _WMPOCXEvents_MouseMoveEvent e);

    public class AxWindowsMediaPlayer : Control, ISupportInitialize, IWMPSettings, IWMPControls
    {
        readonly Timer _Clock = new Timer();
        IWMPMedia _CurrentMedia;
        double _Position;
        DateTime _PlayStarted;
        double _PositionAtStart;
        bool _Playing;

        public AxWindowsMediaPlayer()
        {
            BackColor = System.Drawing.Color.Black;
            _Clock.Interval = 250;
            _Clock.Tick += new EventHandler(_Clock_Tick);
        }

        public event _WMPOCXEvents_BufferingEventHandler Buffering;
        public event _WMPOCXEvents_OpenStateChangeEventHandler OpenStateChange;
        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_MediaErrorEventHandler MediaError;
        public event _WMPOCXEvents_DoubleClickEventHandler DoubleClickEvent;
        public event _WMPOCXEvents_MouseMoveEventHandler MouseMoveEvent;

        /// <summary>
        /// Only stored in this stub. In the AxHost wrapper, OcxState carries the control's saved
        /// property state into the ActiveX control.
        /// </summary>
        public AxHost.State OcxState { get; set; }
        public string uiMode { get; set; }
        public bool stretchToFit { get; set; }
        public bool Ctlenabled { get; set; }
        public IWMPSettings settings { get { return this; } }
        public IWMPControls Ctlcontrols { get { return this; } }
        /// <summary>
        /// Stored but never read here. The real player starts media as soon as it is set while
        /// autoStart is on, which is its default; in this stub play must always be called.
        /// </summary>
        public bool autoStart { get; set; }
        public bool mute { get; set; }
        public int volume { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public IWMPMedia newMedia(string bstrURL)
        {
            return new WindowsMediaPlayer().newMedia(bstrURL);
        }

        public IWMPMedia currentMedia
        {
            get { return _CurrentMedia; }
            set
            {
                Halt(WMPPlayState.wmppsStopped);
                _CurrentMedia = value;
                _Position = 0;
                if (value == null)
                    return;
                if (value is Media && ((Media)value).IsMissing)
                {
                    if (MediaError != null)
                        MediaError(this, new _WMPOCXEvents_MediaErrorEvent(value));
                }
                else
                {
                    // A stream from the network is buffered before it opens.
                    Uri uri;
                    bool remote = Uri.TryCreate(value.sourceURL, UriKind.Absolute, out uri) && !uri.IsFile;
                    if (remote && Buffering != null)
                        Buffering(this, new _WMPOCXEvents_BufferingEvent(true));
                    // The real control reports a series of open states on its way to
                    // wmposMediaOpen. This stub raises only that last one, at once, inside the
                    // setter.
                    if (OpenStateChange != null)
                        OpenStateChange(this, new _WMPOCXEvents_OpenStateChangeEvent((int)WMPOpenState.wmposMediaOpen));
                    if (remote && Buffering != null)
                        Buffering(this, new _WMPOCXEvents_BufferingEvent(false));
                }
            }
        }

        public void close()
        {
            currentMedia = null;
        }

        public double currentPosition
        {
            // While playing, the position comes from the wall clock since play was called, not
            // from decoded media. It keeps moving even where the real player would stall to
            // buffer.
            get { return _Playing ? _PositionAtStart + (DateTime.Now - _PlayStarted).TotalSeconds : _Position; }
            set
            {
                _Position = _PositionAtStart = value;
                _PlayStarted = DateTime.Now;
            }
        }

        public void play()
        {
            if (_CurrentMedia == null || _Playing)
                return;
            _PositionAtStart = _Position;
            _PlayStarted = DateTime.Now;
            _Playing = true;
            _Clock.Start();
            RaisePlayState(WMPPlayState.wmppsPlaying);
        }

        public void pause()
        {
            if (_Playing)
                Halt(WMPPlayState.wmppsPaused);
        }

        public void stop()
        {
            Halt(WMPPlayState.wmppsStopped);
            _Position = 0;
        }

        void Halt(WMPPlayState state)
        {
            if (!_Playing)
                return;
            _Position = currentPosition;
            _Playing = false;
            _Clock.Stop();
            RaisePlayState(state);
        }

        void _Clock_Tick(object sender, EventArgs e)
        {
            double duration = _CurrentMedia == null ? 0 : _CurrentMedia.duration;
            if (duration > 0 && currentPosition >= duration)
            {
                Halt(WMPPlayState.wmppsMediaEnded);
                _Position = duration;
            }
        }

        void RaisePlayState(WMPPlayState state)
        {
            if (PlayStateChange != null)
                PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent((int)state));
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (DoubleClickEvent != null)
                DoubleClickEvent(this, new _WMPOCXEvents_DoubleClickEvent());
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (MouseMoveEvent != null)
                MouseMoveEvent(this, new _WMPOCXEvents_MouseMoveEvent());
        }
    }
}
