/*
 * Turns each raw 16-bit camera frame into temperature data, statistics and alarms. ProcessImage
 * locks the frame and runs the stages in order. It can undistort the raw pixels through
 * LensCorrection and blend them into a running per-pixel average. It then maps every pixel through
 * FrameLUT to deci-Kelvin while gathering frame min, max and mean, computes per-ROI statistics and
 * alarms, and samples those results into history buffers to derive rates of change. The
 * SSE2/SSE4.1 loops work on 8 pixels at a time over pinned arrays and share one pinned scratch
 * block and the instance fields across calls. Stage timings are smoothed and written into each
 * frame's processing stats.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.Intrinsics.X86;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Imaging;
using DalneTec.Tags;
using OpenCvSharp;
using CameraSettings = DalneTec.Devices.Api.Level2.CameraSettings;
using LensCorrection = DalneTec.Processors.Imaging.LensCorrection;

namespace DalneTec.Devices.Api;

/// <summary>
/// Holds the state carried from frame to frame: the integration accumulator, the lens output
/// buffer, the RoC histories and their clocks, the cached filter thresholds and the rolling stage
/// timings.
/// </summary>
public class FrameProcessPipeline
{
    /// <summary>
    /// Populating RoC base buffer count
    /// </summary>
    private const int        RoCBufferSize = 200;
    /// <summary>
    /// Temp calc temporary buffer length (minimal storage).
    /// </summary>
    private const int        TempBufferSize = 64;

    /// <summary>
    /// Number of fractional bits per pixel in the undistort accumulator.
    /// Using an 11-bit fractional part (scale = 2048) so the accumulator
    /// max value is well within int32 range for any uint16 pixel input.
    /// </summary>
    private const int UndistortFPShiftBits = 11;
    private const int UndistortFPOne = 1 << UndistortFPShiftBits;      //  2048  (1.0 in fixed-point)
    private const int UndistortFPHalf = UndistortFPOne >> 1;           //  1024  (0.5 — used for rounding)
    private const int UndistortFPFracMask = UndistortFPOne - 1;        //  2047  (fractional-bit mask)
    private const int UndistortFPIntMask = -UndistortFPOne;            // -2048  (integer-bit mask, two's complement)
   


    /// <summary>
    /// 64-byte array pinned for the instance's lifetime so _tempSpace stays valid.
    /// PerformFrameCalculation uses its first 16 bytes as two 4-ushort staging groups. ProcessRoi
    /// uses those 16 bytes plus up to 30 more for per-pixel results it discards.
    /// </summary>
    private readonly byte[] _tempSpaceBuffer;
    /// <summary>
    /// Freed by the finalizer; the pointer below is taken from it once in the constructor.
    /// </summary>
    private GCHandle _tempSpaceHnd;
    private unsafe readonly byte* _tempSpace;

    /// <summary>
    /// Destination for lens undistortion, sized to the frame's pixel count and reallocated when
    /// that changes. It is handed to SwapRawBuffer by reference after each successful undistort.
    /// </summary>
    private unsafe ushort[] _lensCorrectionBuffer;
    /// <summary>
    /// Running per-pixel average for frame integration in fixed point, each entry a DL shifted left
    /// by 6. It is null while integration is off, so turning integration back on reseeds it from
    /// the next raw frame.
    /// </summary>
    private uint[] _imageIntegrationBuffer;

    private CameraSettings? _cameraSettings;
    private DeviceConfiguration? _deviceConfiguration;
    private RoiConfiguration? _roiConfiguration;

    private readonly TagStore _tagStore;

    private readonly System.Diagnostics.Stopwatch _statsSw = new ();

    public bool UndistortReady => _undistortReady;

    public TemperatureLUT FrameLUT { get; set; }

    /// <summary>
    /// Frame min/max/mean samples taken every FrameRocTimePeriod/200 ms, so the 200 slots span one
    /// RoC period.
    /// </summary>
    private CircularHistoryBuffer<MinMaxMeanStruct> _rocFrameHistory = new CircularHistoryBuffer<MinMaxMeanStruct>(RoCBufferSize);
    /// <summary>
    /// Milliseconds accumulated since the last frame sample. CalculateRoC adds each interval and
    /// subtracts one sample period per sample taken, keeping the remainder for the next call.
    /// </summary>
    private long _frameRocBaseTime;
    private long _roiRocBaseTime;

    /// <summary>
    /// One history per ROI, aligned by position with the ROI array in CalculateRoC and rebuilt when
    /// the ROI count changes.
    /// </summary>
    private CircularHistoryBuffer<MinMaxMeanStruct>[] _rocRoiHistory;

    private readonly LensCorrection _lensCorrection;
    private bool _undistortReady;

    /// <summary>
    /// Integration filter thresholds cached as a temperature plus the matching raw DL, so the LUT
    /// reverse lookup runs only when the configured temperature changes.
    /// </summary>
    private TempBitsStruct _intFilterAboveTemp;
    private TempBitsStruct _intFilterBelowTemp;


    /// <summary>
    /// Exponential moving averages of each stage's duration in milliseconds, kept across frames.
    /// </summary>
    private FrameData.FrameStatisticsStruct _frameStatsRolling;

    /// <summary>
    /// Pins the scratch block once for the instance's lifetime. _tagStore stays null when no
    /// service locator is set, and the Tag emissivity and background modes then have no store to
    /// read from.
    /// </summary>
    public unsafe FrameProcessPipeline()
    {
        _tempSpaceBuffer = new byte[TempBufferSize];
        _tempSpaceHnd = GCHandle.Alloc(_tempSpaceBuffer, GCHandleType.Pinned);
        _tempSpace = (byte*)_tempSpaceHnd.AddrOfPinnedObject();

        // ServiceLocator is not available in headless/automated test contexts — guard both calls.
        if (CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
            _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();

        _lensCorrection = new LensCorrection();
    }

    /// <summary>
    /// Releases the pinned scratch array and the lens corrector. The IsAllocated check keeps the
    /// Free call from running on a handle that was never allocated.
    /// </summary>
    ~FrameProcessPipeline()
    {
        if (_tempSpaceHnd.IsAllocated)
            _tempSpaceHnd.Free();

        _lensCorrection?.Dispose();
    }

    /// <summary>
    /// Runs every stage on one frame and returns true when all of them finished. It returns false
    /// without touching pixels when FrameLUT is null or BufferSize differs from width × height, but
    /// the three configuration fields are updated first in either case. The order is fixed because
    /// each stage reads what the previous one wrote: undistort replaces RawValues, integration
    /// fills IntegratedRawValues, the frame pass and ROI pass read that pinned buffer, and RoC
    /// samples their statistics.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public bool ProcessImage(ImageFrame frame,
                             DeviceConfiguration? deviceConfiguration,
                             CameraSettings? cameraSettings,
                             RoiConfiguration? roiConfiguration = null,
                             long intervalMs = 0)
    {
        _deviceConfiguration = deviceConfiguration;
        _cameraSettings = cameraSettings;
        // Precedence is the explicit argument, then the device's ROI configuration, then an empty
        // one, so UpdateRoiValues always sees a non-null configuration.
        _roiConfiguration = roiConfiguration   // explicit caller-supplied config (e.g. archive switching)
                          ?? _deviceConfiguration?.RoiConfiguration  // device config (live mode)
                          ?? new RoiConfiguration();                 // safe empty fallback

        if (FrameLUT == null)
            return false;

        // A 640×480 frame must report a BufferSize of 307200, or the frame is rejected.
        if (frame.BufferSize != frame.MetaData.FrameWidth * frame.MetaData.FrameHeight)
            return false;

        // The lock index is released in the finally block even when a stage throws.
        var bufferIndex = frame.LockBuffers();
        var hnd = new GCHandle();
        try
        {

        // Restarted per frame. Each checkpoint below reads cumulative ticks, and each stage time
        // is the difference between consecutive checkpoints.
        _statsSw.Restart();

        // Lens correction: first, if required
        if (_cameraSettings?.LensCorrectionEnabled ?? false )
        {
            if (_lensCorrectionBuffer == null || _lensCorrectionBuffer.Length != frame.BufferSize)
                _lensCorrectionBuffer = new ushort[frame.BufferSize];
            // When Undistort reports failure, the raw buffer stays as captured and processing
            // continues on it.
            if (PerformLensUndistort(frame.FrameData!.RawValues, frame.MetaData.FrameWidth, frame.MetaData.FrameHeight, _lensCorrectionBuffer))
                frame.FrameData.SwapRawBuffer(ref _lensCorrectionBuffer);
        }
            
        var swapTime = _statsSw.ElapsedTicks;

        // Image integration (if required)
        var usesIntegration = _cameraSettings?.FrameIntegration?.IsImageIntegrationEnabled ?? false;
        // Recorded on the frame before integration runs, whether integration is on or off.
        frame.FrameData.UsesIntegratedBuffer = usesIntegration;

        // This handle pins the buffer that PerformFrameCalculation and ROI processing read as the
        // pixel source. It must stay allocated until all of those finish, and it is freed in the
        // finally block.
        hnd = GCHandle.Alloc(frame.FrameData.IntegratedRawValues, GCHandleType.Pinned);
        PerformImageIntegration(frame, hnd, usesIntegration);

        var integrationTime = _statsSw.ElapsedTicks;

        // Frame statistics, temperature calc, conversion
        PerformFrameCalculation(frame, hnd);

        var calcTime = _statsSw.ElapsedTicks;

        // ROI calculations
        UpdateRoiValues(frame, hnd);

        var roiTime = _statsSw.ElapsedTicks;

        // RoC calculation if required
        CalculateRoC(frame, deviceConfiguration, cameraSettings, intervalMs);

        var rocTime = _statsSw.ElapsedTicks;

        // Converts Stopwatch ticks to milliseconds; Frequency is ticks per second.
        var factor = 1000.0f / Stopwatch.Frequency;

        // swapMs covers everything from the restart to the first checkpoint, which is the lens
        // correction stage.
        var swapMs = swapTime * factor;
        var intMs = (integrationTime - swapTime) * factor;
        var calcMs = (calcTime - integrationTime) * factor;
        var roiMs = (roiTime - calcTime) * factor;
        var rocMs = (rocTime - roiTime) * factor;
        
        // Apply EMA filter: rollingTime = rollingTime + smoothingFactor * (currentTime - rollingTime) 
        _frameStatsRolling.LensCorrectTime += (swapMs - _frameStatsRolling.LensCorrectTime) * 0.1f;
        // With a factor of 0.1, a rolling 2.0 ms and a new 3.0 ms sample give 2.1 ms. A step
        // change settles about 90% of the way in roughly 22 frames.
        _frameStatsRolling.FrameIntegrateTime += (intMs - _frameStatsRolling.FrameIntegrateTime) * 0.1f;
        _frameStatsRolling.FrameCalculateTime += (calcMs - _frameStatsRolling.FrameCalculateTime) * 0.1f;
        _frameStatsRolling.RoiCalculateTime += (roiMs - _frameStatsRolling.RoiCalculateTime) * 0.1f;
        _frameStatsRolling.RocTime += (rocMs - _frameStatsRolling.RocTime) * 0.1f;

        // The smoothed values, not this frame's raw timings, are published on the frame.
        frame.FrameData.ProcessingStats.LensCorrectTime = _frameStatsRolling.LensCorrectTime;
        frame.FrameData.ProcessingStats.FrameIntegrateTime = _frameStatsRolling.FrameIntegrateTime;
        frame.FrameData.ProcessingStats.FrameCalculateTime = _frameStatsRolling.FrameCalculateTime;
        frame.FrameData.ProcessingStats.RoiCalculateTime = _frameStatsRolling.RoiCalculateTime;
        frame.FrameData.ProcessingStats.RocTime = _frameStatsRolling.RocTime;

        return true;
        }
        finally
        {
            // hnd stays default if something throws before it is allocated, hence the check.
            if (hnd.IsAllocated)
                hnd.Free();
            frame.ReleaseLock(bufferIndex);
        }
    }

    /// <summary>
    /// Samples frame and ROI statistics into history buffers at a rate set by elapsed time rather
    /// than frame count. It then turns each buffer's spread into °C per second and an alarm status.
    /// Nothing happens when intervalMs is below 1 or camSettings is null, so calls without an
    /// interval leave the RoC values as they were.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private void CalculateRoC(ImageFrame newFrame, DeviceConfiguration? deviceConfiguration, Level2.CameraSettings camSettings, long intervalMs)
    {
        if (intervalMs < 1)
            return;

        if (camSettings == null)
            return;

        // Both clocks advance together, but each drains at its own sample period.
        _frameRocBaseTime += intervalMs;
        _roiRocBaseTime += intervalMs;

        // Max points to add per CalculateRoC call.
        // Covers normal cadence (1 frame) with headroom for catch-up bursts.
        // The while loop exits as soon as the condition is false, so in normal mode only
        // one iteration runs. In catch-up mode it drains the entire backlog in one pass
        // instead of one frame per call, preventing the buffer from falling behind.
        const int MaxPointsPerCall = 8;

        // Single threaded RoC calculations for camera / Frame data
        var framePeriodMs = Math.Max(1, (int)(camSettings.FrameRocTimePeriod.TotalMilliseconds / RoCBufferSize));

        // framePeriodMs spreads the 200 slots over FrameRocTimePeriod: a 10 s period gives 50 ms
        // per sample, and any period under 200 ms is clamped to 1 ms. With 120 ms accumulated, the
        // loop adds two samples and leaves 20 ms. Exactly 50 ms adds none, because the test is
        // strictly greater.
        var framePointsAdded = 0;
        // Any backlog beyond 8 samples stays in _frameRocBaseTime and is drained on later calls.
        while (_frameRocBaseTime > framePeriodMs && framePointsAdded < MaxPointsPerCall)
        {
            // Each sample copies the statistics PerformFrameCalculation just wrote, so a catch-up
            // burst adds identical samples.
            _rocFrameHistory.Add(new MinMaxMeanStruct
            {
                Min  = newFrame.MetaData.MinTempC,
                Max  = newFrame.MetaData.MaxTempC,
                Mean = newFrame.MetaData.MeanTempC
            });

            _frameRocBaseTime -= framePeriodMs;
            framePointsAdded++;
        }

        // Dividing by the period in seconds gives °C per second; for example, a 5 °C difference
        // over a 10 s period gives 0.5.
        var rocFrameDiff = GetHistoricalDifference(_rocFrameHistory);
        var rocFrame = rocFrameDiff / (float)camSettings.FrameRocTimePeriod.TotalSeconds;

        newFrame.MetaData.RocTemperatureCpS = rocFrame;
        // Uses the field set in ProcessImage, which holds the same object as camSettings.
        newFrame.MetaData.RocAlarmStatus = RocAlarmConfiguration.GetAlarmStatus(rocFrame, _cameraSettings!.FrameRocAlarmConfiguration);

        // ROI RoC calcs — runs on the same wall-clock tick as the frame path so the ROI
        // RoC is computed against the active ROI config's buffer.
        var rois = deviceConfiguration?.RoiConfiguration?.Rois?.ToArray() ?? null;

        // ROIs here come from deviceConfiguration rather than _roiConfiguration. The two differ
        // when ProcessImage received an explicit ROI configuration.
        if (rois != null)
        {
            // Rebuilds only when the count changes; if the ROIs change but the count stays the
            // same, histories stay paired by position.
            if (_rocRoiHistory == null || _rocRoiHistory.Length != rois.Length)
            {
                // When Rois dictionary rebuilds, the arrays is updated with the new entries. Need to migrate
                // previous history buffers to the new entries

                var oldHistory = _rocRoiHistory;

                _rocRoiHistory = new CircularHistoryBuffer<MinMaxMeanStruct>[rois.Length];

                for (var i = 0; i < rois.Length; i++)
                {
                    var historyMatched = false;

                    if (oldHistory != null)
                    {
                        for (var j = 0; j < oldHistory.Length; j++)
                        {
                            // A history is paired with an ROI through the Id in its first sample,
                            // which the sampling loop below sets from roi.Number.
                            if ((oldHistory[j][0] as MinMaxMeanStruct?)?.Id == rois[i].Number)
                            {
                                _rocRoiHistory[i] = oldHistory[j];
                                historyMatched = true;
                                break;
                            }
                        }
                    }
                    // An ROI with no matching history starts with an empty buffer.
                    if (!historyMatched)
                        _rocRoiHistory[i] = new CircularHistoryBuffer<MinMaxMeanStruct>(RoCBufferSize);
                }
            }

            // The out value of GetRocTimePeriod is discarded; only the period is used, with the
            // same 1 ms floor as the frame path.
            var tr = deviceConfiguration.RoiConfiguration.GetRocTimePeriod(out _);
            var roiPeriodMs = Math.Max(1, (int)(tr.TotalMilliseconds / RoCBufferSize));

            var roiPointsAdded = 0;
            // Every ROI gets a sample in the same pass, so all ROI histories fill at the same
            // rate.
            while (_roiRocBaseTime > roiPeriodMs && roiPointsAdded < MaxPointsPerCall)
            {
                for (var i = 0; i < rois.Length; i++)
                {
                    var roi = rois[i];
                    var buffer = _rocRoiHistory[i];

                    buffer.Add(new MinMaxMeanStruct
                    {
                        Min  = roi.MetaData.MinTempC,
                        Max  = roi.MetaData.MaxTempC,
                        Mean = roi.MetaData.MeanTempC,
                        Id   = roi.Number
                    });
                }

                _roiRocBaseTime -= roiPeriodMs;
                roiPointsAdded++;
            }

            // Each ROI alarm uses the ROI's own RocAlarmConfig. The compared quantity (mean, max
            // or min) still comes from the camera settings through GetHistoricalDifference.
            for (var i = 0; i < rois.Length; i++)
            {
                var roi = rois[i];
                var buffered = _rocRoiHistory[i];
                var roiDiff = GetHistoricalDifference(buffered);
                var rocValue = roiDiff / (float)tr.TotalSeconds;
                roi.MetaData.RocTemperatureCpS = rocValue;
                roi.MetaData.RocAlarmStatus = RocAlarmConfiguration.GetAlarmStatus(rocValue, roi.RocAlarmConfig);
            }
        }
    }
    
    /// <summary>
    /// Returns the first-slot value minus the last-slot value of the field chosen by the camera's
    /// FrameRocAlarmParameter, which applies to ROI buffers too. It returns 0 when camera settings
    /// are null or the parameter is any other value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private float GetHistoricalDifference(CircularHistoryBuffer<MinMaxMeanStruct> buffer)
    {
        var rocValue = 0.0f;
        switch (_cameraSettings?.FrameRocAlarmParameter)
        {
            case AlarmParameter.Mean:
                rocValue = buffer[0].Mean - buffer[buffer.Count -1].Mean;
                break;
            case AlarmParameter.Max:
                rocValue = buffer[0].Max - buffer[buffer.Count - 1].Max;
                break;
            case AlarmParameter.Min:
                rocValue = buffer[0].Min - buffer[buffer.Count - 1].Min;
                break;
        }

        return rocValue;
    }

    /// <summary>
    /// Clears readiness first, so a failing or throwing Initialize leaves UndistortReady false
    /// instead of keeping the previous state.
    /// </summary>
    internal void InitLensUndistort(float[] lensFactors, int width, int height, float focalLen, DeviceCameraLevel2Enumerations.UndistortZoomModes zoomMode = DeviceCameraLevel2Enumerations.UndistortZoomModes.None)
    {
        _undistortReady = false;

        try
        {
            _lensCorrection.Initialize(lensFactors, width, height, focalLen);
            _undistortReady = _lensCorrection.IsReady;
        }
        catch (Exception)
        {
            _undistortReady = false;
        }
    }

    /// <summary>
    /// Maps every pixel of the pinned source through FrameLUT into DeciKValues. In the same pass it
    /// gathers the sum, min and max in four SSE lanes, together with the pixel index of each min
    /// and max. Results go to frame.MetaData in °C, together with the hottest and coldest pixel
    /// indexes and auto-palette limits.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private unsafe void PerformFrameCalculation(ImageFrame frame, GCHandle srcDataHnd)
    {
        var width = frame.MetaData.FrameWidth;
        var height = frame.MetaData.FrameHeight;

        // The loop below handles 8 pixels per iteration and has no tail loop, so the pixel count
        // must be a multiple of 8. Otherwise trailing pixels would be neither converted nor
        // counted while the mean still divides by width*height. It is checked before the LUT and
        // output buffers are pinned.
        if ((frame.BufferSize & 0b0000_0111) != 0)
            throw new Exception("Frame pixel size error");

        // Pinned only for the loop; both handles are freed before the lanes are reduced.
        var lutHnd = GCHandle.Alloc(this.FrameLUT.LUT, GCHandleType.Pinned);
        var lutBase = (ushort*)lutHnd.AddrOfPinnedObject();

        var outHnd = GCHandle.Alloc(frame.FrameData.DeciKValues, GCHandleType.Pinned);
        var outBase = (ushort*)outHnd.AddrOfPinnedObject();

        var srcBase = (ushort*)srcDataHnd.AddrOfPinnedObject();

        var minVec = Vector128.Create(int.MaxValue);
        var maxVec = Vector128.Create(int.MinValue);

        long sum = 0;

        // Scratch holds two groups of four LUT results, so SSE4.1 can widen each group of ushorts
        // into int32 lanes.
        var deciKTmp = (ushort*)_tempSpace;
        var deciKTmp2 = deciKTmp + 4;

        // Lane k holds the pixel index it is working on: 8n+k for the first group of iteration n
        // and 8n+4+k for the second, since the vector advances by 4 after each group.
        var indVec = Vector128.Create(0, 1, 2, 3);
        var maxIndexVec = Vector128.Create(0);
        var minIndexVec = Vector128.Create(0);
        var indInc = Vector128.Create(4);

        // Number of 8-pixel groups; for example, 640×480 gives 38400.
        var count = (width * height) >> 3;

        while (count > 0)
        {
            // Each lane sum gets two values per iteration. So 32710 iterations add at most 65420 ×
            // 65535 = 4,287,299,700, just under the uint32 limit of 4,294,967,296, and the lanes
            // are folded into the 64-bit sum after each chunk.
            var cycleCount = Math.Min(count, 32710);
            count -= cycleCount;

            var vSum = Vector128.AsUInt32(Vector128.Create(0));

            for (var i = 0; i < cycleCount; i++)
            {
                *deciKTmp = lutBase[*srcBase];
                deciKTmp[1] = lutBase[srcBase[1]];
                deciKTmp[2] = lutBase[srcBase[2]];
                deciKTmp[3] = lutBase[srcBase[3]];

                *deciKTmp2 = lutBase[srcBase[4]];
                deciKTmp2[1] = lutBase[srcBase[5]];
                deciKTmp2[2] = lutBase[srcBase[6]];
                deciKTmp2[3] = lutBase[srcBase[7]];

                // Each raw ushort is used directly as an index into the LUT.
                srcBase += 8;

                // Accumulation step
                var vec1 = Sse41.ConvertToVector128Int32(deciKTmp); // need 4 band conversion
                var vec2 = Sse41.ConvertToVector128Int32(deciKTmp2); // need 4 band conversion

                vSum = Sse2.Add(vSum, Vector128.AsUInt32(vec1));

                // Track max value / corresponding index
                maxVec = Sse41.Max(maxVec, vec1);
                // Lanes equal to the running max take their pixel index. Keeping the larger index
                // records the latest pixel that reached the max, because indexes only grow.
                var cmpEq = Sse2.CompareEqual(maxVec, vec1);
                cmpEq = Sse2.And(indVec, cmpEq);
                maxIndexVec = Sse41.Max(cmpEq, maxIndexVec);

                // track min value / corresponding index
                minVec = Sse41.Min(minVec, vec1);
                // The min index also uses Max, which works for the same reason: a newer index is
                // always larger, so ties go to the latest pixel.
                cmpEq = Sse2.CompareEqual(minVec, vec1);
                cmpEq = Sse2.And(indVec, cmpEq);
                minIndexVec = Sse41.Max(cmpEq, minIndexVec);
                // Increment index by 4 for next run.
                indVec = Sse2.Add(indVec, indInc);

                //Repeat accumulation > Max > Min with second result
                vSum = Sse2.Add(vSum, Vector128.AsUInt32(vec2));
                maxVec = Sse41.Max(maxVec, vec2);
                cmpEq = Sse2.CompareEqual(maxVec, vec2);
                cmpEq = Sse2.And(indVec, cmpEq);
                maxIndexVec = Sse41.Max(cmpEq, maxIndexVec);
                minVec = Sse41.Min(minVec, vec2);
                cmpEq = Sse2.CompareEqual(minVec, vec2);
                cmpEq = Sse2.And(indVec, cmpEq);
                minIndexVec = Sse41.Max(cmpEq, minIndexVec);

                indVec = Sse2.Add(indVec, indInc);

                // Convert 8x signed int32 vectors to 8x ushort vector
                var pVec = Sse41.PackUnsignedSaturate(vec1, vec2);
                // PackUnsignedSaturate clamps each int32 to 0..65535 and packs both groups into
                // eight deci-Kelvin values, stored in pixel order.
                Sse2.Store(outBase, pVec);
                outBase += 8;
            }

            // Folding after every chunk keeps the 64-bit total exact for frames of any size.
            sum += vSum.GetElement(0);
            sum += vSum.GetElement(1);
            sum += vSum.GetElement(2);
            sum += vSum.GetElement(3);
        }

        lutHnd.Free();
        outHnd.Free();

        // Locate min/max in vector and index
        // Iterate array of max vectors
        var maxTemp = 0;
        // 65536 is above any ushort, so the first lane always replaces minTemp; maxTemp starts at
        // 0.
        var minTemp = 65536;
        var maxIndex = 0;
        var minIndex = 0;

        // Auto-palette limits are the average of the four lane minimums and maximums, not the
        // absolute extremes. For example, lane minimums of 2900, 2910, 2920 and 2930 dK give 2915
        // dK.
        var autoMinSum = 0;
        var autoMaxSum = 0;

        for (var i = 0; i < 4; i++)
        {
            var tempVal = minVec.GetElement(i);
            autoMinSum += tempVal;
            if (tempVal < minTemp)
            {
                minTemp = tempVal;
                minIndex = minIndexVec.GetElement(i);
            }

            tempVal = maxVec.GetElement(i);
            autoMaxSum += tempVal;
            if (tempVal > maxTemp)
            {
                maxTemp = tempVal;
                maxIndex = maxIndexVec.GetElement(i);
            }
        }

        // Integer division of the 64-bit sum by the pixel count truncates the mean to whole
        // deci-Kelvin before conversion to °C.
        frame.MetaData.MeanTempC = TemperatureConverter.ConvertDeciKelvinToCelsius((int)(sum / (width * height)));
        frame.MetaData.MaxTempC = TemperatureConverter.ConvertDeciKelvinToCelsius(maxTemp);
        frame.MetaData.MinTempC = TemperatureConverter.ConvertDeciKelvinToCelsius(minTemp);
        frame.MetaData.AutoPaletteMinC = TemperatureConverter.ConvertDeciKelvinToCelsius(autoMinSum / 4);
        frame.MetaData.AutoPaletteMaxC = TemperatureConverter.ConvertDeciKelvinToCelsius(autoMaxSum / 4);

        frame.MetaData.MaxIndex = maxIndex;
        frame.MetaData.MinIndex = minIndex;

        // Records on the frame which LUT produced these values.
        frame.MetaData.FrameLUT = FrameLUT;
    }

    /// <summary>
    /// Blends each raw frame into a per-pixel running average and writes the truncated average DL
    /// into the pinned destination. When integration is off, the destination is not written and the
    /// accumulator is dropped.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private unsafe void PerformImageIntegration(ImageFrame frame, GCHandle destDataHandle, bool usesIntegration)
    {
        if (usesIntegration)
        {
            // Reverse lookups run only when the configured filter temperature differs from the
            // cached one.
            if (this._intFilterAboveTemp.TempC != this._cameraSettings!.FrameIntegration!.FilterAbove)
            {
                this._intFilterAboveTemp.TempC = this._cameraSettings!.FrameIntegration!.FilterAbove;
                this._intFilterAboveTemp.DL = (this.FrameLUT.GetRawFromTemperature(this._intFilterAboveTemp.TempC));
            }
            if (this._intFilterBelowTemp.TempC != this._cameraSettings.FrameIntegration.FilterBelow)
            {
                this._intFilterBelowTemp.TempC = this._cameraSettings.FrameIntegration.FilterBelow;
                this._intFilterBelowTemp.DL = (this.FrameLUT.GetRawFromTemperature(this._intFilterBelowTemp.TempC));
            }

            // There is no tail loop: only BufferSize rounded down to a multiple of 8 is processed.
            var workLengthVec = frame.BufferSize >> 3;

            var srcHandle = GCHandle.Alloc(frame.FrameData!.RawValues, GCHandleType.Pinned);
            var srcBase = (ushort*)srcHandle.AddrOfPinnedObject();
            var outBase = (ushort*)destDataHandle.AddrOfPinnedObject();

            // Data flowing in via RawValues (16-bit DL).
            // Destination is a 32-bit buffer.
            // Shift LV DL values into upper 10 bits, maintaining lower 6 bits for float precision
            if (_imageIntegrationBuffer == null || _imageIntegrationBuffer.Length != frame.BufferSize)
            {
                // The first frame after (re)allocation seeds the accumulator with raw << 6, so it
                // starts equal to that frame; for example, DL 1000 is stored as 64000.
                _imageIntegrationBuffer = new uint[frame.BufferSize];
                for (var i = 0; i < _imageIntegrationBuffer.Length; i++)
                {
                    _imageIntegrationBuffer[i] = srcBase[i];
                    _imageIntegrationBuffer[i] <<= 6;
                }
            }

            var destHandle = GCHandle.Alloc(this._imageIntegrationBuffer, GCHandleType.Pinned);
            var tempsDest = (int*)destHandle.AddrOfPinnedObject();

            var iFrames = _cameraSettings.FrameIntegration.IntegratedFrames;
            // mulNum/256 weights the old average and (256/iFrames)/256 weights the new frame. Four
            // frames give 192 and 64, which is 0.75 and 0.25; three frames give 170 and 85. An
            // IntegratedFrames value of 0 throws DivideByZeroException.
            var mulNum = (256 * (iFrames - 1)) / iFrames;

            var mulNumVec = Vector128.Create(mulNum);
            var mulDenomVec = Vector128.Create(256 / iFrames);

            // A disabled filter side uses int.MinValue or int.MaxValue, which no widened 16-bit
            // value can cross, so that side never marks a pixel.
            var belowTempVec = Vector128.Create(_cameraSettings.FrameIntegration.IsFilterBelow ? _intFilterBelowTemp.DL : int.MinValue);
            var aboveTempVec = Vector128.Create(_cameraSettings.FrameIntegration.IsFilterAbove ? _intFilterAboveTemp.DL : int.MaxValue);
                
            for (var j = 0; j < workLengthVec; j++)
            {
                var srcLow = Sse41.ConvertToVector128Int32(srcBase);
                srcBase += 4;
                var srcHigh = Sse41.ConvertToVector128Int32(srcBase);
                srcBase += 4;

                // register filtering     
                // if (data > filterAbove|| data < filterBelow)
                var valLow = Sse2.CompareGreaterThan(srcLow, aboveTempVec);
                // valLow and valHigh are all-ones for pixels outside the filter band, compared on
                // raw DL before any scaling.
                var valHigh = Sse2.CompareGreaterThan(srcHigh, aboveTempVec);
                valLow = Sse2.Or(valLow, Sse2.CompareLessThan(srcLow, belowTempVec));
                valHigh = Sse2.Or(valHigh, Sse2.CompareLessThan(srcHigh, belowTempVec));


                // Convert to floating point - original data 10 bits << 6 to retain only one bit of precision
                // multiply by 64 (<<6) to move up to 10 bits, give 6 more floating bits
                srcLow = Sse2.ShiftLeftLogical(srcLow, (byte)6);
                srcHigh = Sse2.ShiftLeftLogical(srcHigh, (byte)6);

                // Multiply src data << 6 with Mul denominator (256 - mulDenominator). (256/mulNumerator)
                var srcLowMul = Sse2.LoadVector128(tempsDest);
                var srcHighMul = Sse2.LoadVector128(tempsDest + 4);

                // With 4 frames, an average of DL 1000 (64000) and a new DL 1100 (70400) give
                // 64000×192 + 70400×64 = 16,793,600. Shifting right by 8 gives 65,600, which is DL
                // 1025 after the later >> 6. The largest sum, about 4,194,240 × 256, stays below
                // 2^31.
                var tempRslt = Sse41.MultiplyLow(srcLowMul, mulNumVec);
                srcLow = Sse41.MultiplyLow(srcLow, mulDenomVec);

                var tempRslt2 = Sse41.MultiplyLow(srcHighMul, mulNumVec);
                srcHigh = Sse41.MultiplyLow(srcHigh, mulDenomVec);

                // Add multiplied results to proper part of working floating point data
                var aSavLow = Sse2.Add(tempRslt, srcLow);
                var aSavHigh = Sse2.Add(tempRslt2, srcHigh);
                    
                // Right shift low and high data by 8 to give pixel resolution output
                var aSavLowShift = Sse2.ShiftRightLogical(aSavLow, (byte)8);
                var aSavHighShift = Sse2.ShiftRightLogical(aSavHigh, (byte)8);

                // Collapse Fp work value to normal in according with Valid data mask valLow, valHigh   
                srcLowMul = Sse41.BlendVariable(aSavLowShift, srcLowMul, valLow);
                // BlendVariable takes the second operand where the mask is set, so filtered pixels
                // keep their previous accumulator value and only in-band pixels are averaged.
                srcHighMul = Sse41.BlendVariable(aSavHighShift, srcHighMul, valHigh);

                // Store temp accumulated values to destination working buffer
                Sse2.Store(tempsDest, srcLowMul);
                tempsDest += 4;
                Sse2.Store(tempsDest, srcHighMul);
                tempsDest += 4;

                // Dropping the 6 fraction bits gives the integer average DL, written to the buffer
                // PerformFrameCalculation reads.
                srcLowMul = Sse2.ShiftRightLogical(srcLowMul, (byte)6);
                srcHighMul = Sse2.ShiftRightLogical(srcHighMul, (byte)6);

                // Convert 32 bit max value to 16bit with saturation - to u ushort
                var pVec = Sse41.PackUnsignedSaturate(srcLowMul, srcHighMul);
                Sse2.Store(outBase, pVec);
                outBase += 8;
            }

            destHandle.Free();
            srcHandle.Free();
        }
        else
            _imageIntegrationBuffer = null;
    }

    /// <summary>
    /// Pins the caller's source array for this call only. Results go into roi.MetaData when
    /// populateResultMetadata is set, and per-pixel values into roiPixelOutputBuffer when one is
    /// given.
    /// </summary>
    public void ProcessRoi(RegionOfInterest roi, ushort[] sourceData, bool populateResultMetadata, ushort[] roiPixelOutputBuffer = null)
    {
        var hnd = GCHandle.Alloc(sourceData, GCHandleType.Pinned);
        ProcessRoi(roi, hnd, populateResultMetadata, roiPixelOutputBuffer);
        hnd.Free();
    }

    /// <summary>
    /// Converts each ROI pixel through the ROI's own LUT and drops pixels outside the optional
    /// correction thresholds. It gathers the in-range count, sum, min and max with source indexes,
    /// plus the count above the level temperature. The first len % 8 pixels go through a scalar
    /// loop and the rest through an 8-wide SSE loop, both feeding the same totals. It returns
    /// without output on a null ROI, unpinned source, missing LUT or pixel list, or an output
    /// buffer whose length differs from the pixel list.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private unsafe void ProcessRoi(RegionOfInterest roi, GCHandle sourceDataHandle, bool populateResultMetadata, ushort[] roiPixelOutputBuffer = null)
    {
        if (roi == null)
            return;
        if (!sourceDataHandle.IsAllocated)
            return;
        if (roi.MetaData.FrameLUT == null)
            return;

        var pixels = roi.Pixels;
        if (pixels == null)
            return;

        var roiPixelOutHnd = new GCHandle();
        var pixelsHnd = new GCHandle();
        var lutHnd = new GCHandle();

        // Scratch layout: track1 and track2 are the two 4-ushort staging groups, and
        // retDecikBuffer is a throwaway result area used when no output buffer is given.
        var track1 = (ushort*)_tempSpace;
        var track2 = track1 + 4;
        var retDecikBuffer = track2 + 4;

        var minIndex = 0;
        var maxIndex = 0;
        long sumTemp = 0;

        // minTemp holds the upper acceptance bound, from the high threshold, and maxTemp the lower
        // bound, from the low threshold. With neither threshold set, the band covers the whole
        // 0..65535 range.
        var minTemp = ushort.MaxValue;
        var maxTemp = ushort.MinValue;
        if (roi.IsCorrectionHighThreshold)
        {
            minTemp = TemperatureConverter.ConvertCelsiusToDeciKelvin(roi.CorrectionHighThresholdC);
        }
        if (roi.IsCorrectionLowThreshold)
        {
            maxTemp = TemperatureConverter.ConvertCelsiusToDeciKelvin(roi.CorrectionLowThresholdC);
        }

        var maxi = int.MinValue;
        var mini = int.MaxValue;
        minIndex = maxIndex = 0;
        var len = pixels.Length;
        
        var aboveLevelCount = 0;
        var countOfPixels = 0;
        // Without a level temperature, levelTemp stays 65535, which no value passes in the vector
        // test.
        var levelTemp = ushort.MaxValue;
        var levelTempEnabled = roi.IsLevelTemperatureEnabled;
        if (levelTempEnabled)
        {
            levelTemp = TemperatureConverter.ConvertCelsiusToDeciKelvin(roi.LevelTemperatureC);
        }

        // Holds 0 or 1; it is multiplied by 8 below to decide whether the vector store pointer
        // advances.
        var isOutputtingPixels = 0;

        try
        {
            var processedResultsBufferBase = retDecikBuffer;

            // Determine whether iterating the pixel area and/or storing temperatures
            // (1) Stats only - no output buffer needed
            // (2) Calculate & populate output buffer
            // (3) ROI graphic only - no stats, only populating the output buffer
            if (roiPixelOutputBuffer != null)
            {
                // Returning here still runs the finally block; nothing is pinned yet.
                if (roiPixelOutputBuffer.Length != pixels.Length)
                    return;

                roiPixelOutHnd = GCHandle.Alloc(roiPixelOutputBuffer, GCHandleType.Pinned);
                processedResultsBufferBase = (ushort*)roiPixelOutHnd.AddrOfPinnedObject();
                isOutputtingPixels = 1;
            }

            lutHnd = GCHandle.Alloc(roi!.MetaData.FrameLUT.LUT, GCHandleType.Pinned);
            var lutBase = (ushort*)lutHnd.AddrOfPinnedObject();
            pixelsHnd = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            var pixelsBase = (int*)pixelsHnd.AddrOfPinnedObject();
            var sourceBase = (ushort*)sourceDataHandle.AddrOfPinnedObject();

            // For example, 21 pixels give a drag of 5 scalar pixels from the start, then 2 vector
            // iterations over the remaining 16.
            var iterations = len / 8;

            var drag = len - (iterations * 8);

            for (var i = 0; i < drag; i++)
            {
                // Pixel list entries are indexes into the full frame buffer, so source and LUT
                // reads jump across the frame.
                var idx = pixelsBase[i];
                var decik = lutBase[sourceBase[idx]];
                // Out-of-range pixels are written out as 0 and left out of every statistic.
                if (decik >= maxTemp && decik <= minTemp)
                {
                    if (decik > maxi)
                    {
                        maxi = decik;
                        maxIndex = idx;
                    }

                    if (decik < mini)
                    {
                        mini = decik;
                        minIndex = idx;
                    }

                    if (levelTempEnabled)
                    {
                        if (decik >= levelTemp)
                            ++aboveLevelCount;
                    }
                    ++countOfPixels;
                    sumTemp += decik;
                }
                else
                    decik = 0;

                processedResultsBufferBase[i] = decik;
            }

            if (iterations != 0)
            {
                pixelsBase = pixelsBase + drag;

                // These hold the per-lane running minimum and maximum temperatures. They start at
                // int.MaxValue and int.MinValue so the first in-range value replaces them.
                var maxIndVec = Vector128.Create(int.MinValue);
                var minIndVec = Vector128.Create(int.MaxValue);

                // maxVec holds the upper bound and minVec the lower bound of the band, the same
                // band as the scalar test.
                var maxVec = Vector128.Create((int)minTemp);
                var minVec = Vector128.Create((int)maxTemp);
                var maxIndexVec = Vector128.Create(0);
                var minIndexVec = Vector128.Create(0);
                var countOfPixelsVec = Vector128.Create(0);
                var aboveLevelCountVec = Vector128.Create(0);

                var levelTempVec = Vector128.Create((int)levelTemp);

                var processedResultsInVec = processedResultsBufferBase + drag;
                // This is 8 when writing into the caller's buffer and 0 otherwise, so without an
                // output buffer every store lands on the same scratch slot.
                var nextVectorOffset = 8 * isOutputtingPixels;

                while (iterations > 0)
                {
                    var vSumCycle = Vector128.AsUInt32(Vector128.Create(0x0000_0000));
                    // The same 32710 chunk limit as the frame pass keeps each uint32 lane sum from
                    // overflowing.
                    var cycleCount = Math.Min(iterations, 32710);
                    iterations -= cycleCount;

                    for (var i = 0; i < cycleCount; i++)
                    {
                        var ind = Vector128.Create(pixelsBase[0], pixelsBase[1], pixelsBase[2], pixelsBase[3]);
                        *track1 = lutBase[sourceBase[*pixelsBase]];
                        track1[1] = lutBase[sourceBase[pixelsBase[1]]];
                        track1[2] = lutBase[sourceBase[pixelsBase[2]]];
                        track1[3] = lutBase[sourceBase[pixelsBase[3]]];

                        *track2 = lutBase[sourceBase[pixelsBase[4]]];
                        track2[1] = lutBase[sourceBase[pixelsBase[5]]];
                        track2[2] = lutBase[sourceBase[pixelsBase[6]]];
                        track2[3] = lutBase[sourceBase[pixelsBase[7]]];

                        var vec1 = Sse41.ConvertToVector128Int32(track1);
                        var vec2 = Sse41.ConvertToVector128Int32(track2);

                        // filter < min / > max temp
                        var cmp = Sse2.CompareLessThan(vec1, minVec);
                        // cmp is all-ones for lanes outside the band.
                        cmp = Sse2.Or(Sse2.CompareGreaterThan(vec1, maxVec), cmp);

                        // Track values within range
                        var vecBlend = Sse41.Min(minIndVec, vec1);
                        // The blend keeps the previous lane value where cmp is set, so
                        // out-of-range pixels cannot move the running min or max.
                        minIndVec = Sse41.BlendVariable(vecBlend, minIndVec, cmp);
                        vecBlend = Sse41.Max(maxIndVec, vec1);
                        maxIndVec = Sse41.BlendVariable(vecBlend, maxIndVec, cmp);

                        // Track Corresponding input data index of min/max
                        var cmpEq = Sse2.CompareEqual(maxIndVec, vec1);
                        // A lane takes the new pixel index when its running max equals the value
                        // just seen, so ties go to the later pixel.
                        maxIndexVec = Sse41.BlendVariable(maxIndexVec, ind, cmpEq);

                        cmpEq = Sse2.CompareEqual(minIndVec, vec1);
                        minIndexVec = Sse41.BlendVariable(minIndexVec, ind, cmpEq);

                        // Sum temperatures of pixels within range (out of range pixels become 0)
                        vec1 = Sse2.AndNot(cmp, vec1);
                        // The AndNot just above zeroes out-of-range lanes, so they add nothing
                        // here and are stored as 0.
                        vSumCycle = Sse2.Add(Vector128.AsUInt32(vec1), vSumCycle);

                        // Count of pixels within range
                        var aboveMask = Sse2.AndNot(cmp, Vector128.Create(1));
                        // AndNot(cmp, 1) yields 1 for in-range lanes and 0 otherwise.
                        countOfPixelsVec = Sse2.Add(countOfPixelsVec, aboveMask);

                        // Check if pixel temperature is > Level temperature
                        var aboveLevel = Sse2.CompareGreaterThan(vec1, levelTempVec);
                        // Counts in-range lanes strictly above levelTemp; out-of-range lanes are
                        // already 0 and masked off.
                        aboveMask = Sse2.And(aboveLevel, aboveMask);
                        aboveLevelCountVec = Sse2.Add(aboveLevelCountVec, aboveMask);

                        ind = Vector128.Create(pixelsBase[4], pixelsBase[5], pixelsBase[6], pixelsBase[7]);
                        cmp = Sse2.CompareLessThan(vec2, minVec);
                        cmp = Sse2.Or(Sse2.CompareGreaterThan(vec2, maxVec), cmp);

                        vecBlend = Sse41.Min(minIndVec, vec2);
                        minIndVec = Sse41.BlendVariable(vecBlend, minIndVec, cmp);

                        vecBlend = Sse41.Max(maxIndVec, vec2);
                        maxIndVec = Sse41.BlendVariable(vecBlend, maxIndVec, cmp);

                        cmpEq = Sse2.CompareEqual(maxIndVec, vec2);
                        maxIndexVec = Sse41.BlendVariable(maxIndexVec, ind, cmpEq);

                        cmpEq = Sse2.CompareEqual(minIndVec, vec2);
                        minIndexVec = Sse41.BlendVariable(minIndexVec, ind, cmpEq);

                        vec2 = Sse2.AndNot(cmp, vec2);
                        vSumCycle = Sse2.Add(Vector128.AsUInt32(vec2), vSumCycle);

                        aboveMask = Sse2.AndNot(cmp, Vector128.Create(1));
                        countOfPixelsVec = Sse2.Add(countOfPixelsVec, aboveMask);

                        aboveLevel = Sse2.CompareGreaterThan(vec2, levelTempVec);
                        aboveMask = Sse2.And(aboveLevel, aboveMask);
                        aboveLevelCountVec = Sse2.Add(aboveLevelCountVec, aboveMask);

                        // Store processed results to secondary ROI buffers
                        var tgtVec = Sse41.PackUnsignedSaturate(vec1, vec2);
                        // Stores the eight results in list order after the scalar ones. Without an
                        // output buffer, each store overwrites the same scratch area.
                        Sse2.Store(processedResultsInVec, tgtVec);
                        processedResultsInVec += nextVectorOffset; // > 0 when not outputting pixels
                        pixelsBase += 8; // > 2 element x 4 block = 8 pixel indexes per iteration
                    }

                    sumTemp += vSumCycle.GetElement(0);
                    sumTemp += vSumCycle.GetElement(1);
                    sumTemp += vSumCycle.GetElement(2);
                    sumTemp += vSumCycle.GetElement(3);
                }

                // order max and min vectors, find largest/smallest value
                for (var i = 0; i < 4; i++)
                {
                    // Lane results merge with any values from the scalar loop already held in mini
                    // and maxi.
                    var val = minIndVec.GetElement(i);
                    if (val < mini)
                    {
                        mini = val;
                        minIndex = minIndexVec.GetElement(i);
                    }

                    val = maxIndVec.GetElement(i);
                    if (val > maxi)
                    {
                        maxi = val;
                        maxIndex = maxIndexVec.GetElement(i);
                    }

                    countOfPixels += countOfPixelsVec.GetElement(i);
                    if (levelTempEnabled)
                        aboveLevelCount += aboveLevelCountVec.GetElement(i);
                }
            }

            // Freed as soon as the loops end. The finally block frees only handles still
            // allocated, such as after an exception.
            lutHnd.Free();
            pixelsHnd.Free();

            // ReSharper disable once InvertIf
            if (populateResultMetadata)
            {
                if (countOfPixels > 0)
                {
                    // The mean is the in-range sum over the in-range count, truncated to whole
                    // deci-Kelvin; for example, 3 pixels summing 9000 dK give 3000 dK.
                    roi.MetaData.MeanTempC = TemperatureConverter.ConvertDeciKelvinToCelsius((int)(sumTemp / countOfPixels));
                    roi.MetaData.MaxTempC = TemperatureConverter.ConvertDeciKelvinToCelsius(maxi);
                    roi.MetaData.MinTempC = TemperatureConverter.ConvertDeciKelvinToCelsius(mini);
                    roi.MetaData.MaxIndex = maxIndex;
                    roi.MetaData.MinIndex = minIndex;
                    if (levelTempEnabled)
                    {
                        // Percentages of in-range pixels; for example, 30 of 120 above gives 25
                        // and 75.
                        roi.MetaData.ROILevelTemperatureAbove = (aboveLevelCount * 100.0f) / countOfPixels;
                        roi.MetaData.ROILevelTemperatureBelow = 100 - roi.MetaData.ROILevelTemperatureAbove;
                    }
                }
                else
                {
                    // With no pixel in range, the temperatures become NaN and both level
                    // percentages 0.
                    roi.MetaData.MeanTempC = float.NaN;
                    roi.MetaData.MaxTempC = float.NaN;
                    roi.MetaData.MinTempC = float.NaN;
                    roi.MetaData.MaxIndex = maxIndex;
                    roi.MetaData.MinIndex = minIndex;
                    roi.MetaData.ROILevelTemperatureAbove = 0;
                    roi.MetaData.ROILevelTemperatureBelow = 0;
                }

                // The alarm is rebuilt from the values just written, NaN included.
                roi.MetaData.Alarm = new Alarm(roi.AlarmConfig!, roi.MetaData.MinTempC, roi.MetaData.MeanTempC, roi.MetaData.MaxTempC );
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so one failing ROI does not stop ProcessImage.
            ErrorLogService.Error(GetType(), "Error updating ROI values", ex, nameof(ProcessRoi));
        }
        finally
        {
            if (lutHnd.IsAllocated) 
                lutHnd.Free();
            if (pixelsHnd.IsAllocated)
                pixelsHnd.Free();
            if (roiPixelOutHnd.IsAllocated) 
                roiPixelOutHnd.Free();
           
        }
    }

    /// <summary>
    /// Handles every ROI in list order. It resolves emissivity and background temperature,
    /// refreshes the frame size and pixel list, and picks or updates a LUT. It then computes
    /// statistics through ProcessRoi, snapshots the metadata into frame.RoiMetaData and passes the
    /// alarm status to the beep manager.
    /// </summary>
    private void UpdateRoiValues(ImageFrame frame, GCHandle sourceDataHandle)
    {
        if (!sourceDataHandle.IsAllocated)
            return;

        var allRois = _roiConfiguration.Rois.ToArray() ;

        // Reallocated only when the ROI count changes; otherwise slots are overwritten by
        // position.
        if (frame.RoiMetaData == null || allRois.Length != frame.RoiMetaData.Length)
            frame.RoiMetaData = new RoiMetaData[allRois.Length];

        for (var i = 0; i < allRois.Length; i++)
        {
            var roi = allRois[i];

            // Update auto emissivity if required
            var hasRoiEmissivity = roi.RoiEmissivityMode != 0;

            // Mode 0 and any unlisted mode inherit the frame emissivity. hasRoiEmissivity is what
            // later decides whether the ROI needs its own LUT.
            switch (roi.RoiEmissivityMode)
            {
                default:
                    roi.MetaData.Emissivity = frame.MetaData.Emissivity;
                    break;
                case RoiEmissivityMode.Emissivity:
                case RoiEmissivityMode.IO:
                case RoiEmissivityMode.ExternalTemperature:
                    roi.MetaData.Emissivity = roi.Emissivity;
                    break;
                case RoiEmissivityMode.ReferenceRoi:
                    // Reads the reference ROI's emissivity as it stands: this frame's value if
                    // that ROI comes earlier in the list, otherwise last frame's. A missing
                    // reference leaves the previous emissivity in place.
                    var refRoi = allRois.FirstOrDefault(x => x.Id == roi.RoiEmissivityReferenceId);
                    if (refRoi != null)
                        roi.MetaData.Emissivity = refRoi.MetaData.Emissivity;
                    break;
                case RoiEmissivityMode.Tag:
                    var tag = _tagStore.GetTag(roi.RoiEmissivityReferenceTagId);
                    if (tag != null)
                    {
                        var emissivity = tag.GetValue<double>();
                        // Tag values are clamped to 0.01..1.2, so 1.5 becomes 1.2; a missing tag
                        // gives 1.0.
                        if (emissivity < 0.01) emissivity = 0.01;
                        if (emissivity > 1.2) emissivity = 1.2;
                        roi.MetaData.Emissivity = emissivity;
                    }
                    else
                    {
                        roi.MetaData.Emissivity = 1.0;
                    }

                    break;
            }

            // Update auto background temp if required
            var hasRoiBackground = roi.RoiBackgroundMode != 0;

            switch (roi.RoiBackgroundMode)
            {
                default:
                    roi.MetaData.BgTempC = frame.MetaData.BgTempC;
                    break;
                case RoiBackgroundMode.Background:
                case RoiBackgroundMode.IO:
                    roi.MetaData.BgTempC = roi.BackgroundTemperature;
                    break;
                case RoiBackgroundMode.ReferenceRoi:
                    // Uses the reference ROI's mean temperature: this frame's value if that ROI
                    // was processed earlier in the loop, otherwise the previous frame's.
                    var refRoi = allRois.FirstOrDefault(x => x.Id == roi.RoiBackgroundReferenceId);
                    if (refRoi != null)
                        roi.MetaData.BgTempC = refRoi.MetaData.MeanTempC;
                    break;
                case RoiBackgroundMode.Tag:
                    var tag = _tagStore.GetTag(roi.RoiBackgroundReferenceTagId);
                    if (tag != null)
                    {
                        // Falls back to the ROI's camera minimum when the tag's data context is
                        // not a temperature unit.
                        var val = roi.MetaData.CameraMinTempC;
                        if (tag.DataType == typeof(TimedDouble))
                        {
                            var d = (float)tag.GetValue<TimedDouble>().Value;
                            switch (tag.DataContext)
                            {
                                case TagDataContext.TemperatureC:
                                    val = d;
                                    break;
                                case TagDataContext.TemperatureF:
                                    val = (float)TemperatureConverter.ConvertFahrenheitToCelsius(d);
                                    break;
                                case TagDataContext.TemperatureK:
                                    val = (float)TemperatureConverter.ConvertKelvinToCelsius(d);
                                    break;
                                default:
                                    val = roi.MetaData.CameraMinTempC;
                                    break;
                            }
                        }
                        else
                        {
                            val = (float)tag.GetValue<double>();
                        }

                        // The clamp uses the ROI's camera range from before the frame values are
                        // copied in below, so it reflects the last processed frame.
                        if (val < roi.MetaData.CameraMinTempC)
                            val = roi.MetaData.CameraMinTempC;
                        if (val > roi.MetaData.CameraMaxTempC)
                            val = roi.MetaData.CameraMaxTempC;

                        roi.MetaData.BgTempC = val;
                    }
                    else
                    {
                        // A missing tag sets the background to 0 °C.
                        roi.MetaData.BgTempC = 0.0f;
                    }
                    break;
            }

            roi.MetaData.CameraMinTempC = frame.MetaData.CameraMinTempC;
            roi.MetaData.CameraMaxTempC = frame.MetaData.CameraMaxTempC;

            var width = frame.MetaData.FrameWidth;
            var height = frame.MetaData.FrameHeight;
            // A frame size change flags the pixel list for a rebuild before GeneratePixelList
            // runs.
            if (roi.MetaData.FrameWidth != width || roi.MetaData.FrameHeight != height)
                roi.IsRoiPixelsCalculationNeeded = true;
            roi.MetaData.FrameWidth = width;
            roi.MetaData.FrameHeight = height;

            roi.GeneratePixelList(width, height);

            // A background set on the ROI forces Manual mode in its LUT; otherwise the LUT follows
            // the camera's mode.
            var bgMode = hasRoiBackground ? BackgroundMode.Manual : frame.MetaData.OnCameraBgMode;

            if (hasRoiEmissivity || hasRoiBackground)
            {
                // Create a new LUT if not exists, or if currently shared with the parent frame.
                // ROI replaces it entirely - rather than relying on another external instance.
                if (roi.MetaData.FrameLUT == null || roi.MetaData.FrameLUT == FrameLUT)
                {
                    // An ROI that has no LUT or still points at the pipeline's FrameLUT, such as
                    // one that had no overrides earlier, gets its own instance built on
                    // FrameLUT.Correction.
                    var roiLut = new TemperatureLUT(
                        FrameLUT.Correction,
                        roi.MetaData.Emissivity,
                        roi.MetaData.BgTempC,
                        bgMode,
                        frame.AmbientC);

                    roi.MetaData.FrameLUT = roiLut;
                }

                // Update any values which may have changed
                roi.MetaData.FrameLUT.InvalidateCacheNow(
                    roi.MetaData.Emissivity,
                    roi.MetaData.BgTempC,
                    bgMode,
                    frame.AmbientC );
            }
            else
            {
                // With no overrides the ROI shares the frame LUT; if an override is later set, the
                // equality check above gives the ROI its own LUT.
                roi.MetaData.FrameLUT = FrameLUT;
            }

            // Runs before the snapshot, so frame.RoiMetaData holds this frame's statistics and
            // alarm.
            ProcessRoi(roi, sourceDataHandle, true);
            frame.RoiMetaData[i] = new RoiMetaData(roi.MetaData);

            // ROI alarm beep manager
            AlarmBeepManager.Instance.TriggerBeep(roi.MetaData.Alarm.Status);
        }
    }

    /// <summary>
    /// Returns false when there is no corrector or Undistort fails, and ProcessImage then keeps the
    /// raw buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool PerformLensUndistort(ushort[] input, int width, int height, ushort[] output, ParallelOptions parallelOptions = null)
    {
        return _lensCorrection?.Undistort(input, width, height, output) ?? false;
    }
   
    /// <summary>
    /// One RoC sample. Id is set only on ROI samples, from roi.Number, and lets CalculateRoC
    /// re-pair histories after the ROI array is rebuilt.
    /// </summary>
    private struct MinMaxMeanStruct
    {
        public float Min;
        public float Max;
        public float Mean;
        public int Id;
    }


    /// <summary>
    /// Filter threshold cache: TempC is the configured value last seen and DL its raw equivalent
    /// from FrameLUT, compared against raw pixels in PerformImageIntegration.
    /// </summary>
    private struct TempBitsStruct
    {
        public int TempC;
        public int DL;
    }
}
