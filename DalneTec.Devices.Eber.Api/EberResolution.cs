namespace DalneTec.Devices.Eber.Api;

/// <summary>
/// Resolution mode of the Eber camera; the effective resolution of the image is set in camera settings.
/// These settings do not affect the speed of operation. The Nirvana 2K only.
/// </summary>
public enum EberResolution
{
    /// <summary>
    /// 656x492 pixels total resolution, no assured target. Defends against local heating/cooling but does not see cooler objects in the scene.
    /// </summary>
    Resolution656x492,
    /// <summary>
    /// 656x494 pixels total resolution, 656x492 user pixel area, 656x2 target. Defends against local heating/cooling but does not see cooler objects in the scene.
    /// </summary>
    Resolution656x494,
    /// <summary>
    /// 984x738 pixels total resolution, no assured target. This mode is slower to receive all image packets from the camera.
    /// </summary>
    Resolution984x738,
    /// <summary>
    /// 1968x1476 pixels total resolution, no assured target. This mode is the slowest of the options available from the camera.
    /// </summary>
    Resolution1968x1476,
}
