/*
 * Wraps one media record from an Orb server as a bindable item, exposing its name, description,
 * duration, album and photo metadata, and lazily loaded icon and preview images. While no icon is
 * loaded, reading Icon returns a default bitmap chosen by query type and enables a half-second
 * dispatcher timer. When the timer fires, SetupIcon starts a download from IconUrl, and IconLoaded
 * freezes the result, stores it and raises "Icon". Image follows the same download, freeze and
 * notify path against a server preview URL. Setting Icon to null stops the timer and discards any
 * download still in flight.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Ixdalio.WPF;
using System.Windows;
using System.Web;
using System.Windows.Threading;
namespace ZaldaRex
{
    public class OrbFileItem : OrbItem, Ixdalio.WPF.Windows.MSSearchDB.IFileItem
    {
        public delegate void OrbErrorOccurredHandler(OrbOperationResult result);
        public event OrbErrorOccurredHandler OrbErrorOccurred;
        delegate void SetupTimerHandler();
        /// <summary>
        /// Left null by the search-item constructor, so every property that reads it needs an item
        /// built from an OrbFileInfo.
        /// </summary>
        OrbFileInfo _Info;
        string _Name, _Description;

        /// <summary>
        /// -1 marks an unknown duration, both when MediaDuration is null or empty and for search
        /// items.
        /// </summary>
        int _Duration;
        public OrbFileItem(OrbFileInfo info)
            : base(info.SessionID, info.MediaID, info.Speed)
        {
            _Info = info;
            _Name = info.Name;
            _Description = info.Description;

            // Int32.Parse throws on non-numeric text, so a malformed MediaDuration makes
            // construction fail.
            if (!String.IsNullOrEmpty(info.MediaDuration))
                _Duration = Int32.Parse(info.MediaDuration);
            else
                _Duration = -1;

            this._Icon = null;
            this._CancelImageLoad = false;
            // The timer is created through a queued call on the application dispatcher, so it
            // lives on the UI thread. With no running application it stays null, and Icon then
            // never schedules a download.
            if (Application.Current != null && Application.Current.Dispatcher != null)
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new SetupTimerHandler(OnSetupTimer));

        }
        void OnSetupTimer()
        {
            _IconTimer = new DispatcherTimer();
            _IconTimer.Interval = TimeSpan.FromSeconds(0.5);
            _IconTimer.Tick += new EventHandler(_IconTimer_Tick);
        }

        //search item
        public OrbFileItem(BitmapSource defaultIcon, string name, string description)
        {
            // Search items get a fixed icon and no _Info, and _IconTimer stays null for them.
            _Name = name;
            _Description = description;
            this._Icon = defaultIcon;
            _Duration = -1;
        }


        void _IconTimer_Tick(object sender, EventArgs e)
        {
            // Disabling first makes each enable produce one tick and one download attempt; Icon
            // re-enables the timer on later reads while _Icon is still null.
            _IconTimer.IsEnabled = false;
            SetupIcon();
        }

        void SetupIcon()
        {
            BitmapImage icon = new BitmapImage();
            icon.DownloadCompleted += new EventHandler(icon_DownloadCompleted);
            icon.BeginInit();
            // If building the Uri or EndInit throws, for example when IconUrl is null or relative,
            // the method returns quietly and _Icon stays null.
            try
            {
                icon.UriSource = new Uri(IconUrl, UriKind.Absolute);
                icon.EndInit();
            }
            catch
            {
                return;
            }
            // A source that finishes inside EndInit is stored at once; otherwise
            // icon_DownloadCompleted stores it when the download ends.
            if (!icon.IsDownloading)
                IconLoaded(icon);
        }

        public int Duration
        {
            get
            {
                return _Duration;
            }
        }
        public string FolderPath
        {
            get
            {
                return _Info.DirectoryPath;
            }
        }

        public string ItemNameDisplay
        {
            get
            {
                return _Name;
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
        }

        public string MediaID
        {
            get
            {
                return _Info.MediaID;
            }
        }

        public string IconUrl
        {
            get
            {
                return _Info.IconUrl;
            }
        }

        public string MusicAlbumArtist
        {
            get
            {
                return _Info.MusicAlbumArtist;
            }
        }

        public string MusicAlbumTitle
        {
            get
            {
                return _Info.MusicAlbumTitle;
            }
        }


        protected override void NotifyPropertyChanged(string info)
        {
            base.NotifyPropertyChanged(info);
            // Url only forwards UrlStream, so a change to UrlStream is also raised as a change to
            // Url to keep bindings to Url current.
            if (info == "UrlStream")
            {
                NotifyPropertyChanged("Url");
            }
        }

        public string Url
        {
            get
            {
                return this.UrlStream;
            }
        }

        public string LocalFilePath
        {
            get
            {
                return Orb.RemotePathText;
            }
        }



        ImageSource _Image;
        public ImageSource Image
        {
            get
            {
                // The preview is built on first read and then cached.
                if (this._Image == null)
                {
                    BitmapImage image = new BitmapImage();
                    image.DownloadCompleted += new EventHandler(image_DownloadCompleted);
                    image.BeginInit();
                    image.UriSource = new Uri(string.Format("http://{0}/data/image?sid={1}&mediumId={2}&maxWidth={3}&maxHeight={4}",
                        Orb.OrbBaseUrl, _Info.SessionID,
                        this.MediaID, "640", "480"
                        ), UriKind.Absolute);
                    // EndInit failures are swallowed, and the unloaded bitmap is still cached and
                    // returned.
                    try
                    {
                        image.EndInit();
                    }
                    catch { }
                    if (!image.IsDownloading)
                        ImageLoaded(image);
                    this._Image = image;
                }
                return this._Image;
            }
            set
            {
                this._Image = value;
            }
        }
        void IconLoaded(BitmapImage icon)
        {
            // Freezing makes the bitmap immutable so it can be shared across threads before it is
            // stored and announced.
            icon.Freeze();
            this._Icon = icon;
            NotifyPropertyChanged("Icon");
        }
        void ImageLoaded(BitmapImage image)
        {
            image.Freeze();
            this._Image = image;
            NotifyPropertyChanged("Image");
        }

        void image_DownloadCompleted(object sender, EventArgs e)
        {
            BitmapImage image = sender as BitmapImage;
            // The handler detaches itself so the bitmap no longer holds a reference to this item.
            image.DownloadCompleted -= new EventHandler(image_DownloadCompleted);
            ImageLoaded(image);
        }

        /// <summary>
        /// Set when Icon is assigned null, so a download already under way is ignored on
        /// completion; reading Icon clears it again.
        /// </summary>
        bool _CancelImageLoad;
        void icon_DownloadCompleted(object sender, EventArgs e)
        {
            if (!_CancelImageLoad)
            {
                BitmapImage icon = sender as BitmapImage;
                icon.DownloadCompleted -= new EventHandler(icon_DownloadCompleted);
                IconLoaded(icon);
            }
        }

        ImageSource _Icon;
        DispatcherTimer _IconTimer;
        public ImageSource Icon
        {
            get
            {
                
                // Each read while unloaded returns a new default bitmap for Music, Photo or Video
                // and re-enables the timer; any other query type falls through and returns null.
                if (_Icon == null)
                {
                    _CancelImageLoad = false;

                    if (_IconTimer != null)
                        _IconTimer.IsEnabled = true;
                    switch (_Info.QueryType)
                    {
                        case OrbQueryType.Music:
                            return new BitmapImage(Orb.DefaultMusicIcon);

                        case OrbQueryType.Photo:
                            return new BitmapImage(Orb.DefaultPhotoIcon);

                        case OrbQueryType.Video:
                            return new BitmapImage(Orb.DefaultVideoIcon);

                            
                    }
                }
                return _Icon;

            }
            set
            {
                // Clearing the icon cancels both the pending timer tick and any download in
                // flight.
                if (value == null && _IconTimer != null)
                {
                    _IconTimer.IsEnabled = false;
                    _CancelImageLoad = true;
                }
                this._Icon = value;
                
            }
        }

        /// <summary>
        /// Get loaded icon
        /// </summary>
        public ImageSource GetIconNow()
        {
            // Loads without the timer delay; if the download is still running this still returns
            // null, and the icon arrives later through icon_DownloadCompleted.
            if(this._Icon == null)
                SetupIcon();
            return this._Icon;
        }

        public bool IsIconLoaded
        {
            get
            {
                // Default icons returned by the Icon getter are not stored, so this is true only
                // after a real icon or a setter value is assigned.
                return this._Icon != null;
            }
        }

        object _Tag;
        public object Tag
        {
            get
            {
                return _Tag;
            }
            set
            {
                _Tag = value;
                NotifyPropertyChanged("Tag");
            }
        }

        public int PixelWidth
        {
            get
            {
                return _Info.PixelWidth;
            }
        }

        public int PixelHeight
        {
            get
            {
                return _Info.PixelHeight;
            }
        }

        public DateTime PhotoDateTaken
        {
            get { return _Info.PhotoDateTaken; }
        }

        public DateTime ModifiedDate
        {
            get { return _Info.ModifiedDate; }
        }

    }
}
