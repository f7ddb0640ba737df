/*
 * Devices are sorted into camera, spot, actuator and virtual kinds.
 */
namespace DalneTec.Common.Enumerations;

public enum DeviceCategory
{
    Camera,
    Spot,
    Actuator,
    Virtual
}
