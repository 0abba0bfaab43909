// Stand-in for Windows Media Player's COM library (WMPLib). It declares only the members that
// WPFCommonUI calls. WindowsMediaPlayer opens media items that know their address and title; it
// decodes nothing, so durations and picture sizes are 0 and other tags are empty.
using System;
using System.IO;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsMediaEnded = 8,
        wmppsReady = 10
    }

    public enum WMPOpenState
    {
        wmposUndefined = 0,
        wmposMediaOpening = 12,
        wmposMediaOpen = 13
    }

    public interface IWMPMedia
    {
        string sourceURL { get; }
        int imageSourceWidth { get; }
        int imageSourceHeight { get; }
        double duration { get; }
        string getItemInfo(string bstrItemName);
    }

    public interface IWMPErrorItem
    {
        int errorCode { get; }
        string errorDescription { get; }
    }

    public interface IWMPMedia2 : IWMPMedia
    {
        IWMPErrorItem Error { get; }
    }

    public interface IWMPSettings
    {
        bool autoStart { get; set; }
        bool mute { get; set; }
        int volume { get; set; }
    }

    public interface IWMPControls
    {
        double currentPosition { get; set; }
        void play();
        void pause();
        void stop();
    }

    /// <summary>
    /// A media item of the stand-in. A local file that does not exist carries an error.
    /// </summary>
    public class Media : IWMPMedia2, IWMPErrorItem
    {
        readonly string _Url;

        public Media(string url)
        {
            _Url = url;
        }

        public string sourceURL { get { return _Url; } }
        public int imageSourceWidth { get { return 0; } }
        public int imageSourceHeight { get { return 0; } }
        public double duration { get { return 0; } }

        public string getItemInfo(string bstrItemName)
        {
            if (bstrItemName == "Title")
                return Path.GetFileNameWithoutExtension(_Url);
            return string.Empty;
        }

        public bool IsMissing
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(_Url, UriKind.Absolute, out uri) && uri.IsFile && !File.Exists(uri.LocalPath);
            }
        }

        public IWMPErrorItem Error { get { return IsMissing ? this : null; } }
        public int errorCode { get { return IsMissing ? unchecked((int)0xC00D1197) : 0; } }
        public string errorDescription { get { return IsMissing ? "The file cannot be found." : string.Empty; } }
    }

    public class WindowsMediaPlayer
    {
        public IWMPMedia newMedia(string bstrURL)
        {
            return new Media(bstrURL);
        }
    }
}
