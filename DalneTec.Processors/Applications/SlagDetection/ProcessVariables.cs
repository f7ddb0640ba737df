/*
 * Holds mutable state for slag detection processing as a plain set of auto-properties with no
 * logic of its own, so all reading, updating and resetting happens in the code that uses it. Only
 * the two state properties get an initial value. Every other property starts at its type default,
 * so the timers, regions, histogram array, result and device are null until assigned.
 */
using DalneTec.Common;
using DalneTec.Common.Roi;
using System.Diagnostics;
using System.Windows;
using DalneTec.Devices.Api.Level1;

namespace DalneTec.Processors.Applications.SlagDetection
{
    internal class ProcessVariables
    {
        /// <summary>
        /// Both stopwatches are null on a new instance and must be created before Elapsed or Start
        /// is used.
        /// </summary>
        internal Stopwatch Timer { get; set; }
        internal Stopwatch OverspillAlarmTimer { get; set; }
        internal long AccumulatedSteelPx { get; set; }
        internal long AccumulatedSlagPx { get; set; }
        internal int TapFrameCount { get; set; }
        /// <summary>
        /// Both states start at WaitingForTap, so CurrentState equals PreviousState on a fresh
        /// instance.
        /// </summary>
        internal SlagProcessingStates CurrentState { get; set; } = SlagProcessingStates.WaitingForTap;
        internal SlagProcessingStates PreviousState { get; set; } = SlagProcessingStates.WaitingForTap;
        internal long TimestampEndDelay { get; set; }
        internal long TimestampTapEnd { get; set; }
        internal int[] TemperatureHistogram { get; set; }
        internal RegionOfInterest DetectRegion { get; set; }
        internal int DetectRegionROIIndex { get; set; }
        internal ushort HistogramMinValue { get; set; }
        internal ushort HistogramMaxValue { get; set; }
        internal float TrackWidthAvg { get; set; }
        internal float TrackMidAvg { get; set; }
        internal float TapTempAveragedK { get; set; }
        internal TagId StopTriggerTagId { get; set; }
        internal int TapRunTime { get; set; }
        internal SlagResults Result { get; set; }
        internal Device Device { get; set; }
        internal RegionOfInterest EvaluationRoi { get; set; }
        internal string CachedEvaluationRoiName { get; set; }
        /// <summary>
        /// Nullable, so null means no stored position, which is different from a real position at
        /// (0, 0).
        /// </summary>
        internal Point? EvaluationRoiBasePosition { get; set; }
        internal RegionOfInterest OverspillRoi { get; set; }
        internal string CachedOverspillRoiName { get; set; }
        internal Point? OverspillRoiBasePosition { get; set; }
        internal double OverspillHotPixelPercentage { get; set; }
        internal long OverspillAlarmStartTimestamp { get; set; }
        internal long OverspillAlarmOffTimestamp { get; set; }
        internal bool OverspillAlarmActive { get; set; }
        /// <summary>
        /// Null until a value is stored, so an angle of 0 stays distinguishable from no angle at
        /// all.
        /// </summary>
        internal double? PreviousLiveAngle { get; set; }
        internal double? DetectRegionOriginalWidth { get; set; }
        internal double? DetectRegionOriginalHeight { get; set; }
    }
}
