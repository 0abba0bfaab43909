using System;

namespace Ixdalio.WPF.Windows.MSSearchDB
{
    /// <summary>
    /// What a query found of one file. MediaDuration is in 100 ns ticks, as text.
    /// </summary>
    public class FindFileInfo
    {
        public string Url;
        public string ItemNameDisplay;
        public string Size;
        public string ItemTypeText;
        public string FileExtension;
        public string MediaDuration;
        public string MusicAlbumArtist;
        public string MusicAlbumTitle;
        public int PixelWidth;
        public int PixelHeight;
        public DateTime ModifiedDate;
        public DateTime PhotoDateTaken;
    }
}
