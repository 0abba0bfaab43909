using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixdalio.WPF.Windows.MSSearchDB
{
    /// <summary>
    /// Represents a found file item.
    /// </summary>
    public class FileItem : INotifyPropertyChanged, IFileItem
    {
        private string _ItemNameDisplay;
        private string _FolderPathDisplay;
        private string _Size;
        private string _FileName;
        private string _Url;
        private int _Duration;
        private ImageSource _Icon;
        private object _Tag;
        private string _MusicAlbumArtist;
        private string _MusicAlbumTitle;
        private string _ItemTypeText;
        private string _Description;
        private int _PixelWidth;
        private int _PixelHeight;

        private DateTime _PhotoDateTaken;
        private DateTime _ModifiedDate;
        private bool _CancelImageLoad;
        private bool _GettingImage;
        private bool _WMPAlreadyTried;
        private string _WMPAlbumArtFilePath;

        /// <summary>
        /// The query options.
        /// </summary>
        protected QueryOptions _QueryOptions;

        /// <summary>
        /// One background thread serves every FileItem; it is started in the static constructor and
        /// runs until ShutdownImageThread sets the abort flag.
        /// </summary>
        private static System.Threading.Thread _ImageThread;
        /// <summary>
        /// This queue is also the lock guarding each item's _GettingImage and _CancelImageLoad
        /// flags.
        /// </summary>
        private static Queue<FileItem> _ImageQueue; // queue of all items needing icons
        private static volatile bool _ThreadAbort;
        private static Ixdalio.WPF.Windows.Vista.ThumbnailCache _ThumbnailCache;

        static FileItem()
        {
            _ThumbnailCache = new Vista.ThumbnailCache();

            _ThreadAbort = false;
            _ImageQueue = new System.Collections.Generic.Queue<FileItem>();
            _ImageThread = new System.Threading.Thread(new System.Threading.ThreadStart(ImageThreadProc));
            _ImageThread.Start();
        }

        /// <summary>
        /// Cancels a pending load when the item is collected; the thread holds no reference once
        /// the item has been dequeued.
        /// </summary>
        ~FileItem() 
        {
            CancelImageLoad();
        }

        /// <summary>
        /// Drops pending requests, but the dequeued items keep _GettingImage set, so their Icon
        /// getter will not enqueue them again.
        /// </summary>
        internal static void ClearImageThread()
        {
            lock (_ImageQueue)
            {
                _ImageQueue.Clear();
            }
        }
        /// <summary>
        /// Call this when the application closes to clean up the
        /// image/icon thread.
        /// </summary>
        public static void ShutdownImageThread()
        {
            lock (_ImageQueue)
            {
                _ImageQueue.Clear();
            }
            // The thread checks this flag once per loop, so it can still finish one SetupIcon or a
            // 100 ms sleep before exiting.
            _ThreadAbort = true;
        }
        #region Image Loader
        private static void ImageThreadProc()
        {
            while (!_ThreadAbort)
            {
                FileItem fi = null;

                lock (_ImageQueue)
                {
                    if (_ImageQueue.Count > 0)
                    {
                        fi = _ImageQueue.Dequeue();
                    }
                }

                if (fi != null)
                {
                    // Cancelled items are skipped here; _GettingImage is still cleared so a later
                    // Icon read can queue the item again.
                    if (!fi._CancelImageLoad)
                    {
                        fi.SetupIcon();
                    }

                    lock (_ImageQueue)
                    {
                        fi._GettingImage = false;
                    }
                }
                else // Nothing in the queue.  Put the thread to sleep.
                {
                    // Polls the queue every 100 ms rather than waiting on a signal.
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        // Gets the icon for a file found in the Windows Search Database.
        // FileItems are put into a queue to have their icons retrieved.
        // A background thread pulls items off the queue to set the icons.
        // If an item's icon is culled before the icon has been loaded
        // (e.g. the item scrolls out of view), a cancel flag is set for
        // that item which causes the icon thread to skip processing.
        private void SetupIcon()
        {
            // Runs on the image thread, or on the caller's thread from GetIconNow; every bitmap is
            // frozen so it can be used from the UI thread.
            _Icon = null;

            switch (this.Kind)
            {
                case FindKind.Audio:
                case FindKind.Video:
                case FindKind.RecordedTV:
                    if (_ThumbnailCache.IsAvailable)
                    {
                        try { _Icon = _ThumbnailCache.GetImage(_Url, _QueryOptions.ThumbnailDecodeWidth); }
                        catch { _Icon = null; }
                    }

                    // Windows7 ThumbnailCache is not getting icons for mp3 files for some reason...
                    // Try to get the album art from Windows Media Player instead.
                    if (_Icon == null && this.Kind == FindKind.Audio && !_WMPAlreadyTried)
                    {
                        // The player lookup happens at most once per item; the computed album-art
                        // path is kept and reused on later calls.
                        _WMPAlreadyTried = true;
                        WMPLib.IWMPMedia itemInfo;                        
                        itemInfo = Helpers.MSMediaPlayer.Player.newMedia(_Url);
                        string sCollUID = itemInfo.getItemInfo("WM/WMCollectionID");
                        string path = System.IO.Path.GetDirectoryName(_Url);
                        // Album art is looked up beside the file using the collection ID, for
                        // example AlbumArt_{id}_Large.jpg in the song's own folder.
                        _WMPAlbumArtFilePath = System.IO.Path.Combine(path, string.Format("AlbumArt_{0}_Large.jpg", sCollUID));
                    }

                    if (!string.IsNullOrEmpty(_WMPAlbumArtFilePath) && System.IO.File.Exists(_WMPAlbumArtFilePath))
                    {
                        System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
                        bi.BeginInit();
                        bi.DecodePixelWidth = _QueryOptions.ThumbnailDecodeWidth;                          
                        bi.UriSource = new Uri(_WMPAlbumArtFilePath, UriKind.RelativeOrAbsolute);
                        RenderOptions.SetBitmapScalingMode(bi, BitmapScalingMode.LowQuality);
                        bi.EndInit();
                        bi.Freeze();
                        _Icon = bi;
                    }

                    // The system icon is a last resort and is skipped when the query sets
                    // DontGetFileIcon.
                    if (_Icon == null && (_QueryOptions.QueryFlags & QueryFlags.DontGetFileIcon) != QueryFlags.DontGetFileIcon)
                    {
                        _Icon = GetFileIcon();
                    }
                    break;

                case FindKind.Photo:
                    try
                    {
                        // Only these extensions get a thumbnail; other photo types keep a null
                        // icon, so callers see DefaultIcon.
                        switch (System.IO.Path.GetExtension(_Url).ToLower())
                        {
                            case ".png":
                            case ".jpeg":
                            case ".jpg":
                            case ".gif":
                            case ".bmp":
                                if (_ThumbnailCache.IsAvailable)
                                {
                                    try { _Icon = _ThumbnailCache.GetImage(_Url, _QueryOptions.ThumbnailDecodeWidth); }
                                    catch { _Icon = null; }
                                }

                                // The vista thumbnail cache gets system icons for files subsituting the
                                // image type on a blank icon instead of actual image thumbnails.
                                // Here we try to get the thumbnail directly from the file.
                                // Note: This can be sloooowww.
                                if (_Icon == null)
                                {
                                    // Reads the whole file into memory, so large images are slow
                                    // and use a lot of memory; any error is caught below and
                                    // leaves the icon unset.
                                    byte[] data = System.IO.File.ReadAllBytes(_Url);
                                    using (var dataStream = new System.IO.MemoryStream(data))
                                    {
                                        var imgDecoder = BitmapDecoder.Create(dataStream, BitmapCreateOptions.None, BitmapCacheOption.None);
                                        BitmapFrame imgFrame = imgDecoder.Frames[0];

                                        if (imgFrame.Thumbnail != null) // will be null if not available
                                        {
                                            _Icon = imgFrame.Thumbnail;
                                        }
                                        else
                                        {
                                            // create a resized image thumbnail                                            
                                            var transformedB = new TransformedBitmap();
                                            transformedB.BeginInit();
                                            transformedB.Source = imgFrame;
                                            // Fixed width of 240 with the aspect ratio kept, e.g.
                                            // 4000x3000 gives 240x180 and a scale of 0.06 on both
                                            // axes.
                                            int width = 240;
                                            int height = (imgFrame.PixelHeight * width) / imgFrame.PixelWidth;
                                            double scaleX = width / (double)imgFrame.PixelWidth;
                                            double scaleY = height / (double)imgFrame.PixelHeight;

                                            var tg = new TransformGroup();
                                            tg.Children.Add(new ScaleTransform(scaleX, scaleY));
                                            transformedB.Transform = tg;
                                            transformedB.EndInit();
                                            var newFrame = new WriteableBitmap(transformedB);
                                            newFrame.Freeze();
                                            _Icon = newFrame;
                                        }
                                    }
                                    // An embedded thumbnail is frozen here as well so it can cross
                                    // threads.
                                    _Icon.Freeze();
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    break;  

                default:
                    _Icon = GetFileIcon();
                    break;
            }
            // Raised from whichever thread ran SetupIcon, normally the image thread.
            NotifyPropertyChanged("Icon");
        }

        // Gets the small system icon for a file
        private System.Windows.Media.ImageSource GetFileIcon()
        {
            System.Windows.Media.ImageSource ret = null;
            // The system icon is always rendered at 32x32 and the native handle is destroyed after
            // it is copied.
            System.Windows.Media.Imaging.BitmapSizeOptions bso = System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(32, 32);
            System.Windows.Media.Imaging.BitmapSource bs;
            Ixdalio.WPF.Win32.SHFILEINFO shfi = new Ixdalio.WPF.Win32.SHFILEINFO();

            // Forward slashes are converted to backslashes because the shell call expects a
            // Windows path.
            if (Ixdalio.WPF.Win32.Win32Methods.SHGetFileInfo(this._Url.Replace('/', '\\'), 0, ref shfi,
                            (uint)System.Runtime.InteropServices.Marshal.SizeOf(shfi), Ixdalio.WPF.Win32.SHGFI.Icon) != IntPtr.Zero)
            {
                bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                            shfi.hIcon,
                            new System.Windows.Int32Rect(0, 0, 32, 32),
                            bso);
                bs.Freeze();
                Ixdalio.WPF.Win32.Win32Methods.DestroyIcon(shfi.hIcon);
                ret = bs;
            }

            return (ret);
        }
        #endregion

        public FileItem(FindFileInfo info, QueryOptions options)
        {
            _Url = info.Url;
            _ItemNameDisplay = info.ItemNameDisplay;
            _FolderPathDisplay = System.IO.Path.GetDirectoryName(_Url);
            _Size = info.Size;
            _FileName = System.IO.Path.GetFileName(_Url);
            _ItemTypeText = info.ItemTypeText;

            if (!string.IsNullOrEmpty(info.MediaDuration))
            {
                // The duration is given in 100 ns ticks; dividing by 10000 gives milliseconds,
                // e.g. 1800000000 becomes 180000 (three minutes). A value that is not a number
                // throws.
                long llDuration = Int64.Parse(info.MediaDuration) / 10000;
                _Duration = (int)llDuration;
            }
            else
            {
                _Duration = -1;
            }

            _MusicAlbumArtist = info.MusicAlbumArtist;
            _MusicAlbumTitle = info.MusicAlbumTitle;
            _PixelHeight = info.PixelHeight;
            _PixelWidth = info.PixelWidth;

            _PhotoDateTaken = info.PhotoDateTaken;
            _ModifiedDate = info.ModifiedDate;
            _CancelImageLoad = false;

            _QueryOptions = options;
            _Icon = null;
            _Tag = null;

            _GettingImage = false;
            _Description = null;

            _WMPAlreadyTried = false;
            _WMPAlbumArtFilePath = null;
        }

        /// <summary>
        /// Constructor for a new FileItem from just a file path string.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <param name="options">The QueryOptions for this file.</param>
        public FileItem(string filePath, QueryOptions options)
        {
            _ItemNameDisplay = System.IO.Path.GetFileName(filePath);
            _FileName = System.IO.Path.GetFileName(filePath);
            _FolderPathDisplay = System.IO.Path.GetDirectoryName(filePath);
            _Url = filePath;
            _Duration = -1;
            _MusicAlbumArtist = null;
            _MusicAlbumTitle = null;
            _ItemTypeText = null;
            _CancelImageLoad = false;
            _QueryOptions = options;
            _GettingImage = false;
            _Description = null;
            _Icon = null;
            _Tag = null;
            _WMPAlreadyTried = false;
            _WMPAlbumArtFilePath = null;
        }

        /// <summary>
        /// Only an item that is still queued is flagged; the flag is cleared again the next time
        /// Icon queues it.
        /// </summary>
        public void CancelImageLoad()
        {
            lock (_ImageQueue)
            {
                if (_GettingImage)
                {
                    _CancelImageLoad = true;
                    _GettingImage = false;
                }
            }
        }

        /// <summary>
        /// Gets whether this item is an HD video.
        /// </summary>
        public bool IsHDVideo
        {
            // Anything taller than 480 pixels counts as HD; DVD means at most 480 tall and a width
            // from 641 to 720.
            get { return (_QueryOptions.Kind == FindKind.Video && this.PixelHeight > 480); }
        }

        /// <summary>
        /// Gets whether this item is a DVD quality video.
        /// </summary>
        public bool IsDVDVideo
        {
            get { return (_QueryOptions.Kind == FindKind.Video && this.PixelHeight <= 480
                && this.PixelWidth <= 720 && this.PixelWidth > 640); }
        }

        public string ItemNameDisplay
        {
            get { return (_ItemNameDisplay); }            
        }

        public string FolderPath
        {
            get { return (_FolderPathDisplay); }
        }

        public string Size
        {
            get { return (_Size); }
        }

        public string FileName
        {
            get { return (_FileName); }
        }

        public string GetUrl()
        {
            return (_Url);
        }

        public string Url
        {
            get { return (_Url); }
        }

        public string LocalFilePath
        {
            get { return (_Url); }
        }

        /// <summary>
        /// Returns the video/audio duration in milliseconds,
        /// or -1 if not available.
        /// </summary>
        public int Duration
        {
            get { return (_Duration); }
        }

        public string Description
        {
            get
            {
                // An explicit description wins over the defaults that depend on Kind.
                if (!string.IsNullOrEmpty(_Description))
                {
                    return (_Description);
                }

                switch (_QueryOptions.Kind)
                {
                    case FindKind.Audio:
                        if (!string.IsNullOrEmpty(this.MusicAlbumTitle))
                        {
                            return (this.MusicAlbumTitle);
                        }
                        return (this.ItemTypeText);

                    case FindKind.Documents:
                        return (this.ItemTypeText);

                    case FindKind.Photo:
                        return (this.FolderPath);

                    case FindKind.Video:
                        return (this.FolderPath);

                    default:
                        return (null);
                } 
            }
        }

        /// <summary>
        /// Gets the icon for this file item. The icon is retrieved in a background
        /// thread which pulls items from the static _ImageQueue.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                // The first read of a missing icon queues the item once; until it loads,
                // DefaultIcon is returned if one is set.
                if (_Icon == null && _Url != null && !_GettingImage)
                {
                    lock (_ImageQueue)
                    {
                        _GettingImage = true;
                        _CancelImageLoad = false;
                        _ImageQueue.Enqueue(this);
                    }
                }

                if (_Icon == null && _QueryOptions.DefaultIcon != null)
                {
                    return (_QueryOptions.DefaultIcon);
                }
                return (_Icon);
            }
        }

        /// <summary>
        /// Gets whether the icon for this file item has been loaded.
        /// </summary>
        public bool IsIconLoaded
        {
            get { return (_Icon != null); }
        }

        /// <summary>
        /// Gets the icon for this file immediately versus waiting for the background
        /// thread to load it.
        /// </summary>
        /// <returns></returns>
        public ImageSource GetIconNow()
        {
            if (_Icon == null)
            {
                SetupIcon();
            }

            if (_Icon == null && _QueryOptions.DefaultIcon != null)
            {
                return (_QueryOptions.DefaultIcon);
            }
            return (_Icon);
        }

        public ImageSource DefaultIcon
        {
            get { return _QueryOptions.DefaultIcon; }
        }

        /// <summary>
        /// Returns the pixel width for image images.  Will be 0 if not
        /// an image file.
        /// </summary>
        public int PixelWidth
        {
            get { return (_PixelWidth); }
        }

        /// <summary>
        /// Returns the pixel height for image images.  Will be 0 if not
        /// an image file.
        /// </summary>
        public int PixelHeight
        {
            get { return (_PixelHeight); }
        }

        /// <summary>
        /// Gets/Sets an optional user-defined value for the file item.
        /// </summary>
        public object Tag
        {
            get { return (_Tag); }
            set { _Tag = value; NotifyPropertyChanged("Tag"); }
        }

        public DateTime PhotoDateTaken
        {
            get { return (_PhotoDateTaken); }
        }

        public DateTime ModifiedDate
        {
            get { return (_ModifiedDate); }
        }

        public FindKind Kind
        {
            get { return _QueryOptions.Kind; }
        }

        public string MusicAlbumArtist
        {
            get { return (_MusicAlbumArtist); }
        }

        public string MusicAlbumTitle
        {
            get { return (_MusicAlbumTitle); }
        }

        /// <summary>
        /// Gets the file type description, e.g. AVI file, MP3 File, and such.
        /// </summary>
        public string ItemTypeText
        {
            get { return (_ItemTypeText); }
        }

        #region INotifyPropertyChanged Event
        /// <summary>
        /// Event fired when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

    }
}
