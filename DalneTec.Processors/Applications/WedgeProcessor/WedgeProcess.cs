/*
 * Tracks a hot wedge inside a named rectangular target ROI on one device's thermal video and
 * publishes its edge and centre temperatures as tags. Each frame from the subscribed video
 * receiver is sampled on a grid inside the target ROI, filtered into hot points and fitted with a
 * line, and a dynamic line ROI is moved onto that line. For each pixel on that line the hottest
 * neighbour is found, a wedge profile is computed from those indices, three profile markers are
 * placed and four tags are updated. Any failed step hides the line ROI and resets its markers to
 * -1. Target ROI geometry and sampling steps are cached until an ROI configuration event clears
 * _isRoiParametersInitialized, and Dispose removes the dynamic ROI, tags and event subscriptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.Delegates;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.Tags;
using Device = DalneTec.Devices.Api.Level1.Device;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace DalneTec.Processors.Applications.WedgeProcessor;

public sealed partial class WedgeProcess : IVideoObserver, IDisposable
{
    private const int MinimumHotPointsRequired = 5;
    private const int FullResolutionStep = 1;
    private const int InvalidMarkerValue = -1;
    private const int MinimumProfileMarkers = 3;
    private const float AdaptiveThresholdFactor = 0.98f;
    /// <summary>
    /// Sampling steps are chosen so the grid has at most 250 samples per axis, which lets one
    /// 62,500-entry buffer hold every coarse scan.
    /// </summary>
    private const int MaxScanWidth = 250;
    private const int MaxScanHeight = 250;
    private const int MaxDetectionPixels = MaxScanWidth * MaxScanHeight;
    /// <summary>
    /// Peak-index arrays for lines of up to 256 pixels are built on the stack in
    /// CalculatePeakValue, and longer ones on the heap.
    /// </summary>
    private const int StackAllocThreshold = 256;

    private const string DynamicWedgeRoiName = "WedgeROI";
    
    private readonly object _videoUpdateLock = new();
    /// <summary>
    /// Taken from the function setting's InputROI, and matched case-insensitively against rectangle
    /// ROI names.
    /// </summary>
    private readonly string _targetRoiName = string.Empty;
    private readonly VideoService _videoService;
    private readonly DeviceService _deviceService;
    private readonly TagCreator _tagCreator;
    private IDisposable? _videoReceiver;
    private bool _disposed;
        
    private readonly Device _device;
    private readonly string _deviceName;
    private RoiConfiguration _roiConfiguration;
    private readonly RegionOfInterest _dynamicWedgeRoi;
    private RegionOfInterest? _targetRoi;
    
    private readonly string _roiFunctionName;
    private readonly int _leadingEdgeOffset;
    private readonly int _trailingEdgeOffset;
    private readonly int _deltaThreshold;
    private readonly bool _reverseWedgeDirection;
    private readonly float _thresholdCelsius;

    /// <summary>
    /// Stays false until a frame arrives with a valid target ROI, frame size and ROI size, and is
    /// reset by ROI configuration events so the geometry is read again.
    /// </summary>
    private bool _isRoiParametersInitialized;
    private int _roiWidth;
    private int _roiHeight;
    private int _xPosition;
    private int _yPosition;
    private int _frameHeight;
    private int _frameWidth;
    /// <summary>
    /// Grid strides in pixels for sampling the target ROI, where 1 means every pixel; a
    /// fine-resolution retry can leave them at 1 until the next reinitialisation.
    /// </summary>
    private int _stepX;
    private int _stepY;

    /// <summary>
    /// Count of valid entries at the start of _hotPointsBuffer, read after every BuildHotPoints
    /// call to decide whether detection can go on.
    /// </summary>
    private int _hotPointsCount = 0;
    /// <summary>
    /// Reused on every frame by PopulateSampledTemperaturePoints, so any span returned from it is
    /// only valid until the next sampling pass.
    /// </summary>
    private readonly MyPointTemperatureStruct[] _allPointsBuffer;
    private readonly MyPointTemperatureStruct[] _hotPointsBuffer;
    
    private TagId? _leadingEdgeTagId;
    private TagId? _trailingEdgeTagId;
    private TagId? _centreTemperatureTagId;
    private TagId? _deltaAlarmTagId;

    public WedgeProcess(ROIFunctionBlockSettings roiFunctionBlockSettings)
    {
        ArgumentNullException.ThrowIfNull(roiFunctionBlockSettings, nameof(roiFunctionBlockSettings));
            
        _videoService = ServiceLocator.Current.GetInstance<VideoService>();
        _videoService.VideoServerChanged += VideoService_VideoServerChanged;
        _deviceName = roiFunctionBlockSettings.DeviceName;
        _targetRoiName = roiFunctionBlockSettings.FunctionSetting?.InputROI ?? string.Empty;
        _roiFunctionName = roiFunctionBlockSettings.Name;

        if (roiFunctionBlockSettings.FunctionSetting is not WedgeFunctionSetting wedgeFunctionSetting)
            throw new ArgumentException("Expected WedgeFunctionSetting for Wedge process");

        _leadingEdgeOffset = wedgeFunctionSetting.LeadingEdgeOffset;
        _trailingEdgeOffset = wedgeFunctionSetting.TrailingEdgeOffset;
        _deltaThreshold = wedgeFunctionSetting.DeltaThreshold;
        _reverseWedgeDirection = wedgeFunctionSetting.IsReversed;
        _thresholdCelsius = roiFunctionBlockSettings.FunctionSetting.ThresholdValue;
            
        _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
        _device = _deviceService.GetDevice(_deviceName);
        // Leftover wedge ROIs for this device are removed before the new one is added, so only one
        // is registered per device.
        CleanupWedgeRois();
        _device.DeviceConfiguration.RoiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
        _tagCreator = ServiceLocator.Current.GetInstance<TagCreator>();

        _dynamicWedgeRoi = CreateDynamicWedgeRoi(wedgeFunctionSetting);
        _device.DeviceConfiguration.RoiConfiguration.AddRoi(_dynamicWedgeRoi);
        SetVideoReceiver();
        GenerateTags();
        
        // Both buffers are sized to MaxDetectionPixels, which caps how many grid samples one pass
        // may produce.
        _allPointsBuffer = new MyPointTemperatureStruct[MaxDetectionPixels];
        _hotPointsBuffer = new MyPointTemperatureStruct[MaxDetectionPixels];
        _hotPointsCount = 0;
    }
    
    private void CleanupWedgeRois()
    {
        var roiConfiguration = _device?.DeviceConfiguration?.RoiConfiguration;
        if (roiConfiguration is null) return;

        // Only ROIs whose Name and DisplayName both equal the wedge ROI name and that belong to
        // this device are matched. ToList builds the list first, so the configuration's collection
        // is not enumerated while RemoveRoi changes it.
        var roisToRemove = roiConfiguration.Rois
            .Where(r => 
                r.DisplayName != null && r.DisplayName.Equals(DynamicWedgeRoiName, StringComparison.OrdinalIgnoreCase) &&
                r.Name != null && r.Name.Equals(DynamicWedgeRoiName, StringComparison.OrdinalIgnoreCase) &&
                r.DeviceName != null && r.DeviceName.Equals(_deviceName, StringComparison.OrdinalIgnoreCase))
            .ToList();

        foreach (var roi in roisToRemove)
        {
            roiConfiguration.RemoveRoi(roi);
        }
    }

    private RegionOfInterest CreateDynamicWedgeRoi(WedgeFunctionSetting wedgeFunctionSetting)
    {
        return new RegionOfInterest(Guid.NewGuid().ToString(), 0, _deviceName, RoiType.Line, DynamicWedgeRoiName)
        {
            DisplayColor = wedgeFunctionSetting.RoiDisplayColor,
            IsDynamicRoi = true,
            RoiEmissivityMode = Common.Enumerations.RoiEmissivityMode.Emissivity,
            Emissivity = wedgeFunctionSetting.RoiEmissivity,
            DisplayName = DynamicWedgeRoiName
        };
    }

    private void VideoService_VideoServerChanged(object? sender, VideoServerChangedEventArgs e)
    {
        if (e.Name != _deviceName) return;
        SetVideoReceiver();
    }

    private void SetVideoReceiver()
    {
        // Drops the old subscription first so the process never observes two receivers; if none is
        // available, _videoReceiver stays null until a server change for this device arrives.
        _videoReceiver?.Dispose();
        _videoReceiver = null;
        if (string.IsNullOrEmpty(_deviceName)) return;

        var videoReceiver = _videoService.GetVideoReceiver(_deviceName);
        if (videoReceiver is null) return;

        _videoReceiver = videoReceiver.SubscribeObserver(this);
    }

    public void OnVideoUpdate(string serverName, ImageFrame? imageFrame)
    {
        // Detection needs no lock; only the move of the shared line ROI and its pixel list rebuild
        // below are serialised.
        if (!TryValidateAndProcessFrame(imageFrame, out var startPoint, out var endPoint))
        {
            HideAndClearRoi(_dynamicWedgeRoi);
            return;
        }

        lock (_videoUpdateLock)
        {
            UpdateRoiPos(startPoint, endPoint, _dynamicWedgeRoi, _reverseWedgeDirection);
            // Must follow the position update because TryComputeWedgeProfile reads the regenerated
            // Pixels of this ROI.
            _dynamicWedgeRoi.GeneratePixelList(_frameWidth, _frameHeight);
        }

        _dynamicWedgeRoi.ShowRoi = true;

        if (!TryComputeWedgeProfile(imageFrame!, out var wedgeProfile))
        {
            HideAndClearRoi(_dynamicWedgeRoi);
            return;
        }

        // Tags are updated only when markers were placed, so a failed frame leaves the last
        // published values in place.
        if (!SetWedgeMarkers(_dynamicWedgeRoi, wedgeProfile))
        {
            HideAndClearRoi(_dynamicWedgeRoi);
            return;
        }

        UpdateTags(wedgeProfile);
    }

    private bool TryValidateAndProcessFrame(ImageFrame? imageFrame, out System.Numerics.Vector2 startPoint, out System.Numerics.Vector2 endPoint)
    {
        startPoint = default;
        endPoint = default;

        if (imageFrame is null) return false;

        InitializeRoiParameters(imageFrame);
        if (!_isRoiParametersInitialized) return false;

        // A coarse grid pass is tried first, and a full-resolution pass only runs if it yields too
        // few hot points.
        var sampledTemperaturePoints = PopulateSampledTemperaturePoints(imageFrame, _allPointsBuffer);
        if (sampledTemperaturePoints.Length == 0) return false;

        BuildHotPoints(sampledTemperaturePoints, out _, out _);

        if (_hotPointsCount == 0) return false;

        // With fewer than 5 hot points on a strided grid, the ROI is resampled at step 1. If that
        // pass yields nothing, the old steps are restored; if it succeeds, step 1 is kept for
        // later frames. Example: a 640x480 target ROI at step 1 needs 307,200 samples, more than
        // the 62,500-entry buffer, so the pass returns empty and the steps go back to 3x2.
        if (_hotPointsCount < MinimumHotPointsRequired && (_stepX > FullResolutionStep || _stepY > FullResolutionStep))
        {
            // If we found cold spots perhaps fine resolution works better.
            int oldStepX = _stepX;
            int oldStepY = _stepY;
            _stepX = FullResolutionStep;
            _stepY = FullResolutionStep;

            var finePoints = PopulateSampledTemperaturePoints(imageFrame, _allPointsBuffer);
            if (finePoints.Length == 0)
            {
                _stepX = oldStepX;
                _stepY = oldStepY;
                return false;
            }

            BuildHotPoints(finePoints, out _, out _);
            if (_hotPointsCount == 0)
            {
                _stepX = oldStepX;
                _stepY = oldStepY;
                return false;
            }
        }

        // Also rejects the case where even the full-resolution pass found between 1 and 4 hot
        // points.
        if (_hotPointsCount < MinimumHotPointsRequired) return false;

        if (!WedgeDetection.TryGetLineFromROI(_hotPointsBuffer, _hotPointsCount,
                _xPosition, _yPosition, _roiHeight, _roiWidth, out startPoint, out endPoint))
        {
            return false;
        }

        return true;
    }

    private void InitializeRoiParameters(ImageFrame imageFrame)
    {
        // Each early return below leaves the flag false, so initialisation is tried again on the
        // next frame.
        if (_isRoiParametersInitialized) return;

        if (_device?.DeviceConfiguration?.RoiConfiguration is null) return;
        _roiConfiguration = _device.DeviceConfiguration.RoiConfiguration;

        // The target ROI is cached and only looked up again after the configuration handler sets
        // it to null on removal.
        _targetRoi ??= _roiConfiguration.Rois.FirstOrDefault(
            r => r.Name.Equals(_targetRoiName, StringComparison.OrdinalIgnoreCase) && r.RoiType == RoiType.Rectangle);
            
        if (_targetRoi is null) return;

        // The flag lets RoiConfiguration_RoiConfigurationChanged recognise later changes to this
        // ROI.
        _targetRoi.IsTargetRoi = true;

        _frameHeight = imageFrame.MetaData.FrameHeight;
        _frameWidth = imageFrame.MetaData.FrameWidth;

        if (_frameHeight <= 0 || _frameWidth <= 0) return;

        _roiWidth = Convert.ToInt32(_targetRoi.Width);
        _roiHeight = Convert.ToInt32(_targetRoi.Height);
        _xPosition = Convert.ToInt32(_targetRoi.Position.X);
        _yPosition = Convert.ToInt32(_targetRoi.Position.Y);

        if (_roiWidth <= 0 || _roiHeight <= 0) return;

        // Ceiling division keeps each axis at 250 samples or fewer. Example: width 640 gives
        // ceil(640/250) = 3, and height 200 gives ceil(0.8) = 1, raised to at least 1 by Math.Max.
        _stepX = Math.Max(FullResolutionStep, (int)Math.Ceiling(_roiWidth / (double)MaxScanWidth));
        _stepY = Math.Max(FullResolutionStep, (int)Math.Ceiling(_roiHeight / (double)MaxScanHeight));
        _isRoiParametersInitialized = true;
    }

    private bool TryComputeWedgeProfile(ImageFrame imageFrame, [NotNullWhen(true)] out WedgeProfileResult? wedge)
    {
        wedge = null;
            
        try
        {
            var temperature = imageFrame.FrameData.DeciKValues;
            var rawValues = imageFrame.FrameData.IntegratedRawValues;
            // The hard cast throws if the ROI's metadata is not FrameMetaData; the catch below
            // then logs the error and reports failure.
            var frameLut = ((FrameMetaData)_dynamicWedgeRoi.MetaData).FrameLUT;
            var roiPixels = _dynamicWedgeRoi.Pixels;

            if (roiPixels == null || roiPixels.Length == 0)
                return false;

            // The wedge profile is computed from each line pixel's hottest neighbour, not from the
            // line pixels themselves.
            _dynamicWedgeRoi.CalculatedPixels = CalculatePeakValue(temperature, roiPixels, imageFrame.MetaData.FrameWidth);

            wedge = WedgeProfileResult.ComputeWedgeProfile(temperature, 
                _dynamicWedgeRoi.CalculatedPixels, 
                _thresholdCelsius, 
                _leadingEdgeOffset, 
                _trailingEdgeOffset, 
                _deltaThreshold, 
                frameLut,
                rawValues);

            return true;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Invalid wedge profile parameters", ex);
            return false;
        }
    }

    /// <summary>
    /// For each line pixel index, returns the frame index of the highest value in its 3x3
    /// neighbourhood, clipped to the frame edges. Because the comparison is strictly greater, the
    /// centre wins ties and otherwise the first maximum in row-major order is kept. Indices outside
    /// the frame map to -1. Example: width 640 and index 1000 give row 1, col 360, so rows 0 to 2
    /// and cols 359 to 361 are scanned.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private static int[] CalculatePeakValue(ushort[] frameTemp, int[] pixels, int width)
    {
        int frameLength = frameTemp.Length;
        // Integer division, so any trailing partial row is not treated as a row when clipping the
        // neighbourhood.
        int height = frameLength / width;
        
        // Stack allocation for small arrays to avoid heap allocation
        Span<int> maxValueIndex = pixels.Length <= StackAllocThreshold
            ? stackalloc int[pixels.Length]
            : new int[pixels.Length];

        for (int pixelIdx = 0; pixelIdx < pixels.Length; pixelIdx++)
        {
            int centerPixelIndex = pixels[pixelIdx];
            // The unsigned cast also catches negative indices in the same comparison.
            if ((uint)centerPixelIndex >= (uint)frameLength)
            {
                maxValueIndex[pixelIdx] = InvalidMarkerValue;
                continue;
            }

            // Compute row/col
            int row = centerPixelIndex / width;
            int col = centerPixelIndex % width;

            int minRow = Math.Max(0, row - 1);
            int maxRow = Math.Min(height - 1, row + 1);
            int minCol = Math.Max(0, col - 1);
            int maxCol = Math.Min(width - 1, col + 1);

            int maxIndex = centerPixelIndex;
            ushort maxVal = frameTemp[centerPixelIndex];

            // Scan 3x3 neighborhood
            for (int r = minRow; r <= maxRow; r++)
            {
                int startIdx = (r * width) + minCol;
                int endIdx = (r * width) + maxCol;
                
                for (int i = startIdx; i <= endIdx; i++)
                {
                    ushort val = frameTemp[i];
                    if (val > maxVal)
                    {
                        maxVal = val;
                        maxIndex = i;
                    }
                }
            }

            maxValueIndex[pixelIdx] = maxIndex;
        }
        
        // Copies the result to a heap array, which is needed because the span may point at stack
        // memory that ends with this call.
        return maxValueIndex.ToArray();
    }
    
    /// <summary>
    /// Writes frame pixel indices from roi.Pixels at the profile's leading, centre and trailing
    /// positions into markers 0, 1 and 2, so those profile indices are treated as positions along
    /// the line's pixel list. A null ROI, null pixels or null markers returns false without
    /// clearing. Other invalid cases reset every marker to clearValue when clearOnInvalid is set.
    /// </summary>
    private static bool SetWedgeMarkers(RegionOfInterest roi, WedgeProfileResult wedge, bool clearOnInvalid = true, int clearValue = InvalidMarkerValue)
    {
        if (roi?.Pixels == null || roi.ProfileMarkers == null)
            return false;

        // At least three markers are needed because indices 0 to 2 are written below.
        if (roi.Pixels.Length == 0 || roi.ProfileMarkers.Length < MinimumProfileMarkers)
        {
            if (clearOnInvalid) ClearMarkers(roi, clearValue);
            return false;
        }

        if (wedge == null || !wedge.HasValidEdges)
        {
            if (clearOnInvalid) ClearMarkers(roi, clearValue);
            return false;
        }

        int maxIndex = roi.Pixels.Length - 1;
        if (wedge.LeadingIndex < 0 || wedge.LeadingIndex > maxIndex ||
            wedge.CenterIndex < 0 || wedge.CenterIndex > maxIndex ||
            wedge.TrailingIndex < 0 || wedge.TrailingIndex > maxIndex)
        {
            if (clearOnInvalid) ClearMarkers(roi, clearValue);
            return false;
        }

        roi.ProfileMarkers[0].Value = roi.Pixels[wedge.LeadingIndex];
        roi.ProfileMarkers[1].Value = roi.Pixels[wedge.CenterIndex];
        roi.ProfileMarkers[2].Value = roi.Pixels[wedge.TrailingIndex];

        return true;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ClearMarkers(RegionOfInterest roi, int value)
    {
        if (roi?.ProfileMarkers == null) return;
        foreach (var m in roi.ProfileMarkers)
            m.Value = value;
    }

    /// <summary>
    /// Samples the target ROI on a grid starting at its top-left corner with strides _stepX and
    /// _stepY, and stores frame coordinates with Celsius values in the caller's buffer. The
    /// returned span covers only the filled prefix. Example: a 100x60 region at step 3 gives
    /// ceil(100/3) = 34 columns and 20 rows, so 680 samples.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private unsafe ReadOnlySpan<MyPointTemperatureStruct> PopulateSampledTemperaturePoints(
        ImageFrame? imageFrame, MyPointTemperatureStruct[] buffer)
    {
        if (buffer is null || buffer.Length == 0 || imageFrame?.FrameData?.DeciKValues is null) 
            return ReadOnlySpan<MyPointTemperatureStruct>.Empty;

        int width = _frameWidth;
        int stepX = _stepX;
        int stepY = _stepY;
        int xPos = _xPosition;
        int yPos = _yPosition;
        int xEnd = _xPosition + _roiWidth;
        int yEnd = _yPosition + _roiHeight;

        if (width <= 0 || stepX <= 0 || stepY <= 0)
            return ReadOnlySpan<MyPointTemperatureStruct>.Empty;

        int regionWidth = xEnd - xPos;
        int regionHeight = yEnd - yPos;
        
        if (regionWidth <= 0 || regionHeight <= 0)
            return ReadOnlySpan<MyPointTemperatureStruct>.Empty;

        int columns = (regionWidth + stepX - 1) / stepX;
        int rows = (regionHeight + stepY - 1) / stepY;
        int maxPossibleSamples = rows * columns;
        
        // Refuses the pass rather than sampling a partial grid when the full grid would not fit in
        // the buffer.
        if (maxPossibleSamples == 0 || maxPossibleSamples > buffer.Length)
            return ReadOnlySpan<MyPointTemperatureStruct>.Empty;

        var workBuffer = buffer.AsSpan();
        int count = 0;

        var deciKValues = imageFrame.FrameData.DeciKValues;
        // Pins the frame array so its elements can be read through a raw pointer inside the loops.
        fixed (ushort* kelvinPointer = deciKValues)
        {
            for (int sampleRow = 0; sampleRow < rows; sampleRow++)
            {
                int indexY = yPos + (sampleRow * stepY);
                int rowOffset = indexY * width;
                
                for (int sampleCol = 0; sampleCol < columns; sampleCol++)
                {
                    int indexX = xPos + (sampleCol * stepX);
                    int pixelIndex = rowOffset + indexX;

                    // Samples whose linear index falls outside the frame data are skipped, so the
                    // returned count can be lower than rows × columns.
                    if ((uint)pixelIndex < (uint)deciKValues.Length)
                    {
                        float temperature = TemperatureConverter.ConvertDeciKelvinToCelsius(kelvinPointer[pixelIndex]);
                        workBuffer[count++] = new MyPointTemperatureStruct(new Point(indexX, indexY), temperature);
                        
                        if (count >= buffer.Length) break;
                    }
                }
                if (count >= buffer.Length) break;
            }
        }
        
        return workBuffer.Slice(0, count);
    }

    private void RoiConfiguration_RoiConfigurationChanged(object? sender, RoiConfigurationChangedEventArgs e)
    {
        // Removing any dynamic ROI, not only this process's, forces the target geometry to be read
        // again on the next frame.
        if (e.Roi.IsDynamicRoi && e.RoiChangeType == RoiChangeType.Remove)
        {
            _isRoiParametersInitialized = false;
            return;
        }

        // Only the ROI flagged in InitializeRoiParameters triggers these resets. A removal clears
        // the cached reference so the name lookup runs again, and a change recomputes position,
        // size and steps.
        if (e.Roi.IsTargetRoi)
        {
            if (e.RoiChangeType == RoiChangeType.Remove)
            {
                _targetRoi = null;
                _isRoiParametersInitialized = false;
            }
            else if (e.RoiChangeType == RoiChangeType.Change)
            {
                _isRoiParametersInitialized = false;
            }
        }
    }

    /// <summary>
    /// Orders the detected endpoints by X so the line starts at the leftmost point, then swaps them
    /// when startOnRight is set. Example: start (120,40) and end (30,50) become (30,50) to
    /// (120,40), or (120,40) to (30,50) when reversed.
    /// </summary>
    private static void UpdateRoiPos(System.Numerics.Vector2 start, System.Numerics.Vector2 end, RegionOfInterest roi, bool startOnRight)
    {
        var startPt = start;
        var endPt = end;

        if (startPt.X > endPt.X) (startPt, endPt) = (endPt, startPt);

        if (startOnRight)
        {
            roi.ConnectionStartPoint = new Point(endPt.X, endPt.Y);
            roi.ConnectionEndPoint = new Point(startPt.X, startPt.Y);
            return;
        }

        roi.ConnectionStartPoint = new Point(startPt.X, startPt.Y);
        roi.ConnectionEndPoint = new Point(endPt.X, endPt.Y);
    }

    /// <summary>
    /// The attribute tells nullable analysis that all four tag IDs are set, which lets UpdateTags
    /// and RemoveTags pass them without checks.
    /// </summary>
    [MemberNotNull(nameof(_leadingEdgeTagId), nameof(_trailingEdgeTagId), nameof(_centreTemperatureTagId), nameof(_deltaAlarmTagId))]
    private void GenerateTags()
    {
        _leadingEdgeTagId = new TagId(_roiFunctionName, "LeadingEdgeTemperature");
        _trailingEdgeTagId = new TagId(_roiFunctionName, "TrailingEdgeTemperature");
        _centreTemperatureTagId = new TagId(_roiFunctionName, "CentreTemperature");
        _deltaAlarmTagId = new TagId(_roiFunctionName, "DeltaAlarm");
        // Removes any tags with these IDs left by an earlier instance of the same function before
        // they are added again.
        RemoveTags();

        if (_tagCreator is null) return;

        _tagCreator.AddTag(_leadingEdgeTagId, "Leading Edge Temperature",
            0.0, 0.0, 3000.0, TagAccess.Read, TagStatus.DataTag, 
            true, true, true, Common.Enumerations.TagDataContext.Unknown);

        _tagCreator.AddTag(_trailingEdgeTagId, "Trailing Edge Temperature",
            0.0, 0.0, 3000.0, TagAccess.Read, TagStatus.DataTag, 
            true, true, true, Common.Enumerations.TagDataContext.Unknown);

        _tagCreator.AddTag(_centreTemperatureTagId, "Center Temperature",
            0.0, 0.0, 3000.0, TagAccess.Read, TagStatus.DataTag, 
            true, true, true, Common.Enumerations.TagDataContext.Unknown);

        _tagCreator.AddTag(_deltaAlarmTagId, "Delta Alarm",
            false, false, true, TagAccess.ReadWrite, (TagDataWriteDelegate<bool>?)null, TagStatus.DataTag, false, true, false);
    }

    private void UpdateTags(WedgeProfileResult result)
    {
        if (_tagCreator is null) return;
        // The profile temperatures are widened to double for the numeric tags, while the delta
        // alarm is written as a bool.
        _tagCreator.UpdateTag(_leadingEdgeTagId, (double)result.LeadingTempC);
        _tagCreator.UpdateTag(_trailingEdgeTagId, (double)result.TrailingTempC);
        _tagCreator.UpdateTag(_centreTemperatureTagId, (double)result.CenterTempC);
        _tagCreator.UpdateTag(_deltaAlarmTagId, result.EdgeDeltaAlarm);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void HideAndClearRoi(RegionOfInterest roi)
    {
        ArgumentNullException.ThrowIfNull(roi);
        // Writes ShowRoi only when it is set, so an ROI that is already hidden is left alone.
        if (roi.ShowRoi) roi.ShowRoi = false;
        ClearMarkers(roi, InvalidMarkerValue);
    }

    private void RemoveTags()
    {
        if (_tagCreator is null) return;
        _tagCreator.RemoveTag(_leadingEdgeTagId);
        _tagCreator.RemoveTag(_trailingEdgeTagId);
        _tagCreator.RemoveTag(_centreTemperatureTagId);
        _tagCreator.RemoveTag(_deltaAlarmTagId);
    }

    public void Dispose()
    {
        // The finally block marks the instance disposed even if cleanup throws, so a second call
        // does nothing.
        if (_disposed) return;
        try
        {
            _device?.DeviceConfiguration?.RoiConfiguration?.RemoveRoi(_dynamicWedgeRoi);
            RemoveTags();
            if (_targetRoi != null)
            {
                // Clears the flag so later configuration events for this ROI are no longer treated
                // as target changes.
                _targetRoi.IsTargetRoi = false;
                _targetRoi = null;
            }
            _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
            if (_device?.DeviceConfiguration?.RoiConfiguration != null)
            {
                _device.DeviceConfiguration.RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
            }
            _videoReceiver?.Dispose();
            _videoReceiver = null;
        }
        finally
        {
            _disposed = true;
        }
    }
}
