/*
 * Devices supported for SDS, including a camera simulator.
 */
namespace DalneTec.Common.Enumerations;

public enum SDSSupportedDevices
{
    FTIEA,
    SDS640,
    MWIRSDS,
    CameraSimulator
}
