/*
 * Event data carrying a single frame index, fixed at construction.
 */
namespace DalneTec.Devices.Api.Level2;

public class FramePositionChangedEventArgs : EventArgs
{
    public FramePositionChangedEventArgs(int frameIndex)
    {
        FrameIndex = frameIndex;
    }

    public int FrameIndex { get; }
}
