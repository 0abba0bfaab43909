/*
 * Names the media playback states; NoMedia is pinned to 0, so it is the enum's default value.
 */
namespace Ixdalio.WPF.Windows.Controls
{
    public enum PlayState
    {
        NoMedia = 0,
        Playing,
        Pausing,
        Stopped
    }
}
