/*
 * Player states; Unloaded is explicitly zero, so default(PlayState) is Unloaded.
 */
namespace ProFit.Application.Main.MediaPlayer
{
    public enum PlayState
    {
        Unloaded = 0,
        Stopped,
        Playing,
        Paused,
        Recording
    }
}
