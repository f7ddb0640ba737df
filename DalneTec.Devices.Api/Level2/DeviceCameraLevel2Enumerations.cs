namespace DalneTec.Devices.Api.Level2;

public static partial class DeviceCameraLevel2Enumerations
{
    public enum AnalogInputFunctions
    {
        BackgroundTemperature
    }

    public enum AnalogOutputFunctions
    {
        Max,
        Mean,
        Min,
        CameraAmbientT,
        UserTimeFunction
    }

    /// <summary>
    /// Zero is 0, so default(AnalogRange) is Zero, and Four is 1.
    /// </summary>
    public enum AnalogRange
    {
        Zero = 0,
        Four
    }

    public enum DigitalInputFunctions
    {
        NUCInhibit
    }

    public enum DigitalOutputFunctions
    {
        MaxAlarm,
        MeanAlarm,
        MinAlarm,
        CameraAmbientAlarm,
        UserTimeFuncAlarm
    }

    public enum DigitalOutputAlarm
    {
        /// <summary>
        /// High is 0 and so the default; Low is 1.
        /// </summary>
        High = 0,
        Low
    }

    public enum DigitalOutputActive
    {
        /// <summary>
        /// Open is 0 and so the default; Closed is 1.
        /// </summary>
        Open = 0,
        Closed
    }
}
