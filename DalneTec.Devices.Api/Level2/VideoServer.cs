using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;

namespace DalneTec.Devices.Api.Level2;

/// <summary>
/// Serves the frames of one video host (a camera or a processor) to the observers subscribed to
/// its receiver.
/// </summary>
public class VideoServer
{
    private readonly IVideoHost _videoHost;

    public VideoServer(IVideoHost videoHost)
    {
        _videoHost = videoHost;
        VideoReceiver = new VideoReceiver(videoHost);
    }

    public string Name => _videoHost.Name;

    public bool UsesLockedBuffers => _videoHost.UsesLockedBuffers;

    public bool PubliclyVisible => _videoHost.PubliclyVisible;

    public RoiConfiguration RoiConfiguration => _videoHost.RoiConfiguration;

    public VideoReceiver VideoReceiver { get; }

    public ImageFrame GetImageFrame() => _videoHost.GetImageFrame();

    /// <summary>
    /// Called by the host once its current frame has been replaced.
    /// </summary>
    public void NewFrameDataAvailable() => VideoReceiver.OnNewFrame();
}
