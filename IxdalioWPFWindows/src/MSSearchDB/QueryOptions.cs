using System;
using System.Windows.Media;

namespace Ixdalio.WPF.Windows.MSSearchDB
{
    /// <summary>
    /// What a query looks for and how its items get their icons.
    /// </summary>
    public class QueryOptions
    {
        private FindKind _Kind;
        private ImageSource _DefaultIcon;
        private int _ThumbnailDecodeWidth;
        private QueryFlags _QueryFlags;
        private string[] _FileExts;

        /// <param name="fileExts">Extensions without the dot; null includes every file.</param>
        public QueryOptions(FindKind kind, ImageSource defaultIcon, int thumbnailDecodeWidth, QueryFlags flags, string[] fileExts)
        {
            _Kind = kind;
            _DefaultIcon = defaultIcon;
            _ThumbnailDecodeWidth = thumbnailDecodeWidth;
            _QueryFlags = flags;
            _FileExts = fileExts;
        }

        public FindKind Kind
        {
            get { return _Kind; }
        }

        public ImageSource DefaultIcon
        {
            get { return _DefaultIcon; }
        }

        public int ThumbnailDecodeWidth
        {
            get { return _ThumbnailDecodeWidth; }
        }

        public QueryFlags QueryFlags
        {
            get { return _QueryFlags; }
        }

        /// <summary>
        /// One leading dot is stripped from ext; the match ignores case.
        /// </summary>
        public bool IsFileIncluded(string ext)
        {
            if (_FileExts == null)
                return true;
            if (!string.IsNullOrEmpty(ext) && ext[0] == '.')
                ext = ext.Remove(0, 1);
            foreach (string test in _FileExts)
            {
                if (string.Equals(ext, test, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
