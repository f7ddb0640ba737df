/*
 * Keeps a set of regions of interest aligned with a moving scene by tracking one anchor rectangle
 * with phase correlation. Each video frame is unpacked into an [x, y] ushort grid, cropped to the
 * anchor's cached rectangle, scaled into a float Mat and phase-correlated against a stored
 * reference crop. The change in shift since the previous accepted frame is applied to the other
 * ROIs on the device, clamped so they stay inside the frame. The reference crop is rebuilt from
 * the current frame when none is stored, when the frame size changes, when the anchor is removed,
 * moved or resized, and after each timer tick. One lock serialises frame processing and reference
 * resets.
 */
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using Microsoft.ML.OnnxRuntime.Tensors;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Rect = System.Windows.Rect;

namespace DalneTec.Processors.Applications.AnchorBasedTrackingProcessor
{
    /// <summary>
    /// Receives frames as an IVideoObserver; the frame subscription, the ROI event subscription and
    /// the timer are set up in the constructor and released only in Dispose.
    /// </summary>
    public sealed class AnchorBasedProcess : IVideoObserver, IDisposable
    {
        private readonly VideoService _videoService;
        private readonly DeviceService _deviceService;
        private IDisposable _videoReceiver;
        private bool _disposed;
        private readonly Device _device;
        private readonly string _deviceName;
        /// <summary>
        /// Guards the reference and current-frame buffers shared by OnVideoUpdate and
        /// ResetReferenceImageFrame.
        /// </summary>
        private readonly object _videoUpdateLock = new object();
        /// <summary>
        /// Full frame and anchor crop of the reference image, indexed [x, y]; they are reallocated
        /// only when the frame or anchor area changes.
        /// </summary>
        private   ushort[,] _benchmarkFrameValues = new ushort[0, 0];
        private   ushort[,] _croppedBenchmarkValues = new ushort[0, 0];
        /// <summary>
        /// Reference crop as a float Mat with rows along image x and columns along image y, and its
        /// min-max normalised copy, which phase correlation reads.
        /// </summary>
        private  Mat _croppedSourceBenchmarkMatValues = new Mat();
        private  Mat _croppedDestBenchmarkMatValues = new Mat();
        /// <summary>
        /// Same pair of Mats for the current frame; they are rewritten on every processed frame.
        /// </summary>
        private   Mat _croppedSourceNewMatVals = new Mat();
        private   Mat _croppedDestNewMatVals = new Mat();
        private  ushort[,] _latestFrameArray = new ushort[0, 0];
        private   ushort[,] _croppedLatestArray = new ushort[0, 0];
        /// <summary>
        /// Shift of the previous accepted frame relative to the reference; subtracting it turns the
        /// cumulative shift into a per-frame step.
        /// </summary>
        private   Point2d _previousShiftVal = new Point2d(0.0, 0.0);
        private AnchorBasedRegionTrackingFunctionSetting _parameters;
        private  RoiConfiguration _roiConfiguration;
        private  RegionOfInterest _targetRoi;
        private  string _targetRoiName = string.Empty;
        /// <summary>
        /// Percentage of the anchor width that one step may move, read from the setting's
        /// MaximumMovements.
        /// </summary>
        private  int _maximumRoiMovePercent;
        /// <summary>
        /// The same limit in pixels, computed in InitializeRoiParameters from the anchor width.
        /// </summary>
        private  int _maximumMovements;
        /// <summary>
        /// Minimum phase-correlation response in percent; it is compared as value / 100, so 60
        /// means 0.6.
        /// </summary>
        private  int _thresholdConfidence;
        private  TimeSpan _timerResetInterval;
        /// <summary>
        /// Cleared by ROI change events so that InitializeRoiParameters reads the anchor geometry
        /// again.
        /// </summary>
        private  bool _isRoiParametersInitialized;
        private int _frameHeight;
        private int _frameWidth;
        /// <summary>
        /// Anchor rectangle in pixels, rounded when captured; cropping and change detection use
        /// these cached values, not the live ROI.
        /// </summary>
        private  int _xPosReferenceFrame;
        private  int _yPosReferenceFrame;
        private  int _roiWidthReferenceFrame;
        private  int _roiHeightReferenceFrame;
        private System.Timers.Timer _updateFrameTimer;
        /// <summary>
        /// False until a reference crop is stored; while false, each frame first builds a reference
        /// from itself.
        /// </summary>
        private bool _referenceFrameResetted=false;
        /// <summary>
        /// Set by the timer and cleared only when a frame reaches the end of OnVideoUpdate, so each
        /// tick forces one reference reset.
        /// </summary>
        private bool _timerElapsed = false;

        /// <summary>
        /// Throws if the settings are null or hold a function setting of another type. The first
        /// frame already builds a reference, so the first timer-driven reset comes one
        /// UpdateTimeInterval after construction.
        /// </summary>
        public AnchorBasedProcess(ROIFunctionBlockSettings roiFunctionBlockSettings)
        {
            ArgumentNullException.ThrowIfNull(roiFunctionBlockSettings);
            _videoService = CommonServiceLocator.ServiceLocator.Current.GetInstance<VideoService>();
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;
            _deviceName = roiFunctionBlockSettings.DeviceName;
            _targetRoiName = roiFunctionBlockSettings.FunctionSetting?.InputROI ?? string.Empty;
            _referenceFrameResetted = false;

            if (roiFunctionBlockSettings.FunctionSetting is not AnchorBasedRegionTrackingFunctionSetting setting)
            {
                throw new ArgumentException("Expected AnchorBasedTrackingFunctionSetting for Region Tracking process");
            }

            // MaximumMovements is a percentage here; it becomes a pixel limit only once the anchor
            // width is known.
            _maximumRoiMovePercent = setting.MaximumMovements;
            _thresholdConfidence = setting.ThresholdValue;
            _timerResetInterval = setting.UpdateTimeInterval;

            _deviceService = CommonServiceLocator.ServiceLocator.Current.GetInstance<DeviceService>();
            _device = _deviceService.GetDevice(_deviceName);
            _device.DeviceConfiguration.RoiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;

            _updateFrameTimer = new System.Timers.Timer();
            // A zero or negative UpdateTimeInterval makes the Interval setter throw.
            _updateFrameTimer.Interval = _timerResetInterval.TotalMilliseconds;
            _updateFrameTimer.AutoReset = true;
            _updateFrameTimer.Elapsed += _updateFrameTimer_Elapsed;
            _updateFrameTimer.Start();
            // Subscribes to this device's frames last, after all the state the frame handler reads
            // has been set up.
            SetVideoReceiver();
        }

        /// <summary>
        /// Runs on a thread pool thread and only raises a flag; the reset itself happens under the
        /// lock on the next processed frame.
        /// </summary>
        private void _updateFrameTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            _timerElapsed = true;
        }

        /// <summary>
        /// Only clears flags in response to ROI edits; any reload of anchor geometry or reference
        /// happens later on the frame path.
        /// </summary>
        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            // Removing a dynamic ROI only marks the anchor parameters stale; they are read again
            // the next time InitialisingPrevFrame runs.
            if ((e.Roi.IsDynamicRoi && (e.RoiChangeType == RoiChangeType.Remove)))
            {
                _isRoiParametersInitialized = false;
            }
            else if (e.Roi.IsTargetRoi)
            {
                ///when the target Roi is removed intialised flag will made false
                if ((e.RoiChangeType == RoiChangeType.Remove))
                {
                    _targetRoi = null;
                    _isRoiParametersInitialized = false;
                    _referenceFrameResetted = false;
                }
                else if ((e.RoiChangeType == RoiChangeType.Change) && ((Math.Round(e.Roi.Position.X, 0) != _xPosReferenceFrame) || (Math.Round(e.Roi.Position.Y, 0) != _yPosReferenceFrame) || (Math.Round(e.Roi.Width, 0) != _roiWidthReferenceFrame) || (Math.Round(e.Roi.Height, 0) != _roiHeightReferenceFrame)))
                {
                    // Counts as a change only if the rounded position or size differs from the
                    // cached rectangle. Math.Round and Convert.ToInt32 both round halves to even,
                    // so the cached values and the comparison agree.
                    _isRoiParametersInitialized = false;
                    _referenceFrameResetted = false;
                }

            }
        }
        /// <summary>
        /// Stores the given frame as the new reference. Monitor locks are reentrant, so calling
        /// this from inside OnVideoUpdate's lock does not block.
        /// </summary>
        private void ResetReferenceImageFrame(ImageFrame imageFrame)
        {
            lock (_videoUpdateLock)
            {
                   
                InitializeFrameWidthHeight(imageFrame);

                if ((_benchmarkFrameValues.Length == 0) ||
                     _benchmarkFrameValues.Length != (imageFrame.MetaData.FrameWidth * imageFrame.MetaData.FrameHeight))
                {
                    _benchmarkFrameValues = new ushort[imageFrame.MetaData.FrameWidth, imageFrame.MetaData.FrameHeight];
                    _latestFrameArray = new ushort[imageFrame.MetaData.FrameWidth, imageFrame.MetaData.FrameHeight];
                }
                if ((_croppedBenchmarkValues.Length == 0) ||
                    (_croppedBenchmarkValues.Length != (_roiWidthReferenceFrame * _roiHeightReferenceFrame)))
                {
                    _croppedBenchmarkValues = new ushort[_roiWidthReferenceFrame, _roiHeightReferenceFrame];
                    _croppedLatestArray = new ushort[_roiWidthReferenceFrame, _roiHeightReferenceFrame];
                }

                // The Mat has rows equal to the anchor width and columns equal to the anchor
                // height, which matches the [x, y] layout of the crop arrays.
                if ((_croppedSourceBenchmarkMatValues.Rows == 0) || 
                     (_croppedSourceBenchmarkMatValues.Rows != _roiWidthReferenceFrame) || 
                     (_croppedSourceBenchmarkMatValues.Cols != _roiHeightReferenceFrame))
                {
                    _croppedSourceBenchmarkMatValues = new Mat(_roiWidthReferenceFrame, _roiHeightReferenceFrame, MatType.CV_32FC1);
                }

                ProcessImageFrame(imageFrame, _benchmarkFrameValues, _croppedBenchmarkValues, _croppedSourceBenchmarkMatValues, _croppedDestBenchmarkMatValues);
            }
            _referenceFrameResetted = true;
        }

        /// <summary>
        /// Builds a reference crop from the current frame in fresh local buffers and returns its
        /// normalised Mat without touching the stored benchmark. It also sizes the current-frame
        /// buffers to the frame and anchor. Anchor parameters are refreshed first so the crop uses
        /// the current rectangle.
        /// </summary>
        private  Mat InitialisingPrevFrame(ImageFrame imageFrame)
        {
            InitializeRoiParameters();
            InitializeFrameWidthHeight(imageFrame);
           
            if ((_croppedSourceNewMatVals.Rows == 0) || 
                (_croppedSourceNewMatVals.Rows != _roiWidthReferenceFrame) || 
                (_croppedSourceNewMatVals.Cols != _roiHeightReferenceFrame))
            {
                // Both current-frame Mats are replaced together when the anchor size changes.
                _croppedSourceNewMatVals = new Mat(_roiWidthReferenceFrame, _roiHeightReferenceFrame, MatType.CV_32FC1);
                _croppedDestNewMatVals = new Mat();
            }

            ushort[,] referenceFrame = new ushort[_frameWidth, _frameHeight];
            ushort[,] croppedBenchmarkArray = new ushort[_roiWidthReferenceFrame, _roiHeightReferenceFrame];
            Mat croppedRefSrcMat = new Mat(_roiWidthReferenceFrame, _roiHeightReferenceFrame, MatType.CV_32FC1);
            Mat croppedRefDstMat = new Mat();

            ProcessImageFrame(imageFrame, referenceFrame, croppedBenchmarkArray, croppedRefSrcMat, croppedRefDstMat);

            if ((_latestFrameArray.Length == 0) ||
                (_latestFrameArray.Length != (imageFrame.MetaData.FrameWidth * imageFrame.MetaData.FrameHeight)))
            {
                _latestFrameArray = new ushort[imageFrame.MetaData.FrameWidth, imageFrame.MetaData.FrameHeight];
            }
            if ((_croppedLatestArray.Length == 0) ||
                (_croppedLatestArray.Length != (_roiWidthReferenceFrame * _roiHeightReferenceFrame)))
            {
                _croppedLatestArray = new ushort[_roiWidthReferenceFrame, _roiHeightReferenceFrame];
            }

            return croppedRefDstMat;
        }
        /// <summary>
        /// Pipeline shared by reference and current frames: flat DeciKValues to an [x, y] grid,
        /// crop to the anchor, then float scaling and min-max normalisation into croppedDestMat.
        /// </summary>
        private void ProcessImageFrame(ImageFrame imageFrame, ushort[,] frameArray, ushort[,] croppedArray, Mat croppedSrcMat, Mat croppedDestMat)
        {
            TempValuesFromImageFrame(imageFrame.FrameData.DeciKValues, frameArray);
            CropImages(frameArray, croppedArray);
            UshortArrayToMat(croppedArray, croppedSrcMat, croppedDestMat);
        }
        /// <summary>
        /// Tracking step for each frame. On the first frame after a reset condition, the reference
        /// comes from this same frame, so its shift is near zero and becomes the baseline; later
        /// frames use the stored benchmark.
        /// </summary>
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            Point2d shiftValue = new Point2d(0.0, 0.0);
            double response = 0.0;
            Point2d difference = new Point2d(0.0,0.0);
            Mat refDstMat;
            bool isInitialized = false;
            if (imageFrame is null)
            {
                return;
            }
            lock (_videoUpdateLock)
            {
                refDstMat = _croppedDestBenchmarkMatValues;
                // A new frame size also forces a fresh reference, because the stored crops belong
                // to the old geometry.
                if (!_referenceFrameResetted || ((_frameWidth != imageFrame.MetaData.FrameWidth) || (_frameHeight != imageFrame.MetaData.FrameHeight)))
                {
                    refDstMat= InitialisingPrevFrame(imageFrame);
                    isInitialized= true;
                }
                // Without an anchor ROI nothing is tracked; this return also leaves the timer flag
                // set.
                if (_targetRoi is null)
                {
                    return;
                }
                ProcessImageFrame(imageFrame, _latestFrameArray, _croppedLatestArray, _croppedSourceNewMatVals, _croppedDestNewMatVals);

                (shiftValue, response) = ApplyPhaseCorrelate(refDstMat, _croppedDestNewMatVals);
                // Low-confidence matches are dropped before any ROI moves; for example,
                // ThresholdValue 60 rejects a response of 0.55.
                if (response < (_thresholdConfidence / 100.0f))
                {
                    return;
                }
                if (isInitialized)
                {
                    // The first comparison becomes the baseline, so the step for that frame is
                    // zero.
                    _previousShiftVal = shiftValue;
                }
                // Example: shifts of (2, 0) and then (3, 0) against the same reference give steps
                // of 2 and 1 pixels.
                difference = new Point2d(shiftValue.X - _previousShiftVal.X, shiftValue.Y - _previousShiftVal.Y);
                Point2d displacementVal = new Point2d(Math.Round(difference.X, 4), Math.Round(difference.Y,4));
                // A NaN shift skips the update and keeps the previous shift.
                if( double.IsNaN(shiftValue.X))
                {
                    return;
                }
                UpdateRoiPos(displacementVal, response);
                _previousShiftVal = shiftValue;

                // After a fresh reference or a timer tick, this frame becomes the stored benchmark
                // for later frames.
                if (isInitialized || _timerElapsed)
                {
                    ResetReferenceImageFrame(imageFrame);
                    ErrorLogService.Info(GetType(), $"Reference resetted for AnchorBased Process @ {DateTime.Now}");
                    if (_timerElapsed) {
                        (shiftValue, response) = ApplyPhaseCorrelate(_croppedDestNewMatVals, _croppedDestNewMatVals);
                        _previousShiftVal = shiftValue;
                    }

                }
                       
            }

            // Reached only when no early return happened, so a pending timer reset waits for a
            // frame that passes every check.
            _timerElapsed = false;

        }
        /// <summary>
        /// Copies the anchor rectangle from an [x, y] grid into croppedImg, which must be at least
        /// width by height. Throws ArgumentException if the rectangle extends outside the frame,
        /// for example X 600 with width 50 in a 640-pixel frame.
        /// </summary>
        private void CropImages(ushort[,] imgValues, ushort[,] croppedImg)
        {
            int roiX = _xPosReferenceFrame;
            int roiY = _yPosReferenceFrame;
            int width = _roiWidthReferenceFrame;
            int height = _roiHeightReferenceFrame;

            if (roiX < 0 || roiY < 0 || (roiX + width) > _frameWidth || (roiY + height) > _frameHeight)
                throw new ArgumentException("Crop rectange ROI is out of bounds.");

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    croppedImg[i, j] = imgValues[roiX + i, roiY + j];
                }
            }
        }
        /// <summary>
        /// Converts both inputs to 32-bit float and runs OpenCV phase correlation with a Hanning
        /// window of the same size to damp edge effects. The shift is rounded to 4 decimals, and
        /// the response is the peak strength used as confidence. Both Mats must have the same size.
        /// </summary>
        private (OpenCvSharp.Point2d, double) ApplyPhaseCorrelate(Mat matImg1, Mat matImg2)
        {
            using var src1Matf = new Mat();
            using var src2Matf = new Mat();
            matImg1.ConvertTo(src1Matf, MatType.CV_32FC1);
            matImg2.ConvertTo(src2Matf, MatType.CV_32FC1);

            using var hanningWindow = new Mat();
            Cv2.CreateHanningWindow(hanningWindow, src1Matf.Size(), MatType.CV_32FC1);
            OpenCvSharp.Point2d shift = Cv2.PhaseCorrelate(src1Matf, src2Matf, hanningWindow, out double response);
            return (new Point2d(Math.Round(shift.X, 4), Math.Round(shift.Y, 4)), response);
        }
        /// <summary>
        /// Writes data[i, j] into row i and column j, scaled by 1/65535, then min-max normalises
        /// the result into destMat. Because rows follow the first index (x), the Mat holds the
        /// image transposed.
        /// </summary>
        private void UshortArrayToMat(ushort[,] data, Mat sourceMat, Mat destMat)
        {
            int rows = data.GetLength(0);
            int cols = data.GetLength(1);

            for (int j = 0; j < cols; j++)
            {
                for (int i = 0; i < rows; i++)
                {
                    sourceMat.Set(i, j, data[i, j] / 65535.0f); // Access as data[row, col] = data[i, j]
                                                                // CV_32F is 32-bit floating point format.
                }
            }
            Cv2.Normalize(sourceMat, destMat, 2.0, -1, NormTypes.MinMax);
        }
        /// <summary>
        /// Unpacks a row-major flat buffer (index x + y * width) into a grid sized by imgValues;
        /// for example, x 3 and y 2 in a 640-wide frame read index 1283.
        /// </summary>
        private void TempValuesFromImageFrame(ushort[] deciKValues, ushort[,] imgValues)
        {
            int width = imgValues.GetLength(0);
            int height = imgValues.GetLength(1);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    imgValues[x, y] = deciKValues[x + y * width];
                }
            }
        }
        /// <summary>
        /// Caches the frame size used for the crop bounds and for boundary clamping.
        /// </summary>
        private void InitializeFrameWidthHeight(ImageFrame imageFrame)
        {
            _frameWidth = imageFrame.MetaData.FrameWidth;
            _frameHeight = imageFrame.MetaData.FrameHeight;
            
            if (_frameWidth <= 0 || _frameHeight <= 0)
            {
                return;
            }

        }
        /// <summary>
        /// Reads the anchor geometry once, until a change event clears the flag. The anchor is the
        /// first Rectangle ROI whose name matches InputROI, ignoring case. If there is none, or its
        /// size is not positive, the flag stays false and the next call tries again.
        /// </summary>
        private void InitializeRoiParameters()
        {
            if (_isRoiParametersInitialized)
            {
                return;
            }
            if (_device?.DeviceConfiguration?.RoiConfiguration is null)
            {
                return;
            }
            _roiConfiguration = _device.DeviceConfiguration.RoiConfiguration;
            if (_targetRoi == null)
            {
                _targetRoi = _roiConfiguration.Rois.FirstOrDefault((r) => (r.Name.Equals(_targetRoiName, StringComparison.OrdinalIgnoreCase) && (r.RoiType == RoiType.Rectangle)));
            }
            if (_targetRoi is null)
            {
                return;
            }

            // Marking the ROI as target sends its later change events to the target branch of
            // RoiConfiguration_RoiConfigurationChanged; Dispose clears the mark.
            _targetRoi.IsTargetRoi = true;

            _xPosReferenceFrame = Convert.ToInt32(_targetRoi.Position.X);
            _yPosReferenceFrame = Convert.ToInt32(_targetRoi.Position.Y);
            _roiWidthReferenceFrame = Convert.ToInt32(_targetRoi.Width);
            _roiHeightReferenceFrame = Convert.ToInt32(_targetRoi.Height);
            if (_roiWidthReferenceFrame <= 0 || _roiHeightReferenceFrame <= 0)
            {
                return;
            }

            // Uses integer arithmetic: width 203 at 5 percent gives 1015 / 100 = 10 pixels.
            _maximumMovements = (_roiWidthReferenceFrame * _maximumRoiMovePercent) / 100;

            _isRoiParametersInitialized = true;
        }
        /// <summary>
        /// Only a server change for this device triggers a new subscription.
        /// </summary>
        private void VideoService_VideoServerChanged(object? sender, VideoServerChangedEventArgs e)
        {
            if (e.Name != _deviceName)
            {
                return;
            }
            SetVideoReceiver();
        }
        /// <summary>
        /// Drops the old subscription before taking a new one, so at most one is held. If no
        /// receiver exists yet, the instance stays unsubscribed until the next server change for
        /// this device.
        /// </summary>
        private void SetVideoReceiver()
        {
            _videoReceiver?.Dispose();
            _videoReceiver = null;
            if (string.IsNullOrEmpty(_deviceName))
            {
                return;
            }
            VideoReceiver videoReceiver = _videoService.GetVideoReceiver(_deviceName);
            if (videoReceiver is null)
            {
                return;
            }
            _videoReceiver = videoReceiver.SubscribeObserver(this);
        }
        private void UpdateRoiPos(Point2d shiftVal, double response)
        {
            // The components are swapped because the Mats hold the image transposed:
            // PhaseCorrelate's X runs along image y and its Y along image x.
            var shiftVector = new Vector(shiftVal.Y, shiftVal.X);
            float thres = _thresholdConfidence / 100.0f;
            if (response < thres)
            {
                return;
            }

            // The size of each component is compared with the limit; a jump is skipped entirely
            // rather than trimmed.
            if (Math.Abs(shiftVal.X) > _maximumMovements || Math.Abs(shiftVal.Y) > _maximumMovements)
            {
                return;
            }
            ///Avoid updateing the RoI when no change is found.
            if (shiftVal.X == 0.0 && shiftVal.Y == 0.0)
            {
                return;
            }
            // Excludes the anchor by name, ignoring case; ToList takes a snapshot of the matching
            // ROIs before they are modified.
            var roisCollection = _device.DeviceConfiguration.RoiConfiguration.Rois.Where(r => !r.Name.Equals(_targetRoiName, StringComparison.OrdinalIgnoreCase)).ToList();

            foreach (var roi in roisCollection)
            {
                if (roi.RoiType == RoiType.Point || roi.RoiType == RoiType.Rectangle || roi.RoiType == RoiType.Ellipse)
                {
                    // Each shape's bounding rectangle is clamped to the frame, so the vector
                    // actually applied may be shorter than the step or zero.
                    Vector correctedVector = BoundaryCheck_Rectangle(new Rect(roi.Position.X, roi.Position.Y, roi.Width, roi.Height), shiftVector);

                    roi.Position += correctedVector;
                    roi.RoiLabel.Position += correctedVector;
                }
                else if (roi.RoiType == RoiType.Line)
                {
                    // A line's bounds span its Position and ConnectionEndPoint, plus any
                    // connection points; its start point is set again from the moved Position.
                    Rect lineRect = GetRectanglePositions(roi);
                    Vector correctedVector = BoundaryCheck_Rectangle(lineRect, shiftVector);

                    roi.RoiLabel.Position += correctedVector;
                    roi.Position += correctedVector;
                    roi.ConnectionStartPoint = roi.Position;
                    roi.ConnectionEndPoint += correctedVector;
                }
                else if (roi.RoiType == RoiType.Polyline || roi.RoiType == RoiType.FreeForm)
                {
                    // Every vertex moves by the same clamped vector, and both endpoints are pinned
                    // to the moved Position.
                    Rect connRect = GetRectanglePositions(roi);
                    Vector correctedVector = BoundaryCheck_Rectangle(connRect, shiftVector);
                    for (var i = 0; i < roi.ConnectionPoints.Count; i++)
                    {
                        roi.ConnectionPoints[i] += correctedVector;
                    }

                    roi.RoiLabel.Position += correctedVector;
                    roi.Position += correctedVector;
                    roi.ConnectionStartPoint = roi.Position;
                    roi.ConnectionEndPoint = roi.Position;
                }
            }
        }
        /// <summary>
        /// Returns the bounding box of the connection points, Position and ConnectionEndPoint; for
        /// example, points (10, 5) and (30, 20) give X 10, Y 5, width 20 and height 15.
        /// </summary>
        private Rect GetRectanglePositions(RegionOfInterest roi)
        {
            double minX, minY, width, height;
            List<System.Windows.Point> points = new List<System.Windows.Point>();
            if (roi.ConnectionPoints.Count > 0)
            {
                points.AddRange(roi.ConnectionPoints);
            }
            points.Add(roi.Position);
            points.Add(roi.ConnectionEndPoint);

            double minx = points.Min(p => p.X);
            double miny = points.Min(p => p.Y);
            double maxx = points.Max(p => p.X);
            double maxy = points.Max(p => p.Y);

            minX = minx;
            minY = miny;
            width = maxx - minx;
            height = maxy - miny;

            return new Rect(minX, minY, width, height);
        }
        /// <summary>
        /// Returns the offset that moves roiRect by shiftVector while keeping it inside the frame
        /// on each axis. Example: frame width 640, X 600, width 30, shift +15 gives 615 + 30 = 645,
        /// which is at least 640, so the left edge becomes 610 and the applied X offset is 10.
        /// </summary>
        private Vector BoundaryCheck_Rectangle(Rect roiRect, Vector shiftVector)
        {
            double newLeft = roiRect.X + shiftVector.X;
            double newTop = roiRect.Y + shiftVector.Y;

            if (newLeft < 0)
            {
                newLeft = 0;
            }
            else if ((newLeft + roiRect.Width) >= _frameWidth)
            {
                newLeft = _frameWidth - roiRect.Width;
            }

            if (newTop < 0)
            {
                newTop = 0;
            }
            else if ((newTop + roiRect.Height) >= _frameHeight)
            {
                newTop = _frameHeight - roiRect.Height;
            }

            return new System.Windows.Point(newLeft, newTop) - new System.Windows.Point(roiRect.X, roiRect.Y);
        }
        /// <summary>
        /// Repeated calls do nothing, because _disposed is set in finally even if cleanup threw.
        /// Releases the anchor's target mark, both event subscriptions, the frame subscription and
        /// the timer.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            try
            {
                if (_targetRoi is not null)
                {
                    _targetRoi.IsTargetRoi = false;
                    _targetRoi = null;
                }
                _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
                if (_device?.DeviceConfiguration?.RoiConfiguration is not null)
                {
                    _device.DeviceConfiguration.RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
                }
                _videoReceiver?.Dispose();
                _videoReceiver = null;
                _updateFrameTimer.Stop();
                _updateFrameTimer.Elapsed -= _updateFrameTimer_Elapsed;
                _updateFrameTimer.Dispose();
            }
            finally
            {
                _disposed = true;
            }
        }
    }
}
