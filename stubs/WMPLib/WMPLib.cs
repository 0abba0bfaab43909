// Stand-in for Windows Media Player's COM library (WMPLib). It declares only the members that
// WPFCommonUI calls. WindowsMediaPlayer opens media items that know their address and title; a
// local file's length and picture size are read from the file (TagLibSharp), a stream's are 0; it
// decodes nothing, and other tags are empty.
using System;
using System.IO;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsMediaEnded = 8
    }

    public enum WMPOpenState
    {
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
        bool _PropertiesRead;
        double _Duration;
        int _Width;
        int _Height;

        public Media(string url)
        {
            _Url = url;
        }

        public string sourceURL { get { return _Url; } }
        public int imageSourceWidth { get { ReadProperties(); return _Width; } }
        public int imageSourceHeight { get { ReadProperties(); return _Height; } }
        public double duration { get { ReadProperties(); return _Duration; } }

        public string getItemInfo(string bstrItemName)
        {
            if (bstrItemName == "Title")
                return Path.GetFileNameWithoutExtension(_Url);
            if (bstrItemName == "WM/VideoHeight" && imageSourceHeight > 0)
                return imageSourceHeight.ToString();
            return string.Empty;
        }

        /// <summary>
        /// Reads the length and picture size of a local file once. A stream, a missing file or one
        /// whose format is not known keeps 0, as a live stream does.
        /// </summary>
        void ReadProperties()
        {
            if (_PropertiesRead)
                return;
            _PropertiesRead = true;
            string path = LocalPath;
            if (path == null || !File.Exists(path))
                return;
            try
            {
                using (TagLib.File file = TagLib.File.Create(path))
                {
                    if (file.Properties != null)
                    {
                        _Duration = file.Properties.Duration.TotalSeconds;
                        _Width = file.Properties.VideoWidth;
                        _Height = file.Properties.VideoHeight;
                    }
                }
            }
            catch (TagLib.UnsupportedFormatException)
            {
            }
            catch (TagLib.CorruptFileException)
            {
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The file's path when the address is a local file, else null.
        /// </summary>
        string LocalPath
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(_Url, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : null;
            }
        }

        public bool IsMissing
        {
            get { return LocalPath != null && !File.Exists(LocalPath); }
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
