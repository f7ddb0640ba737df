/*
 * Turns one frame of temperature values into slag detection results and keeps the per-frame state
 * that later frames depend on. PerformThreshold has to run first for a frame: it stores T1/T2 in
 * the results, fills the shared TemperatureHistogram and counts steel and slag pixels.
 * CalcTapTemperature reads that histogram, and UpdateOverspillAlarm and TrackStream compare pixels
 * against the stored T1. UpdateOverspillRoiPosition resolves the evaluation and overspill ROIs by
 * name, moves them with the live angle and fits the detect region inside the evaluation ROI. State
 * carried between frames lives mostly in ProcessVariables, plus two instance fields here.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Windows;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Tags;

namespace DalneTec.Processors.Applications.SlagDetection;

internal class SlagImageProcessor
{
    /// <summary>
    /// The tap state seen on the previous UpdateOverspillAlarm call, so the frame where a tap ends
    /// can be recognised as a true-to-false change.
    /// </summary>
    private bool _previousTapInProgress;
    /// <summary>
    /// TrackStream clears and refills this one list on every call instead of allocating a new one,
    /// so the list is shared state of this instance.
    /// </summary>
    private readonly List<RowEdgeStruct> _reusableRowEdgesList = [];

    /// <summary>
    /// Finds a ROI by name in the frame's ROI metadata.
    /// </summary>
    private static RegionOfInterest? FindRoiByName(ImageFrame? frame, string? roiName)
    {
        // Returns null when there is no frame or ROI metadata or when the name is blank; otherwise
        // returns the first ROI whose name matches, ignoring case.
        if (frame?.RoiMetaData == null || string.IsNullOrWhiteSpace(roiName))
        {
            return null;
        }

        for (var i = 0; i < frame.RoiMetaData.Length; i++)
        {
            if (frame.RoiMetaData[i].Roi.Name.Equals(roiName, StringComparison.OrdinalIgnoreCase))
            {
                return frame.RoiMetaData[i].Roi;
            }
        }

        return null;
    }

    /// <summary>
    /// Column indices of a stream's left and right edge in one scanned row. TrackStream also reuses
    /// it to hold a minimum (LeftEdge) and maximum (RightEdge) of edge positions.
    /// </summary>
    internal struct RowEdgeStruct
    {
        public int LeftEdge;
        public int RightEdge;
            
        public readonly override string ToString()
        {
            return $"{LeftEdge}, {RightEdge}";
        }
    }
    
    /// <summary>
    /// Returns false without touching the counts when T2 is not above T1, when there is no detect
    /// region, or when the region has no pixels. Otherwise it clears the histogram bins used last
    /// frame, adds every region pixel to the histogram, and counts steel and slag pixels for the
    /// percentages.
    /// </summary>
    public bool PerformThreshold(SlagResults results, ProcessVariables status, SlagDetectionSettings settings)
    {
        var frame = results.DetectionFrame;
        var t1 = (ushort) settings.ApparentSteelTempRangeStartInDeciK;
        var t2 = (ushort) settings.ApparentSlagTempRangeStartInDeciK;
        
        //T2 always has to be greater than T1
        if (t2 <= t1)
        {
            return false;
        }
        
        // T1/T2 are stored only after the order check, so a rejected setting leaves the previous
        // frame's thresholds in the results.
        results.T1 = t1;
        results.T2 = t2;
        
        var region = status.DetectRegion!;
        if (region == null)
        {
            return false;
        }

        // Each entry is a flat index into the frame's value array, so a pixel's temperature is
        // DeciKValues[index].
        var regionPixels = region.Pixels;
        var regionPixelCount = regionPixels.Length;
        if (regionPixelCount == 0)
        {
            return false;
        }

        //split into chunks of 4 pixels
        var loopCount = regionPixelCount / 4;
        // For example, 10 pixels give loopCount 2 and remainingPixels 2. The two leftover pixels
        // are handled first, one at a time, and the next 8 in groups of four.
        var remainingPixels = regionPixelCount - (4 * loopCount);

        //pin frame data, region pixels and histogram for direct pointer access
        var frameDataHandle = GCHandle.Alloc(frame.FrameData.DeciKValues, GCHandleType.Pinned);
        var regionPixelsHandle = GCHandle.Alloc(regionPixels, GCHandleType.Pinned);
        var localTempHistogramHandle = GCHandle.Alloc(status.TemperatureHistogram, GCHandleType.Pinned);

        unsafe
        {
            var regionPixelsPtr = (int*)regionPixelsHandle.AddrOfPinnedObject();
            var frameDataPtr = (ushort*)frameDataHandle.AddrOfPinnedObject();
            var histogram = (int*)localTempHistogramHandle.AddrOfPinnedObject();

            var histogramMinValue = status.HistogramMinValue;
            var histogramMaxValue = status.HistogramMaxValue;
            var histogramRange = histogramMaxValue - histogramMinValue + 1;

            var longLoopCount = histogramRange / 4;
            var longRemainingPixels = histogramRange - (4 * longLoopCount);

            // The histogram is indexed directly by temperature value, so it needs an entry for
            // every value that can appear in the frame.
            var histPointer = histogram + histogramMinValue;

            // Clear the histogram range used by the previous frame
            var zero = Vector128<int>.Zero;
            // Only bins from the previous frame's minimum to maximum value are zeroed. This keeps
            // every other bin at zero only because the new range is saved at the end. For example,
            // min 15000 and max 15009 give range 10: 2 bins are cleared singly, then 8 with two
            // 4-wide stores.
            for (var i = 0; i < longRemainingPixels; i++)
            {
                histPointer[i] = 0;
            }

            histPointer += longRemainingPixels;
            for (var i = 0; i < longLoopCount; i++)
            {
                Sse2.Store(histPointer, zero);
                histPointer += 4;
            }

            var steelPxCount = 0;
            var slagPxCount = 0;
            // Neutral seeds: any real value lowers the minimum and raises the maximum.
            var minDeciK = ushort.MaxValue;
            var maxDeciK = (ushort)0;

            // Leftover pixels are counted with strict comparisons: above T2 is slag, above T1 but
            // not above T2 is steel.
            for (var i = 0; i < remainingPixels; i++)
            {
                var val = frameDataPtr[regionPixelsPtr[i]];
                var tempPtr = histogram + val;
                *tempPtr = *tempPtr + 1;

                maxDeciK = Math.Max(maxDeciK, val);
                minDeciK = Math.Min(minDeciK, val);

                if (val > t2)
                {
                    slagPxCount++;
                }
                else if (val > t1)
                {
                    steelPxCount++;
                }
            }

            // Skips the pointer past the leftover pixels so the vector loop starts at the first
            // group of four.
            regionPixelsPtr += remainingPixels;

            // Threshold & histogram in one pass with interleaved execution
            var steelPixels = Vector128<int>.Zero;
            var slagPixels = Vector128<int>.Zero;
            // CompareGreaterThan is a strict test, so comparing with T1-1 and T2-1 means a lane
            // passes when its value is at least T1 or at least T2.
            var t1Vec = Vector128.Create(t1 - 1);
            var t2Vec = Vector128.Create(t2 - 1);

            // The vector max/min start from whatever the leftover loop found. With no leftover
            // pixels they start at 0 and 65535, which any lane value replaces.
            var tempMask = Vector128.Create((int)maxDeciK);
            var tempMinMask = Vector128.Create((int)minDeciK);

            for (var i = 0; i < loopCount; i++)
            {
                // Histogram bins are incremented one pixel at a time because two of the four
                // pixels can fall into the same bin, which a vector scatter would not count twice.
                var idx0 = *regionPixelsPtr;
                var val0 = frameDataPtr[idx0];
                var tempPtr0 = histogram + val0;
                *tempPtr0 = *tempPtr0 + 1;

                var idx1 = regionPixelsPtr[1];
                var val1 = frameDataPtr[idx1];
                var tempPtr1 = histogram + val1;
                *tempPtr1 = *tempPtr1 + 1;

                var idx2 = regionPixelsPtr[2];
                var val2 = frameDataPtr[idx2];
                var tempPtr2 = histogram + val2;
                *tempPtr2 = *tempPtr2 + 1;

                var idx3 = regionPixelsPtr[3];
                var val3 = frameDataPtr[idx3];
                var tempPtr3 = histogram + val3;
                *tempPtr3 = *tempPtr3 + 1;

                var temps = Vector128.Create((int)val0, val1, val2, val3);

                tempMinMask = Sse41.Min(tempMinMask, temps);

                var temp2Gtmask = Sse2.CompareGreaterThan(temps, t2Vec);
                tempMask = Sse41.Max(tempMask, temps);
                var temp1Gtmask = Sse2.CompareGreaterThan(temps, t1Vec);
                // Because T2 > T1, every lane that passes the T2 test also passes the T1 test, so
                // XOR keeps only lanes at least T1 but below T2. For example, with T1 15000 and T2
                // 16000, a value of 16500 sets both masks and is cleared from the steel mask.
                temp1Gtmask = Sse2.Xor(temp1Gtmask, temp2Gtmask);

                var one = Vector128.Create(1);

                // A passing comparison sets a lane to all ones (-1). ANDing with 1 turns each lane
                // into a 0/1 count that can be summed.
                temp1Gtmask = Sse2.And(temp1Gtmask, one);
                temp2Gtmask = Sse2.And(temp2Gtmask, one);

                steelPixels = Sse2.Add(steelPixels, temp1Gtmask);
                slagPixels = Sse2.Add(slagPixels, temp2Gtmask);

                regionPixelsPtr += 4;
            }

            // Horizontal sum
            for (var i = 0; i < 4; i++)
            {
                steelPxCount += steelPixels.GetElement(i);
                slagPxCount += slagPixels.GetElement(i);

                var maxDeci = tempMask.GetElement(i);
                if (maxDeci > maxDeciK)
                {
                    maxDeciK = (ushort)maxDeci;
                }

                var minDeci = tempMinMask.GetElement(i);
                if (minDeci < minDeciK)
                {
                    minDeciK = (ushort)minDeci;
                }
            }

            results.SteelPxCount = steelPxCount;
            results.SlagPxCount = slagPxCount;

            // The saved range tells the next call which histogram bins to clear.
            status.HistogramMinValue = minDeciK;
            status.HistogramMaxValue = maxDeciK;

            // For example, 300 steel and 100 slag pixels give 75 % steel and 25 % slag. Pixels not
            // above T1 are in neither count.
            var totalPixels = steelPxCount + slagPxCount;
            var steelPercentage = 1f;

            if (totalPixels != 0)
            {
                steelPercentage = (float)steelPxCount / totalPixels;
                steelPercentage *= 100f;
                results.SteelPercentage = steelPercentage;
                results.SlagPercentage = 100 - steelPercentage;
            }
            else
            {
                // With no pixel above T1, both percentages are reported as zero rather than
                // dividing by zero.
                results.SteelPercentage = 0.0f;
                results.SlagPercentage = 0.0f;
            }
        }

        frameDataHandle.Free();
        regionPixelsHandle.Free();
        localTempHistogramHandle.Free();

        return true;
    }

    /// <summary>
    /// Estimates a representative temperature between T1 and T2 from the histogram PerformThreshold
    /// filled. It then moves the running TapTempAveragedK a step toward that estimate.
    /// </summary>
    public unsafe void CalcTapTemperature(SlagResults results, ProcessVariables status)
    {
        var t1 = results.T1;
        var t2 = results.T2;

        // find the temperature between T1 and T2 with the smallest weighted deviation of the histogram
        fixed (int* histogram = status.TemperatureHistogram)
        {
            var bestDeviation = int.MaxValue;
            var bestTemperature = 0;
            // Candidates step by 5 from T1 up to but not including T2. Each candidate's score is
            // the histogram count of every bin strictly between T1 and T2, times that bin's
            // distance from the candidate.
            for (int candidate = t1; candidate < t2; candidate += 5)
            {
                var deviation = 0;
                for (var temperature = t1 + 1; temperature < t2; temperature++)
                {
                    deviation += histogram[temperature] * Math.Abs(candidate - temperature);
                }

                // The smallest total distance wins, which approximates a weighted median. On a tie
                // the lower candidate is kept.
                if (deviation < bestDeviation)
                {
                    bestDeviation = deviation;
                    bestTemperature = candidate;
                }
            }

            // Exponential moving average with factor 1/30. For example, an average of 15000 and a
            // best candidate of 15300 move the average to 15010.
            status.TapTempAveragedK += (bestTemperature - status.TapTempAveragedK) / 30f;
        }
    }

    /// <summary>
    /// Updates the overspill alarm state based on the percentage of pixels above T1 in the overspill ROI.
    /// </summary>
    public void UpdateOverspillAlarm(SlagResults results, ProcessVariables status, SlagOverspillDetectionSettings overspillSettings)
    {
        // With overspill disabled, the alarm and percentage are cleared on every call, while the
        // start and off timestamps keep their values.
        if (!overspillSettings.IsOverspillEnabled)
        {
            status.OverspillAlarmActive = false;
            status.OverspillHotPixelPercentage = 0;
            return;
        }

        // Deactivate alarm when tap ends (if configured)
        if (!results.IsTapInProgress && overspillSettings.DeactivateOnTapEnd && _previousTapInProgress)
        {
            // Runs only on the call where the tap goes from in progress to not in progress, and
            // only if DeactivateOnTapEnd is set.
            status.OverspillAlarmActive = false;
            status.OverspillAlarmStartTimestamp = 0;
            status.OverspillHotPixelPercentage = 0;
        }

        _previousTapInProgress = results.IsTapInProgress;

        // Find overspill ROI from name
        if (status.OverspillRoi == null && !string.IsNullOrWhiteSpace(overspillSettings.OverspillRoi))
        {
            // Here the ROI is looked up only while none is cached. UpdateOverspillRoiPosition also
            // re-resolves it when the configured name changes.
            status.OverspillRoi = FindRoiByName(results.DetectionFrame, overspillSettings.OverspillRoi);
        }

        // If no ROI configured, can't detect overspill
        if (status.OverspillRoi == null)
        {
            status.OverspillAlarmActive = false;
            status.OverspillHotPixelPercentage = 0;
            return;
        }

        var frame = results.DetectionFrame;
        var overspillRegion = status.OverspillRoi;
        var pixels = overspillRegion.Pixels;
        var pixelCount = pixels.Length;

        // An empty ROI would divide by zero in the percentage, so it reports 0 % with the alarm
        // off.
        if (pixelCount == 0)
        {
            status.OverspillHotPixelPercentage = 0;
            status.OverspillAlarmActive = false;
            return;
        }

        // Count pixels with temperature above T1 (the steel threshold, ApparentSteelTempRangeStart)
        var t1 = results.T1;

        // Pin memory for direct pointer access
        var frameDataHandle = GCHandle.Alloc(frame.FrameData.DeciKValues, GCHandleType.Pinned);
        var regionPixelsHandle = GCHandle.Alloc(pixels, GCHandleType.Pinned);

        // A hot pixel is one strictly above T1.
        int hotPixelCount;
        unsafe
        {
            var regionPixelsPtr = (int*)regionPixelsHandle.AddrOfPinnedObject();
            var frameDataPtr = (ushort*)frameDataHandle.AddrOfPinnedObject();

            hotPixelCount = 0;

            // Regions with fewer than four pixels go through the plain loop.
            if (Sse41.IsSupported && pixelCount >= 4)
            {
                // SIMD path: process 4 pixels at a time
                var loopCount = pixelCount / 4;
                // This holds the index where the leftover pixels begin, not their count. For
                // example, 10 pixels give 2 vector iterations and a tail from index 8 to 9.
                var remainingPixels = loopCount * 4;

                var t1Vec = Vector128.Create((int)t1);
                var hotPixelCountVec = Vector128<int>.Zero;
                var oneVec = Vector128.Create(1);

                for (var i = 0; i < loopCount; i++)
                {
                    var val0 = frameDataPtr[*regionPixelsPtr];
                    var val1 = frameDataPtr[regionPixelsPtr[1]];
                    var val2 = frameDataPtr[regionPixelsPtr[2]];
                    var val3 = frameDataPtr[regionPixelsPtr[3]];
                    var temps = Vector128.Create((int)val0, val1, val2, val3);

                    // Check if pixels are above T1 (hot pixels)
                    var isHot = Sse2.CompareGreaterThan(temps, t1Vec);
                    // True lanes are all ones (-1); masking with 1 makes them counts of 1.
                    isHot = Sse2.And(isHot, oneVec);
                    hotPixelCountVec = Sse2.Add(hotPixelCountVec, isHot);

                    regionPixelsPtr += 4;
                }

                // Horizontal sum
                for (var i = 0; i < 4; i++)
                {
                    hotPixelCount += hotPixelCountVec.GetElement(i);
                }

                // Process remaining pixels
                for (var i = remainingPixels; i < pixelCount; i++)
                {
                    // The leftover pixels are read through the managed array with the same indices
                    // the pointer walk used.
                    if (frameDataPtr[pixels[i]] > t1)
                    {
                        hotPixelCount++;
                    }
                }
            }
            else
            {
                // Fallback: simple loop
                for (var i = 0; i < pixelCount; i++)
                {
                    // Counts every pixel one at a time with the same strict test against T1.
                    if (frameDataPtr[regionPixelsPtr[i]] > t1)
                    {
                        hotPixelCount++;
                    }
                }
            }
        }

        frameDataHandle.Free();
        regionPixelsHandle.Free();

        // Calculate hot pixel percentage
        status.OverspillHotPixelPercentage = (double)hotPixelCount / pixelCount * 100.0;

        // Check if alarm should be active
        if (status.OverspillHotPixelPercentage >= overspillSettings.AlarmThreshold)
        {
            // Start alarm start delay timer if not already started
            if (status.OverspillAlarmStartTimestamp == 0)
            {
                // A timestamp of 0 means no start delay is running, so the timestamp is taken only
                // on the first frame at or above the threshold.
                status.OverspillAlarmStartTimestamp = status.OverspillAlarmTimer.ElapsedMilliseconds;
            }

            // Activate alarm after start delay has passed
            if (status.OverspillAlarmTimer.ElapsedMilliseconds - status.OverspillAlarmStartTimestamp >= overspillSettings.AlarmStartDelay * 1000)
            {
                // The delay setting is multiplied by 1000 against a millisecond timer, so it is in
                // seconds. For example, a delay of 3 turns the alarm on once the percentage has
                // stayed at or above the threshold for 3000 ms.
                status.OverspillAlarmActive = true;
            }

            // Being back above the threshold cancels any pending switch-off.
            status.OverspillAlarmOffTimestamp = 0; // Reset off timer
        }
        else
        {
            // Hot pixel percentage below threshold - reset start timer
            status.OverspillAlarmStartTimestamp = 0;

            // An alarm that is off needs nothing more. A dip below the threshold resets the start
            // delay, so the delay must pass again without a break.
            if (status.OverspillAlarmActive)
            {
                // Start alarm off timer when alarm is active but hot pixels stop
                if (status.OverspillAlarmOffTimestamp == 0)
                {
                    status.OverspillAlarmOffTimestamp = status.OverspillAlarmTimer.ElapsedMilliseconds;
                }

                // If alarm duration is > 0, use timed off mode
                if (overspillSettings.AlarmDuration > 0)
                {
                    // For example, with a duration of 5, the alarm stays on until 5000 ms have
                    // passed since the percentage first dropped below the threshold. A rise above
                    // the threshold in between resets the off timestamp.
                    if (status.OverspillAlarmTimer.ElapsedMilliseconds - status.OverspillAlarmOffTimestamp >= overspillSettings.AlarmDuration * 1000)
                    {
                        status.OverspillAlarmActive = false;
                        status.OverspillAlarmOffTimestamp = 0;
                    }
                }
                else
                {
                    // No alarm duration: deactivate immediately
                    status.OverspillAlarmActive = false;
                    // A duration of zero or less switches the alarm off on the first frame below
                    // the threshold.
                    status.OverspillAlarmOffTimestamp = 0;
                }
            }
        }
    }

    /// <summary>
    /// Updates the overspill ROI position based on the current angle.
    /// When IsAutoTrackEvaluation is TRUE, both the evaluation ROI and overspill ROI move together.
    /// When IsAutoTrackEvaluation is FALSE, the stored base positions are cleared.
    /// </summary>
    public static void UpdateOverspillRoiPosition(SlagResults results, ProcessVariables status, SlagOverspillDetectionSettings overspillSettings, Dictionary<SlagDetectionTagId, TagId> tagIds, TagStore tagStore)
    {
        // Nothing moves and nothing cached is cleared while overspill detection is disabled.
        if (!overspillSettings.IsOverspillEnabled)
        {
            return;
        }

        // Look up evaluation ROI by name (cached)
        if (!string.IsNullOrWhiteSpace(overspillSettings.EvaluationRoi))
        {
            // The lookup repeats when nothing is cached or the configured name differs from the
            // cached one. A failed lookup caches null with the name, so it is retried next call.
            if (status.EvaluationRoi == null || status.CachedEvaluationRoiName != overspillSettings.EvaluationRoi)
            {
                status.EvaluationRoi = FindRoiByName(results.DetectionFrame, overspillSettings.EvaluationRoi);
                status.CachedEvaluationRoiName = overspillSettings.EvaluationRoi;
            }
        }

        // Look up overspill ROI by name (cached)
        if (!string.IsNullOrWhiteSpace(overspillSettings.OverspillRoi))
        {
            if (status.OverspillRoi == null || status.CachedOverspillRoiName != overspillSettings.OverspillRoi)
            {
                status.OverspillRoi = FindRoiByName(results.DetectionFrame, overspillSettings.OverspillRoi);
                status.CachedOverspillRoiName = overspillSettings.OverspillRoi;
            }
        }

        // Fit detect region within the evaluation ROI when overspill detection is enabled
        if (overspillSettings.IsOverspillEnabled)
        {
            // The detect region is fitted on every call, even when the angle has not changed.
            FitDetectRegionWithinEvaluationRoi(status);
        }

        // Both ROIs need to move if auto-tracking is enabled and angle has changed
        if (overspillSettings.IsAutoTrackEvaluation && status.EvaluationRoi != null && status.EvaluationRoi.RoiType == RoiType.Rectangle)
        {
            try
            {
                // Any failure reading the live angle lands in the catch below and is logged,
                // leaving the ROIs where they were.
                var angle = tagStore.ReadTagValue<double>(tagIds[SlagDetectionTagId.LiveAngle]);
                var positionX = overspillSettings.PositionX;
                var positionY = overspillSettings.PositionY;
                var configuredAngle = overspillSettings.Angle;

                // Initialize base positions if not set
                if (status.PreviousLiveAngle == null)
                {
                    // The first reading only records where both ROIs are now and the current
                    // angle. Later moves are offsets from these base positions, not from the
                    // previous frame.
                    status.EvaluationRoiBasePosition = status.EvaluationRoi.Position;
                    if (status.OverspillRoi != null)
                    {
                        status.OverspillRoiBasePosition = status.OverspillRoi.Position;
                    }
                    status.PreviousLiveAngle = angle;
                    return;
                }

                // Only update position if angle has changed significantly
                if (Math.Abs((double)angle - (double)(status.PreviousLiveAngle ?? 0.0)) <= 0.001)
                {
                    // A change of 0.001 or less is ignored, so small jitter in the angle does not
                    // move the ROIs.
                    return;
                }

                status.PreviousLiveAngle = angle;

                // New position = base position + configured position factor * (angle - configured angle)
                var frameWidth = results.DetectionFrame.MetaData.FrameWidth;
                var frameHeight = results.DetectionFrame.MetaData.FrameHeight;

                // Calculate the angle offset from the configured angle
                var angleOffset = angle - configuredAngle;

                // Use the ROI position at the first angle reading as the base
                var evaluationBasePosition = status.EvaluationRoiBasePosition!.Value;

                // Calculate new position based on angle offset
                var evaluationPosX = evaluationBasePosition.X + (positionX * angleOffset);
                var evaluationPosY = evaluationBasePosition.Y + (positionY * angleOffset);

                // Ensure evaluation ROI stays within image bounds
                var evaluationRoiWidth = status.EvaluationRoi.Width;
                var evaluationRoiHeight = status.EvaluationRoi.Height;
                // Clamped to the range 0 to frame size minus ROI size. For example, frame width
                // 640 and ROI width 200 limit X to 0–440.
                evaluationPosX = Math.Max(0, Math.Min(evaluationPosX, frameWidth - evaluationRoiWidth));
                evaluationPosY = Math.Max(0, Math.Min(evaluationPosY, frameHeight - evaluationRoiHeight));

                // Update evaluation ROI position
                status.EvaluationRoi.Position = new Point(evaluationPosX, evaluationPosY);

                // Update overspill ROI (move together with evaluation ROI when auto-tracking)
                if (status.OverspillRoi != null && status.OverspillRoi.RoiType == RoiType.Rectangle && status.OverspillRoiBasePosition != null)
                {
                    var overspillBasePosition = status.OverspillRoiBasePosition!.Value;
                    // The overspill ROI moves by the same offset as the evaluation ROI, from its
                    // own base position, so the two keep their relative placement.
                    var overspillPosX = overspillBasePosition.X + (positionX * angleOffset);
                    var overspillPosY = overspillBasePosition.Y + (positionY * angleOffset);

                    var overspillRoiWidth = status.OverspillRoi.Width;
                    var overspillRoiHeight = status.OverspillRoi.Height;
                    overspillPosX = Math.Max(0, Math.Min(overspillPosX, frameWidth - overspillRoiWidth));
                    overspillPosY = Math.Max(0, Math.Min(overspillPosY, frameHeight - overspillRoiHeight));

                    status.OverspillRoi.Position = new Point(overspillPosX, overspillPosY);
                }

                // Re-fit detect region after positions change
                if (overspillSettings.IsOverspillEnabled)
                {
                    // Fitted again because the evaluation ROI may have just moved.
                    FitDetectRegionWithinEvaluationRoi(status);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so one bad frame does not stop processing.
                ErrorLogService.Error(typeof(SlagImageProcessor), "Error updating overspill ROI position based on angle", ex, "UpdateOverspillRoiPosition");
            }
        }
        else if (!overspillSettings.IsAutoTrackEvaluation)
        {
            // Auto-track disabled: clear cached base positions and state
            if (status.EvaluationRoiBasePosition != null || status.OverspillRoiBasePosition != null || status.PreviousLiveAngle != null)
            {
                // Clearing these makes the next auto-track run record new base positions and a new
                // angle. It also makes the next fit capture the detect region's size again.
                status.EvaluationRoiBasePosition = null;
                status.OverspillRoiBasePosition = null;
                status.PreviousLiveAngle = null;
                status.DetectRegionOriginalWidth = null;
                status.DetectRegionOriginalHeight = null;
            }
        }
    }

    /// <summary>
    /// Keeps the detect region inside a rectangular evaluation ROI by shrinking it to the ROI's
    /// size and moving it back inside. It does nothing when either region is missing or the
    /// evaluation ROI is not a rectangle.
    /// </summary>
    private static void FitDetectRegionWithinEvaluationRoi(ProcessVariables status)
    {
        if (status.EvaluationRoi == null || status.EvaluationRoi.RoiType != RoiType.Rectangle || status.DetectRegion == null)
        {
            return;
        }

        try
        {
            var evalX = status.EvaluationRoi.Position.X;
            var evalY = status.EvaluationRoi.Position.Y;
            var evalWidth = status.EvaluationRoi.Width;
            var evalHeight = status.EvaluationRoi.Height;

            var detectX = status.DetectRegion.Position.X;
            var detectY = status.DetectRegion.Position.Y;
            var detectWidthRaw = status.DetectRegion.Width;
            var detectHeightRaw = status.DetectRegion.Height;

            // Store original dimensions before shrinking
            if (!status.DetectRegionOriginalWidth.HasValue)
            {
                // The size is captured once and later fits start from it, so the detect region can
                // grow back if the evaluation ROI grows again.
                status.DetectRegionOriginalWidth = detectWidthRaw;
                status.DetectRegionOriginalHeight = detectHeightRaw;
            }

            var detectWidth = status.DetectRegionOriginalWidth!.Value;
            var detectHeight = status.DetectRegionOriginalHeight!.Value;

            // Only shrink if detect region is larger than evaluation ROI
            detectWidth = Math.Min(detectWidth, evalWidth);
            // Each dimension becomes the smaller of the original and the evaluation ROI's size.
            detectHeight = Math.Min(detectHeight, evalHeight);

            // Clamp vertically
            if (detectY < evalY)
            {
                detectY = evalY;
            }
            // Vertically the region is aligned to the evaluation ROI's top, both when it starts
            // above it and when its bottom would stick out below.
            if (detectY + detectHeight > evalY + evalHeight)
            {
                detectY = evalY;
            }

            // Clamp horizontally
            if (detectX < evalX)
            {
                detectX = evalX;
            }
            else if (detectX + detectWidth > evalX + evalWidth)
            {
                // Horizontally an overhang on the right is aligned to the right edge. For example,
                // evaluation X 50 and width 200 with detect X 220 and width 60 end at 280 > 250,
                // so X becomes 190.
                detectX = evalX + evalWidth - detectWidth;
            }

            // Errors from here on are logged by the catch, so a failure leaves the region as it
            // was.
            status.DetectRegion.Position = new Point(detectX, detectY);
            status.DetectRegion.Width = detectWidth;
            status.DetectRegion.Height = detectHeight;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(typeof(SlagImageProcessor), "Error fitting SDS ROI within evaluation ROI", ex, "FitDetectRegionWithinEvaluationRoi");
        }
    }

    /// <summary>
    /// Detect slag stream and adjust height of region of interest when overly wide.
    /// </summary>
    public void TrackStream(SlagResults results, ProcessVariables status, SlagTrackingSettings trackingSettings, bool isOverspillEnabled)
    {
        // Runs only when auto-tracking or overspill detection is on. Otherwise the results' ROI
        // fields are left unchanged.
        if (!(trackingSettings.IsAutoTrack || isOverspillEnabled))
        {
            return;
        }

        if (status.DetectRegion == null)
        {
            return;
        }
        
        // track left edge of res
        var threshold = results.T1;
        
        // Edges are found with the steel threshold T1 stored by PerformThreshold for this frame.
        var uHeight = status.DetectRegion.Height;
        
        // At most 18 rows are sampled, evenly spaced from the region's top. For example, height 90
        // gives 18 rows 5 apart (Y, Y+5, …, Y+85), and height 10 gives 10 rows 1 apart.
        var rowSkipCount = (int)Math.Min(uHeight, 18);
        var rowExponentialSkips = (int)(uHeight /rowSkipCount);
        
        var padding = 1;
        var regionYPosition = (int)status.DetectRegion.Position.Y;
        
        var frame = results.DetectionFrame;
        var frameMetaData = frame.MetaData;
        // Pinned for the raw row pointers. Every exit from the switch below frees the handle.
        var frameDataHandle = GCHandle.Alloc(frame.FrameData.DeciKValues, GCHandleType.Pinned);
        var rowEdges = _reusableRowEdgesList;
        rowEdges.Clear();

        unsafe
        {
            // Scan across the image, looking for the stream. We sense this by counting more than 8 consecutive pixels above the threshold.
            // Get the position of the beginning of the run of pixels above the threshold.
            var byteRow = (ushort*)frameDataHandle.AddrOfPinnedObject();
            
            // Despite their field names, these hold a range: LeftEdge collects the smallest and
            // RightEdge the largest left edge (leftMax) or right edge (rightMax) over all sampled
            // rows.
            var leftMax = new RowEdgeStruct { LeftEdge = int.MaxValue, RightEdge = 0 };
            var rightMax = new RowEdgeStruct { LeftEdge = int.MaxValue, RightEdge = 0 };

            for (var row = 0; row < rowSkipCount; row++)
            {
                var rowIndex = row * rowExponentialSkips + regionYPosition;
                // The frame is treated as row-major with FrameWidth values per row. Each row is
                // scanned across the whole frame width, not just the region's width.
                var val = byteRow + rowIndex * frameMetaData.FrameWidth;
                int leftEdge = 0, rightEdge;
                var aboveThresholdCount = 0;

                //determine position of the first run of pixels above threshold
                var i = 0;

                // A stream is found at the first run of 9 or more pixels above the threshold.
                // leftEdge ends as the last pixel not above it before that run. For example,
                // columns 0–99 cold and 100–140 hot give leftEdge 99, and the scan stops at column
                // 108.
                while (i < frameMetaData.FrameWidth)
                {
                    //value above threshold
                    if (val[i] > threshold)
                    {
                        aboveThresholdCount++;
                        if (aboveThresholdCount > 8)
                        {
                            break;
                        }
                    }
                    else
                    {
                        leftEdge = i;
                        aboveThresholdCount = 0;
                    }

                    i++;
                }

                // From the left edge, rightEdge becomes the last hot pixel before 9 cold pixels in
                // a row. In the same example, hot 100–140 followed by cold 141–149 gives rightEdge
                // 140.
                rightEdge = leftEdge;
                //determine position of the last run of pixels above the threshold
                aboveThresholdCount = 0;
                for (var j = leftEdge; j < frameMetaData.FrameWidth; j++)
                {
                    if (val[j] > threshold)
                    {
                        rightEdge = j;
                        aboveThresholdCount = 0;
                    }
                    else
                    {
                        aboveThresholdCount++;
                        if (aboveThresholdCount > 8)
                        {
                            break;
                        }
                    }
                }

                // A left edge of 0 is pushed outside the image by a growing amount: -1 for the
                // first such row, then -3, -5 and so on. Rows touching the left border then do not
                // all share one value.
                if (leftEdge == 0)
                {
                    leftEdge -= padding;
                    padding += 2;
                }

                if (leftEdge < leftMax.LeftEdge)
                {
                    leftMax.LeftEdge = leftEdge;
                }

                if (leftEdge > leftMax.RightEdge)
                {
                    leftMax.RightEdge = leftEdge;
                }

                if (rightEdge < rightMax.LeftEdge)
                {
                    rightMax.LeftEdge = rightEdge;
                }

                if (rightEdge > rightMax.RightEdge)
                {
                    rightMax.RightEdge = rightEdge;
                }

                // A row where no hot pixel follows the left edge keeps rightEdge equal to leftEdge
                // and is not collected. Its edges still widened the search ranges above.
                if (leftEdge != rightEdge)
                {
                    rowEdges.Add(new RowEdgeStruct { LeftEdge = leftEdge, RightEdge = rightEdge });
                }
            }

            var rowCount = rowEdges.Count;
            switch (rowCount)
            {
                case 0:
                    // With no row showing a stream, the handle is freed and the results keep their
                    // previous ROI values.
                    frameDataHandle.Free();
                    return;
                default: // Compute the median of their combined edge positions
                {
                    var testMin = float.MaxValue;
                    var medianLeft = 0;
                    // Tries every second position in the range and keeps the one with the smallest
                    // total distance to the rows' left edges, which approximates their median. For
                    // example, edges 98, 100 and 104 give totals 8, 6, 8 and 10 at 98, 100, 102
                    // and 104, so 100 wins.
                    for (var leftTest = leftMax.LeftEdge; leftTest <= leftMax.RightEdge; leftTest += 2)
                    {
                        var testLeft = 0f; // The total deviation of edges from the test position.
                        for (var i = 0; i < rowCount; i++)
                        {
                            testLeft += Math.Abs(rowEdges[i].LeftEdge - leftTest);
                        }

                        if (testLeft < testMin)
                        {
                            testMin = testLeft;
                            medianLeft = leftTest;
                        }
                    }

                    testMin = float.MaxValue;
                    var medianRight = 0;
                    for (var rightTest = rightMax.LeftEdge; rightTest <= rightMax.RightEdge; rightTest += 2)
                    {
                        var testRight = 0f; // The total deviation of edges from the test position.
                        for (var i = 0; i < rowCount; i++)
                        {
                            testRight += Math.Abs(rowEdges[i].RightEdge - rightTest);
                        }

                        // The same search for right edges. On a tie the lower position is kept, as
                        // for the left edge.
                        if (!(testRight < testMin))
                        {
                            continue;
                        }
                        
                        testMin = testRight;
                        medianRight = rightTest;
                    }

                    //determine width and mid point
                    float newWidth = medianRight - medianLeft;

                    // The width between the two medians is widened by StreamBoundary percent of
                    // the frame width, then raised to at least MinStreamWidth percent. For
                    // example, medians 200 and 260 in a 640-wide frame with a boundary of 10 give
                    // 60 + 64 = 124.
                    newWidth += frameMetaData.FrameWidth * trackingSettings.StreamBoundary / 100;
                    newWidth = Math.Max((float)(frameMetaData.FrameWidth * trackingSettings.MinStreamWidth / 100), newWidth);

                    // The half-width is an integer division, so an odd width puts the midpoint
                    // half a column to the left.
                    float middle = medianLeft + (medianRight - medianLeft) / 2;

                    // A zero average width is taken as no tracking yet, and the averages start
                    // from this frame's values.
                    if (status.TrackWidthAvg == 0)
                    {
                        status.TrackWidthAvg = newWidth;
                        status.TrackMidAvg = middle;
                    }

                    //average middle
                    middle = status.TrackMidAvg + (middle - status.TrackMidAvg) / 4;
                    // The midpoint moves a quarter of the way toward the new value, for example
                    // from 200 to 210 when the new middle is 240.
                    status.TrackMidAvg = middle;

                    // The width moves an eighth of the way toward the new value, so it reacts more
                    // slowly than the midpoint.
                    newWidth = status.TrackWidthAvg + (newWidth - status.TrackWidthAvg) / 8;
                    status.TrackWidthAvg = newWidth;

                    // Clamp width to evaluation ROI bounds when overspill is enabled
                    if (isOverspillEnabled && status.EvaluationRoi != null && status.EvaluationRoi.RoiType == RoiType.Rectangle)
                    {
                        // When overspill is on, the tracked span is capped at the evaluation ROI's
                        // width and moved to lie inside it.
                        var evalX = (float)status.EvaluationRoi.Position.X;
                        var evalRight = evalX + (float)status.EvaluationRoi.Width;
                        var trackLeft = middle - newWidth / 2;
                        var trackRight = middle + newWidth / 2;

                        if (trackLeft < evalX)
                        {
                            newWidth = (float)Math.Min(newWidth, status.EvaluationRoi.Width);
                            middle = evalX + newWidth / 2;
                        }
                        if (trackRight > evalRight)
                        {
                            trackRight = evalRight;
                            newWidth = (float)Math.Min(newWidth, status.EvaluationRoi.Width);
                            middle = trackRight - newWidth / 2;
                        }

                        // Re-checks both sides after the caps, since fixing one side can push the
                        // span past the other.
                        var recomputedLeft = middle - newWidth / 2;
                        var recomputedRight = middle + newWidth / 2;
                        if (recomputedLeft < evalX)
                        {
                            middle = evalX + newWidth / 2;
                        }
                        else if (recomputedRight > evalRight)
                        {
                            middle = evalRight - newWidth / 2;
                        }
                    }

                    //setting ROI
                    results.RoiChanged = true;
                    int roiLeft;
                    roiLeft = (int)(middle - newWidth / 2);
                    // The left edge is kept at column 1 or more, and the width loses what was cut
                    // off. For example, middle 40 and width 100 give a left of -10, so RoiLeft
                    // becomes 1 and RoiWidth 89.
                    results.RoiLeft = Math.Max(roiLeft, 1);
                    newWidth -= Math.Abs(results.RoiLeft - roiLeft);
                    results.RoiWidth = (int)newWidth;
                    frameDataHandle.Free();
                    break;
                }
            }
        }
    }
}
