/*
 * Event data carrying a single playing flag, fixed at construction.
 */
namespace DalneTec.Devices.Api.Level2;

public class PlaybackStateChangedEventArgs : EventArgs
{
    public PlaybackStateChangedEventArgs(bool isPlaying)
    {
        IsPlaying = isPlaying;
    }

    public bool IsPlaying { get; }
}
