/*
 * Seven kinds of frame data, from Temperature as 0 to LWIR as 6.
 */
namespace DalneTec.Common.Imaging;

public enum FrameDataType
{
    Temperature,
    Brightness,
    TemperaturesC,
    Blackbody_LBC7plus,
    Byte,
    TemperatureLinear,
    LWIR
}
