/*
 * Identifiers for slag detection tag values and for the stages of a tap cycle. Members take
 * numeric values from 0 in declaration order, so reordering or inserting members changes those
 * values.
 */
namespace DalneTec.Processors.Applications.SlagDetection
{
    public enum SlagDetectionTagId
    {
        SlagPercentage, SteelPercentage, AlarmStatus, WarningStatus, 
        TotalSlagPercentage, TotalSteelPercentage, IsTapInProgress, TapRunTime, 
        TapStatus, DetectionAreaLeft, DetectionAreaWidth, HotPixelRatio,
        TapTemperature,SteelTemperature, TapNumber
        ,UserDataTag1, UserDataTag2, UserDataTag3, UserDataTag4, UserDataTag5 
        ,LiveAngle,OverspillAlarmStatus , AlarmSlagThreshold, AlarmSteelThreshold,
    }

    internal enum SlagProcessingStates
    {
        None, WaitingForTap, StartDelay, TapRunning, EndDelay, TapEnded
    }
}
