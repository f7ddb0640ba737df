/*
 * Lists the device parameters as enum members, numbered implicitly from zero in declaration order,
 * with a final Count entry that equals how many parameters precede it.
 */
using DalneTec.Devices.Api;
using DalneTec.Devices.System5.Api.Configuration;

namespace DalneTec.Devices.System5.Api
{
    /// <summary>
    /// Inserting or reordering members changes the numeric value of every member after the change.
    /// </summary>
    public enum RegisterParam
    {
        IPAddress,
        CorF,
        MACaddress,
        HighTarget,
        LowTarget,
        HighAmbient,
        LowAmbient,
        Temperature,
        AmbientTemperature,
        Emissivity1,
        Emissivity2,
        Emissivity1Out,
        Emissivity2Out,
        ConnectionStatus,
        ErrorStatus,
        Detector1Temperature,
        Detector2Temperature,
        AnalysisPeriod,
        MaxAnalysisTemperature,
        MeanAnalysisTemperature,
        MinAnalysisTemperature,
        ResetAnalysisPeriod,
        ROCTargetTemperature,
        FibreOpticType,
        IsConnected,
        IsErroneous,
        OperationMode,
        IsDeviceEnabled,
        LowSignal,
        SignalPercentage,
        InstrumentType,
        IsJpegReady,
        LiveDataReadTime,
        Mode,
        LEDState,
        /// <summary>
        /// Count evaluates to 35 here and matches the parameter total only while it stays the last
        /// member.
        /// </summary>
        Count
    }
}
