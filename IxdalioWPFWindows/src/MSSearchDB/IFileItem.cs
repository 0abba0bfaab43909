using System;
using System.Windows.Media;

namespace Ixdalio.WPF.Windows.MSSearchDB
{
    /// <summary>
    /// A media file, local or remote, as the views show it.
    /// </summary>
    public interface IFileItem
    {
        string ItemNameDisplay { get; }
        string Description { get; }
        string FolderPath { get; }
        string MusicAlbumArtist { get; }
        string MusicAlbumTitle { get; }
        DateTime PhotoDateTaken { get; }
        int Duration { get; }
        int PixelWidth { get; }
        object Tag { get; set; }
        ImageSource GetIconNow();
    }
}
