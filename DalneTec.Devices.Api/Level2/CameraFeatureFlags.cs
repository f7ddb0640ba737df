/*
 * Bit flags for optional camera features; each one is a distinct power of two, so a camera's
 * features combine into one value.
 */
using DalneTec.Common.Enumerations;
using System;

namespace DalneTec.Devices.Api.Level2;

[Flags]
public enum CameraFeatureFlags
{
    None = 0,
    Borescope = 1,
    RetractIndicator = 2,
    ThermocoupleTemperature = 4,
    OnCameraProfiles = 8,
    HasThermocoupleAlarm = 16,
    HasRetractableThermocouple = 32,
    LWIR = 64,
    DALTATOFocus = 128,
    DALTATOGainMode = 256
}
