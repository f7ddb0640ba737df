/*
 * Enumerates spot thermometer register parameters, numbered in declaration order from IPAddress =
 * 0.
 */
namespace DalneTec.Devices.Api.Level2;

public static class SpotThermometerEnumerations
{
    #region Enums

    public enum SpotRegisterParam
    {
        IPAddress = 0,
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
        /// Count is 33, and TemperatureFast, which is declared after it, is 34, so any range from 0
        /// up to Count leaves out TemperatureFast.
        /// </summary>
        Count,
        TemperatureFast
    }

    #endregion
}
