/*
 * Holds result codes and a flat record for browsing media on a remote server. It covers login,
 * operation and stream outcomes, icons, the query type and one item's metadata.
 */
using System;

namespace ZaldaRex
{
    public enum OrbLoginResult
    {
        Success = 0,
        BadUsernamePassword = 1,
        CantConnect = 2
    }

    public enum OrbOperationResult
    {
        /// <summary>
        /// Zero is None, so an unassigned field reads as None rather than Success.
        /// </summary>
        None = 0,
        Success = 1,
        NotLoggedIntoOrb = 2,
        OrbServerDownAtPC = 3,
        CantConnect = 4
    }

    public enum GetStreamResult
    {
        /// <summary>
        /// No member is zero, so default(GetStreamResult) matches no name.
        /// </summary>
        Success = 1,
        CantConnect = 2,
        Aborted = 3
    }

    public enum DefaultIcon
    {
        None = 0,
        Folder = 1,
        UnknownMusic = 2
    }

    public enum OrbQueryType
    {
        None = 0,
        Photo,
        Video,
        Music
    }

    /// <summary>
    /// As a value type, assignment copies every field, while unset strings stay null.
    /// </summary>
    public struct OrbFileInfo
    {
        public string Name;
        public string Description;
        public string IconUrl;
        public string MediaID;
        public string SessionID;
        public string MusicAlbumArtist;
        public string MusicAlbumTitle;
        public string MediaDuration;
        public string DirectoryPath;
        public int PixelWidth;
        public int PixelHeight;
        public DateTime PhotoDateTaken;
        public DateTime ModifiedDate;
        public OrbQueryType QueryType;
        public int Speed;
    }
}
