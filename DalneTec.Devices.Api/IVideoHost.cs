/*
 * Contract for a named video source that exposes its ROI configuration and returns image frames on
 * request.
 */
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;

namespace DalneTec.Devices.Api;

public interface IVideoHost
{
    string Name { get; }
    bool UsesLockedBuffers { get; }
    bool PubliclyVisible { get; }
    RoiConfiguration RoiConfiguration { get; }
    ImageFrame GetImageFrame();
}
