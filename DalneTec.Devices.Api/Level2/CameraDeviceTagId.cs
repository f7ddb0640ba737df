/*
 * Numbers every camera tag with an explicit integer from 0 through 64, followed by Count.
 */
namespace DalneTec.Devices.Api.Level2;

public enum CameraDeviceTagId
{

    BackgroundTemperature = 0,

    BackgroundTemperatureMode = 1,

    BarrelDistortion = 2,

    CalibrationLabel1 = 3,

    CalibrationLabel2 = 4,

    CalibrationDate = 5,

    /// <summary>
    /// The ambient alarm configuration is followed by high alarm, high warning, low warning and low
    /// alarm; the frame group at 20 to 24 repeats the same order.
    /// </summary>
    AmbientAlarmConfiguration = 6,

    AmbientHighAlarm = 7,

    AmbientHighWarning = 8,

    AmbientLowWarning = 9,

    AmbientLowAlarm = 10,

    CameraTemperature = 11,

    CameraType = 12,

    CapturedFrameRate = 13,

    ConnectionStatus = 14,

    DeviceName = 15,

    DHCP = 16,

    Emissivity = 17,

    ExposureMode = 18,

    FirmwareVersion = 19,

    FrameAlarmConfiguration = 20,

    FrameHighAlarm = 21,

    FrameHighWarning = 22,

    FrameLowWarning = 23,

    FrameLowAlarm = 24,

    FrameMax = 25,

    FrameMean = 26,

    FrameMin = 27,

    FrameRate = 28,

    IPAddress = 29,

    IsConnected = 30,

    IsDeviceEnabled = 31,

    MacAddress = 32,

    NUCState = 33,

    NUCTime = 34,

    NUCNow = 35,

    NUCInhibit = 36,

    SDKVersion = 37,

    SubnetMask = 38,

    TemperatureRangeMax = 39,

    TemperatureRangeMin = 40,

    ThermocoupleStatus = 41,

    ThermocoupleTemperature = 42,

    WindowTransmission = 43,

    IsRecording = 44,

    /// <summary>
    /// The rate-of-change tags take 45 to 50 as one consecutive block.
    /// </summary>
    FrameRocTimePeriod = 45,

    FrameRocParameter = 46,

    FrameRocAlarmConfiguration = 47,

    FrameRocValue = 48,

    FrameRocFallingAlarm = 49,

    FrameRocRisingAlarm = 50,

    LoadROIConfiguration = 51,

    SaveROIConfiguration = 52,

    /// <summary>
    /// The ten user-defined configuration slots take 53 to 62 consecutively.
    /// </summary>
    UserDefinedConfiguration1 = 53,

    UserDefinedConfiguration2 = 54,

    UserDefinedConfiguration3 = 55,

    UserDefinedConfiguration4 = 56,

    UserDefinedConfiguration5 = 57,

    UserDefinedConfiguration6 = 58,

    UserDefinedConfiguration7 = 59,

    UserDefinedConfiguration8 = 60,

    UserDefinedConfiguration9 = 61,

    UserDefinedConfiguration10 = 62,

    ContinuousPaletteAutoRange = 63,

    RetractionByFault = 64,

    /// <summary>
    /// Count takes 65 because it follows RetractionByFault = 64, so it equals the number of tags
    /// only while the values stay contiguous from 0; a new tag keeps that true only if it goes
    /// directly before Count with the value 65.
    /// </summary>
    Count
}
