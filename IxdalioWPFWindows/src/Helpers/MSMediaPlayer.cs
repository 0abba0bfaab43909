namespace Ixdalio.WPF.Windows.Helpers
{
    /// <summary>
    /// One Windows Media Player object, made on first use, shared by everything that reads media
    /// information.
    /// </summary>
    public static class MSMediaPlayer
    {
        private static WMPLib.WindowsMediaPlayer _Player;

        public static WMPLib.WindowsMediaPlayer Player
        {
            get
            {
                if (_Player == null)
                    _Player = new WMPLib.WindowsMediaPlayer();
                return _Player;
            }
        }
    }
}
