namespace DalneTec.Common.Enumerations;

/// <summary>
/// Explicit values keep each code fixed if members are reordered; Off is zero.
/// </summary>
public enum BackgroundMode
{
    /// <summary>
    /// Backgroundmode is turned off
    /// </summary>
    Off = 0x00,

    /// <summary>
    /// Imager's internal background compensation is ok
    /// </summary>
    Internal = 0x01,

    /// <summary>
    /// Imager provides background compensation over comms
    /// </summary>
    Comms = 0x02,

    /// <summary>
    /// Imager accepts background compensation from an external input
    /// </summary>
    IO = 0x03,

    Manual = 0x04,
    Disabled = 0x05,
    AutoWithAmbient = 0x06,
    UseAmbientAsBackground = 0x07,
    AirTemperature = 0x08,
    Constant = 0x09,
    BackgroundOff = Off,
    Ambient = UseAmbientAsBackground
}
