namespace DalneTec.Devices.Api.Level2;

/// <summary>
/// Preset configurations a camera offers.
/// </summary>
public class CameraPresets
{
}
