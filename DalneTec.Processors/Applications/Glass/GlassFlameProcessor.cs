/*
 * Watches one furnace camera's video and, depending on settings, republishes frames through its
 * own video server and tracks which burner side is firing. In continuous mode it publishes one
 * frame per save period. In pixel filter mode it keeps, per pixel, the latest reading at or below
 * the flame threshold and publishes that composite. In frame filter mode it classifies each frame
 * as left, right or no flame, and publishes one frame per no-flame spell after a wait. Detection
 * comes from IO tags, a classification model or hot pixels in two rotated rectangles, and results
 * go out as tags; settings reloads and filter processing share one lock.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.Glass;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Onnx;
using DalneTec.Tags;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace DalneTec.Processors.Applications.Glass
{
    public class GlassFlameProcessor : IVideoObserver, IVideoHost, IDisposable
    {
        /// <summary>
        /// Raised on every continuous-mode frame, before the save check, so listeners can re-read
        /// NextFrameTimeContinuous.
        /// </summary>
        public event Action UpdateTimeToNextContinuousChanged;

        /// <summary>
        /// Also the prefix of every tag id registered here and the Name reported to the video
        /// service.
        /// </summary>
        public static string ReceiverName = "GlassFlameProcessor";

        /// <summary>
        /// Held by both filter modes in OnVideoUpdate and by LoadSettings, so a reload cannot swap
        /// settings, history or stopwatch halfway through a frame; continuous mode runs outside it.
        /// </summary>
        private readonly object _settingsUpdateLock = new object();
        /// <summary>
        /// Serialises calls into the flame detection model.
        /// </summary>
        private readonly object _frameLock = new object();
        /// <summary>
        /// Recent detected directions, sized to FlameDirectionFilterLimit in LoadSettings and
        /// emptied after each no-flame capture.
        /// </summary>
        private CircularHistoryBuffer<GlassFlameDirection> _flameDirStatus;

        private AIFlameDetection _flameDetectionAI;
        private GlassFurnaceSettings _furnaceSettings;
        private TagCreator _tagCreator;
        private TagStore _tagStore;

        private TagId _leftFlameTagId;
        private TagId _rightFlameTagId;
        private TagId _reversalTagId;
        private TagId _flameProcessorCompleteTagId;
        /// <summary>
        /// Cached so DetectFlames can set the model's completion flag directly after each run.
        /// </summary>
        private Tag _flameProcessorCompleteTag;
        private TagId _flameStatusOnTagId;
        private Tag _flameStatusTag;

        private bool _disposed;
        /// <summary>
        /// The frame GetImageFrame hands out; null until something is published.
        /// </summary>
        private ImageFrame _currentFrame;
        /// <summary>
        /// Set together with _lastConnectedDevice at each no-flame capture.
        /// </summary>
        private ImageFrame _lastSavedFrame;
        private string _lastConnectedDevice = null;
        /// <summary>
        /// Id returned by LockBuffers on the published frame; -1 means no lock has been taken.
        /// </summary>
        private int _currentFrameLock = -1;

        private ushort[] _pixelFrameTemperatureBuffer; // Stores temperatures
        private ushort[] _pixelFrameDataBuffer; // Stores Raw Values
        /// <summary>
        /// Receive a copy of the two accumulators on each pixel-filter frame and back the frame
        /// published from it.
        /// </summary>
        private ushort[] _outputFrameTemperature;
        private ushort[] _outputFrameData;
        /// <summary>
        /// Flame areas from settings after rotation about the image centre; recomputed on settings
        /// reload and on resolution change.
        /// </summary>
        private Rect _leftFlameArea;
        private Rect _rightFlameArea;
        private SettingsBase _settings;
        /// <summary>
        /// In continuous mode it times the save period; in frame mode it measures time since the
        /// last flame frame or the last capture.
        /// </summary>
        private Stopwatch _flameDelay;
        private FlameStatus _flameStatus;
        /// <summary>
        /// Zero until the first filtered frame; any frame with a different pixel count triggers
        /// SetResolution.
        /// </summary>
        private int _imageWidth;
        private int _imageHeight;
        private RoiConfiguration _roiConfiguration = new RoiConfiguration();

        private string _deviceName;
        private VideoService _videoService;
        private VideoServer _videoServer;
        private IDisposable _videoReceiver;

        #region Flame Variables
        /// <summary>
        /// False routes even flame frames into the no-flame path until the next capture sets it
        /// again.
        /// </summary>
        private bool _processorInitialised;
        /// <summary>
        /// False makes the next no-flame path capture at once instead of waiting
        /// HistoricalWaitTime.
        /// </summary>
        private bool _frameReceived;
        /// <summary>
        /// Flame frames per side since the last reversal, compared to pick ReversalFlameDirection.
        /// </summary>
        private int _leftFlameCounter;
        private int _rightFlameCounter;
        /// <summary>
        /// True from the first qualifying no-flame spell until the next flame frame, so the
        /// reversal direction is decided once per spell.
        /// </summary>
        private bool _flameReversed;
        #endregion

        /// <summary>
        /// None after each LoadSettings, Flame on a flame frame, NoFlame after a capture, which
        /// blocks another capture until flame returns.
        /// </summary>
        private enum FlameStatus
        {
            None,
            Flame,
            NoFlame,
            Waiting
        }

        public GlassFlameProcessor(SettingsBase settings, VideoService videoService, TagCreator tagCreator, TagStore tagStore)
        {
            ModelFileHandler.AllFilesInDirectory();
            List<ModelType> checkList = new List<ModelType>
            {
                ModelType.Unet,
                ModelType.YOLOv8
            };
            foreach (var keyValue in ModelFileHandler.GetModelNames(BaseModelType.GlassBatchSegmentation, checkList)) { }
            // InitializeProcessor registers the video server and tags before LoadSettings
            // subscribes to the camera, so handlers find tags in place when frames arrive.
            InitializeProcessor(settings, videoService, tagCreator, tagStore);
            LoadSettings();

            // Set after loading, but _frameReceived stays false, so the first no-flame path
            // captures without the wait.
            _processorInitialised = true;
        }

        /// <summary>
        /// Seconds left in the save period, truncated toward zero: a 60 s period with 42.7 s
        /// elapsed gives 17; it goes negative once the period is overrun.
        /// </summary>
        public int NextFrameTimeContinuous => (int)(_furnaceSettings.FrameSavePeriod - _flameDelay.Elapsed).TotalSeconds;
        /// <summary>
        /// Side that fired more often before the current no-flame spell, set once when the spell is
        /// first recognised.
        /// </summary>
        public GlassFlameDirection ReversalFlameDirection { get; private set; }

        #region IVideoObserver Implementation
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            // Continuous mode forces the flame tags off and publishes on a timer only.
            if (_furnaceSettings.FlameMode == GlassFlameMode.Continuous)
            {
                UpdateTagsContinuousMode();
                ProcessContinuousMode(imageFrame);
            }
            else
            {
                lock (_settingsUpdateLock)
                {
                    // Pixel count checked against stored dimensions so buffers and flame areas
                    // follow a camera resolution change.
                    if (imageFrame.FrameData.Length != _imageWidth * _imageHeight)
                    {
                        SetResolution(imageFrame.MetaData.FrameWidth, imageFrame.MetaData.FrameHeight);
                    }

                    if (_furnaceSettings.FlameFilterMode == GlassFlameFilterMode.Pixel)
                    {
                        ApplyPixelFilter(imageFrame);
                    }
                    else
                    {
                        ApplyFrameFilter(imageFrame);
                    }
                }
            }
        }

        public string Name
        {
            get { return ReceiverName; }
        }

        /// <summary>
        /// True only in pixel filter mode.
        /// </summary>
        public bool UsesLockedBuffers
        {
            get { return _furnaceSettings.FlameFilterMode == GlassFlameFilterMode.Pixel; }
        }

        public bool PubliclyVisible
        {
            get { return false; }
        }

        public RoiConfiguration RoiConfiguration
        {
            get { return _roiConfiguration; }
        }

        /// <summary>
        /// Latest published frame; the video server pulls it after NewFrameDataAvailable.
        /// </summary>
        public ImageFrame GetImageFrame()
        {
            return _currentFrame;
        }

        #endregion

        /// <summary>
        /// Publishes the incoming frame when FrameSavePeriod has elapsed and ignores the rest; with
        /// a 60 s period the first frame at or after 60 s is kept and the timer restarts.
        /// </summary>
        private void ProcessContinuousMode(ImageFrame currentFrame)
        {
            UpdateTimeToNextContinuousChanged?.Invoke();

            // Started on the first continuous frame, since LoadSettings only starts it in frame
            // mode.
            if (!_flameDelay.IsRunning)
            {
                _flameDelay.Start();
            }

            if (_flameDelay.Elapsed.TotalSeconds < 0)
            {
                // System clock changed, align stopwatch
                _flameDelay.Start();
            }

            if (_flameDelay.Elapsed >= _furnaceSettings.FrameSavePeriod)
            {
                _flameDelay.Restart();

                // Releases the previously published frame's lock before locking the new one, so
                // one published frame's buffers are held until it is replaced.
                if (_currentFrameLock > -1)
                {
                    _currentFrame?.ReleaseLock(_currentFrameLock);
                }
                _currentFrameLock = currentFrame.LockBuffers();
                _currentFrame = currentFrame;

                _videoServer?.NewFrameDataAvailable();
            }
        }

        /// <summary>
        /// Continuous mode reports no flame activity: left, right and reversal tags are all written
        /// false on every frame.
        /// </summary>
        private void UpdateTagsContinuousMode()
        {
            _tagCreator.UpdateTag(_leftFlameTagId, false);
            _tagCreator.UpdateTag(_rightFlameTagId, false);
            _tagCreator.UpdateTag(_reversalTagId, false);
        }

        /// <summary>
        /// Builds a composite where each pixel keeps its latest temperature and raw value at or
        /// below the flame threshold, so hot flame pixels show their last cooler reading.
        /// Accumulators persist across frames and start zeroed after SetResolution, so a pixel
        /// never seen at or below the threshold stays 0.
        /// </summary>
        private void ApplyPixelFilter(ImageFrame currentFrame)
        {
            try
            {
                var resultFrame = new ImageFrame();
                resultFrame.MetaData = new FrameMetaData(currentFrame.MetaData);
                // Converted to deci-Kelvin to compare against DeciKValues.
                ushort flameThreshold =
                    TemperatureConverter.ConvertCelsiusToDeciKelvin(_furnaceSettings.FlameFilterThreshold);

                var length = currentFrame.FrameData.Length;
                if (length != _pixelFrameTemperatureBuffer.Length)
                {
                    // This can happen when images are processed after a device communication
                    // break and the processors data was not updated yet
                    return;
                }

                unsafe
                {
                    // Pinning lets the loop index all four arrays by pointer without bounds
                    // checks.
                    fixed (ushort* pCurrentFrame = currentFrame.FrameData.DeciKValues, pCurrentFrameData = currentFrame.FrameData.RawValues,
                        pPixelFrame = _pixelFrameTemperatureBuffer, pPixelFrameData = _pixelFrameDataBuffer)
                    {
                        for (int i = 0; i < length; i++)
                        {
                            var temperatureValue = pCurrentFrame[i];
                            // Example: stored 16000, incoming 18500 with threshold 17000 keeps
                            // 16000; a later 16500 replaces it.
                            if (temperatureValue <= flameThreshold)
                            {
                                pPixelFrame[i] = temperatureValue;
                                pPixelFrameData[i] = pCurrentFrameData[i];
                            }
                        }
                    }
                }
                // BlockCopy counts bytes, two per ushort, so 307200 pixels copy 614400 bytes.
                Buffer.BlockCopy(_pixelFrameTemperatureBuffer, 0, _outputFrameTemperature, 0, _pixelFrameTemperatureBuffer.Length * 2); // Convert ushort to bytes
                Buffer.BlockCopy(_pixelFrameDataBuffer, 0, _outputFrameData, 0, _pixelFrameDataBuffer.Length * 2); // Convert ushort to bytes
                resultFrame.FrameData = new FrameData(_outputFrameData, _outputFrameTemperature);

                // The new frame is built from this class's arrays, so no lock is taken on it.
                if (_currentFrameLock > -1)
                {
                    _currentFrame?.ReleaseLock(_currentFrameLock);
                }
                _currentFrame = resultFrame;

                _videoServer?.NewFrameDataAvailable();
            }
            catch (Exception ex)
            {
                // A failure drops this frame and the previous one stays published.
                ErrorLogService.Error(GetType(), $"Error applying pixel filter", ex, "ApplyPixelFilter");
            }
        }

        /// <summary>
        /// Classifies the frame, records it in the history and drives the flame/no-flame cycle:
        /// flame frames count per side and restart the timer; a run of no-flame frames first fixes
        /// the reversal direction, then after HistoricalWaitTime publishes one frame.
        /// </summary>
        private void ApplyFrameFilter(ImageFrame currentFrame)
        {
            try
            {
                var inactiveCounter = 0;
                GlassFlameDirection detectedFlameStatus = DetectFlames(currentFrame);
                _flameDirStatus.Add(detectedFlameStatus);

                // In IO mode these tags are the inputs DetectFlames reads, so they are not written
                // back.
                if (_furnaceSettings.FlameDetectionType != GlassFlameDetectionType.IO)
                {
                    UpdateTags(detectedFlameStatus);
                }

                // An uninitialised processor treats every frame, flame or not, as a no-flame
                // frame.
                if (detectedFlameStatus == GlassFlameDirection.None || !_processorInitialised)
                {
                    for (var i = 0; i < _flameDirStatus.Count; i++)
                    {
                        if (_flameDirStatus[i] == GlassFlameDirection.None)
                        {
                            inactiveCounter++;
                        }
                    }

                    // With a limit of 10, at least 7 None entries are needed; no frame received
                    // yet bypasses the count.
                    if (inactiveCounter >= _furnaceSettings.FlameDirectionFilterLimit * 0.7f || !_frameReceived)
                    {
                        if (!_flameReversed)
                        {
                            _flameReversed = true;
                            // A tie, including no flame frames at all, falls back to the last
                            // reversal direction from settings.
                            if (_leftFlameCounter > _rightFlameCounter)
                            {
                                ReversalFlameDirection = GlassFlameDirection.Left;
                            }
                            else if (_rightFlameCounter > _leftFlameCounter)
                            {
                                ReversalFlameDirection = GlassFlameDirection.Right;
                            }
                            else
                            {
                                ReversalFlameDirection = _furnaceSettings.LastFlameReversalDirection;
                            }

                            _leftFlameCounter = 0;
                            _rightFlameCounter = 0;
                            _tagCreator.UpdateTag(_flameStatusOnTagId, false);
                        }
                        else
                        {
                            // Normally already running from the last flame frame, so the wait
                            // counts from when flame stopped.
                            if (!_flameDelay.IsRunning)
                            {
                                _flameDelay.Start();
                            }

                            // A frame is captured once per spell: NoFlame blocks repeats until a
                            // flame frame resets the status.
                            if ((_flameDelay.Elapsed >= _furnaceSettings.HistoricalWaitTime || !_frameReceived)
                                && _flameStatus != FlameStatus.NoFlame)
                            {
                                _flameStatus = FlameStatus.NoFlame;
                                _flameDelay.Restart();

                                if (_currentFrameLock > -1)
                                {
                                    _currentFrame?.ReleaseLock(_currentFrameLock);
                                }
                                _currentFrameLock = currentFrame.LockBuffers();
                                _currentFrame = currentFrame;

                                // For enabling changing device selection
                                _lastSavedFrame = currentFrame;
                                _lastConnectedDevice = _deviceName;

                                _videoServer?.NewFrameDataAvailable();
                                // Clearing the history means a later spell needs enough fresh None
                                // entries to qualify again.
                                _flameDirStatus.Clear();
                                _processorInitialised = true;
                                _frameReceived = true;
                            }
                        }
                    }
                }
                else
                {
                    // A flame frame ends any reversal, restarts the wait timer and counts toward
                    // its side.
                    _tagCreator.UpdateTag(_flameStatusOnTagId, true);
                    _flameReversed = false;
                    _flameDelay.Restart();
                    _flameStatus = FlameStatus.Flame;
                    // Any direction other than Left counts as Right.
                    if (detectedFlameStatus == GlassFlameDirection.Left)
                    {
                        _leftFlameCounter++;
                    }
                    else
                    {
                        _rightFlameCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), $"Error applying frame filter", ex, "ApplyFrameFilter");
            }
        }

        /// <summary>
        /// Picks the detection source from settings; Auto_AI with no model loaded falls through to
        /// the area check.
        /// </summary>
        private GlassFlameDirection DetectFlames(ImageFrame currentFrame)
        {
            if (_furnaceSettings.FlameDetectionType == GlassFlameDetectionType.IO)
            {
                // Left wins when both tags are set.
                if (_tagStore.ReadTagValue<bool>(_leftFlameTagId))
                {
                    return GlassFlameDirection.Left;
                }

                if (_tagStore.ReadTagValue<bool>(_rightFlameTagId))
                {
                    return GlassFlameDirection.Right;
                }
            }
            else if (_furnaceSettings.FlameDetectionType == GlassFlameDetectionType.Auto_AI &&
                    _flameDetectionAI != null)
            {
                if (currentFrame != null)
                {
                    GlassFlameDirection flameDirection;
                    bool flameProcessorCompleted = false;
                    // The model result is mirrored while the lock is still held.
                    lock (_frameLock)
                    {
                        (flameProcessorCompleted, flameDirection) = _flameDetectionAI.FlameDetection(currentFrame);

                        if (flameDirection == GlassFlameDirection.Left)
                        {
                            // With flow Towards, left and right are swapped; other flow directions
                            // keep the model's answer.
                            flameDirection = _furnaceSettings.FlowDirection == GlassFlowDirection.Towards
                                        ? GlassFlameDirection.Right
                                        : flameDirection;
                        }
                        else if (flameDirection == GlassFlameDirection.Right)
                        {
                            flameDirection = _furnaceSettings.FlowDirection == GlassFlowDirection.Towards
                                        ? GlassFlameDirection.Left
                                        : flameDirection;
                        }

                    }
                    // Published even when no direction was found, so readers know the model ran.
                    _flameProcessorCompleteTag.SetValue(flameProcessorCompleted);
                    return flameDirection;
                }
            }
            else
            {

                // Left area is checked first, so hot pixels in both areas report Left.
                if (AreFlamesInArea(currentFrame, _leftFlameArea, _furnaceSettings.FlameFilterThreshold))
                {
                    return GlassFlameDirection.Left;
                }

                if (AreFlamesInArea(currentFrame, _rightFlameArea, _furnaceSettings.FlameFilterThreshold))
                {
                    return GlassFlameDirection.Right;
                }
            }

            // Reached for IO with neither tag set, AI with a null frame, or no hot pixels in
            // either area.
            return GlassFlameDirection.None;
        }

        /// <summary>
        /// True when any pixel in the area is strictly above the threshold in deci-Kelvin. Areas
        /// reaching past the right or bottom edge are rejected whole, while negative top and left
        /// edges are clamped to 0.
        /// </summary>
        private bool AreFlamesInArea(ImageFrame currentFrame, Rect flameArea, int flameThreshold)
        {
            if (currentFrame.FrameData.Length != _imageWidth * _imageHeight)
            {
                // Frames can get out of sync with the processor during profile switching
                return false;
            }

            if (flameArea.Bottom < 0 || flameArea.Right < 0)
            {
                return false;
            }

            if (flameArea.Bottom > _imageHeight || flameArea.Right > _imageWidth)
            {
                return false;
            }

            ushort deciKelvinFlame = TemperatureConverter.ConvertCelsiusToDeciKelvin(flameThreshold);
            unsafe
            {
                fixed (ushort* pDeciKelvinArr = currentFrame.FrameData.DeciKValues)
                {
                    // Rows run from the clamped top up to, not including, Bottom; a fractional
                    // Bottom of 20.5 still scans row 20.
                    for (int yy = Math.Max(0, (int)flameArea.Y); yy < flameArea.Bottom; yy++)
                    {
                        int offset = _imageWidth * yy;
                        for (int xx = Math.Max(0, (int)flameArea.X); xx < flameArea.Right; xx++)
                        {
                            // Row-major index: in a 640-wide image, pixel (10, 3) is at 10 + 1920
                            // = 1930.
                            if (pDeciKelvinArr[xx + offset] > deciKelvinFlame) return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds settings-dependent state under the settings lock: status, settings instance, a
        /// fresh empty history and a new stopwatch, then camera subscription and flame areas.
        /// </summary>
        private void LoadSettings()
        {
            lock (_settingsUpdateLock)
            {
                _flameStatus = FlameStatus.None;
                _furnaceSettings = ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();
                // A new history discards all earlier detections.
                _flameDirStatus = new CircularHistoryBuffer<GlassFlameDirection>(_furnaceSettings.FlameDirectionFilterLimit);
                _flameDelay = new Stopwatch();
                InitializeCamera();
                // Uses current dimensions, which are 0 before the first frame; SetResolution
                // recomputes once a frame arrives.
                ApplyFlameAreaRotation();

                // Frame mode starts timing immediately, so HistoricalWaitTime counts from the
                // reload.
                if (_furnaceSettings.FlameFilterMode == GlassFlameFilterMode.Frame)
                {
                    _flameDelay.Start();
                }
            }
        }

        /// <summary>
        /// Drops the old subscription before subscribing to the receiver for _deviceName; with no
        /// receiver it stays unsubscribed until VideoServerChanged names this camera.
        /// </summary>
        private void SetVideoReceiver()
        {
            if (_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }
            var videoReceiver = _videoService.GetVideoReceiver(_deviceName);
            if (videoReceiver != null)
            {
                _videoReceiver = videoReceiver.SubscribeObserver(this);
            }
        }

        /// <summary>
        /// Subscribes to settings and video events, registers this object as a video server, loads
        /// the newest flame model, then registers tags.
        /// </summary>
        private void InitializeProcessor(SettingsBase settings, VideoService videoService, TagCreator tagCreator, TagStore tagStore)
        {
            _settings = settings;
            _settings.DeviceSettings.DeviceConfigurationChanged += DeviceSettings_DeviceConfigurationChanged;
            _settings.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
            _videoService = videoService;
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;

            _videoServer = _videoService.RegisterVideoServer(this);
            GetFlameDetectionAIModel();
            _tagCreator = tagCreator;
            _tagStore = tagStore;
            // Needs _tagCreator and _tagStore, so it must follow their assignment.
            RegisterTags();          
        }

        /// <summary>
        /// Loads the classification model with the highest ModelVersion; without one,
        /// _flameDetectionAI stays null.
        /// </summary>
        private void GetFlameDetectionAIModel()
        {
            List<ModelType> checkList = new List<ModelType>
            {
                ModelType.Classification
            };
            var foundModels = ModelFileHandler.GetModelNames(BaseModelType.GlassFlameClassification, checkList);
            Dictionary<int, ModelMetadata> modelsWithMetadata = new Dictionary<int, ModelMetadata>();
            foreach (var model in foundModels)
            {
                modelsWithMetadata.Add(model.Key, ModelFileHandler.GetModelMetadata(model.Key));
            }
            // Versions parse as floats in invariant culture, so "10.0" sorts before "2.1".
            var dictionary = modelsWithMetadata
            .OrderByDescending(kvp => float.Parse(kvp.Value.AIModelHeader.ModelVersion, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            if (dictionary.Count > 0)
            {
                _flameDetectionAI = new AIFlameDetection(dictionary.ElementAt(0).Value.FileName);
            }
        }

        private void InitializeCamera()
        {
            // Only resubscribes when the camera name changes; the first call always does, since
            // _deviceName starts null.
            if (_furnaceSettings != null && _deviceName != _furnaceSettings.CameraName)
            {
                _deviceName = _furnaceSettings.CameraName;

                SetVideoReceiver();
            }
        }

        /// <summary>
        /// Reallocates all four pixel buffers zeroed at width times height, restarting pixel-filter
        /// accumulation.
        /// </summary>
        private void SetResolution(int width, int height)
        {
            _imageWidth = width;
            _imageHeight = height;

            _pixelFrameTemperatureBuffer = new ushort[_imageWidth * _imageHeight];
            _pixelFrameDataBuffer = new ushort[_pixelFrameTemperatureBuffer.Length];
            _outputFrameTemperature = new ushort[_pixelFrameTemperatureBuffer.Length];
            _outputFrameData = new ushort[_pixelFrameTemperatureBuffer.Length];

            // The rotation centre depends on image size.
            ApplyFlameAreaRotation();
        }

        /// <summary>
        /// Converts ImageRotation from degrees to radians and rotates both areas about the image
        /// centre.
        /// </summary>
        private void ApplyFlameAreaRotation()
        {
            double rotationRad = Math.PI * _furnaceSettings.ImageRotation / 180;
            // Integer division happens before the conversion, so a width of 641 gives 320.
            double xMid = _imageWidth / 2;
            double yMid = _imageHeight / 2;

            _leftFlameArea = RotateArea(_furnaceSettings.LeftFlameArea, rotationRad, xMid, yMid);
            _rightFlameArea = RotateArea(_furnaceSettings.RightFlameArea, rotationRad, xMid, yMid);
        }

        /// <summary>
        /// Rotates the top-left and bottom-right corners about the centre and returns the box
        /// spanned by those two points. Example: at 90° with centre (320, 240), corner (330, 240)
        /// becomes offset (10, 0), then (0, −10), then (320, 230).
        /// </summary>
        private Rect RotateArea(Rect area, double rotationRad, double xMid, double yMid)
        {
            var normTop = new { x = area.TopLeft.X - xMid, y = area.TopLeft.Y - yMid };
            var normBottom = new { x = area.BottomRight.X - xMid, y = area.BottomRight.Y - yMid };

            normTop = new
            {
                x = (normTop.x * Math.Cos(rotationRad) + normTop.y * Math.Sin(rotationRad)),
                y = (-normTop.x * Math.Sin(rotationRad) + normTop.y * Math.Cos(rotationRad))
            };
            normBottom = new
            {
                x = (normBottom.x * Math.Cos(rotationRad) + normBottom.y * Math.Sin(rotationRad)),
                y = (-normBottom.x * Math.Sin(rotationRad) + normBottom.y * Math.Cos(rotationRad))
            };

            // The Rect constructor orders the two points, so corners swapped by the rotation still
            // give positive width and height.
            return new Rect(new Point(normTop.x + xMid, normTop.y + yMid), new Point(normBottom.x + xMid, normBottom.y + yMid));
        }

        /// <summary>
        /// Builds all five tag ids, registers them, caches the completion and status tags and
        /// starts the completion flag false.
        /// </summary>
        private void RegisterTags()
        {
            _leftFlameTagId = new TagId(ReceiverName, "IsLeftFlameActive");
            _rightFlameTagId = new TagId(ReceiverName, "IsRightFlameActive");
            _reversalTagId = new TagId(ReceiverName, "IsReversalActive");
            _flameProcessorCompleteTagId = new TagId(ReceiverName, "FlameProcessorExecuted");
            _flameStatusOnTagId = new TagId(ReceiverName, "FlameStatus");

            if (_tagCreator != null)
            {
                _tagCreator.AddTag(_leftFlameTagId, "Left flame is activated", true, false, true, TagAccess.Read, null, TagStatus.DataTag, false, true);
                _tagCreator.AddTag(_rightFlameTagId, "Right flame is activated", true, false, true, TagAccess.Read, null, TagStatus.DataTag, false, true);
                _tagCreator.AddTag(_reversalTagId, "No flames are activated (reversal in progress)", false, false, true, TagAccess.Read, null, TagStatus.DataTag, false, true);
                _tagCreator.AddTag(_flameProcessorCompleteTagId, "Flame processor excution completed", true, false, true, TagAccess.Read, null, TagStatus.DataTag, false, true);
                _flameProcessorCompleteTag = _tagStore.GetTag(_flameProcessorCompleteTagId);
                _flameProcessorCompleteTag.SetValue(false);

                _tagCreator.AddTag(_flameStatusOnTagId, "Flame status (Flame or No flame)", true, false, true, TagAccess.Read, null, TagStatus.DataTag, false, true);
                _flameStatusTag = _tagStore.GetTag(_flameStatusOnTagId);
            }
        }

        /// <summary>
        /// Removes every tag RegisterTags added.
        /// </summary>
        private void UnregisterTags()
        {
            if (_tagCreator != null)
            {
                _tagCreator.RemoveTag(_leftFlameTagId);
                _tagCreator.RemoveTag(_rightFlameTagId);
                _tagCreator.RemoveTag(_reversalTagId);
                _tagCreator.RemoveTag(_flameProcessorCompleteTagId);
                _tagCreator.RemoveTag(_flameStatusOnTagId);
            }
        }

        /// <summary>
        /// For Left, Right or None exactly one of the three tags is true.
        /// </summary>
        private void UpdateTags(GlassFlameDirection direction)
        {
            _tagCreator.UpdateTag(_leftFlameTagId, direction == GlassFlameDirection.Left);
            _tagCreator.UpdateTag(_rightFlameTagId, direction == GlassFlameDirection.Right);
            _tagCreator.UpdateTag(_reversalTagId, direction == GlassFlameDirection.None);
        }

        #region Event handlers

        /// <summary>
        /// Resubscribes when the video server for this camera is replaced.
        /// </summary>
        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            if (e.Name == _deviceName)
            {
                SetVideoReceiver();
            }
        }

        /// <summary>
        /// Reloads only when the changed device is the configured camera.
        /// </summary>
        private void DeviceSettings_DeviceConfigurationChanged(object sender, DeviceConfigurationChangedEventArgs e)
        {
            if (_furnaceSettings != null && e.DeviceConfiguration.DeviceName == _furnaceSettings.CameraName)
            {
                LoadSettings();
            }
        }

        private void ApplicationSettings_SettingChanged(object sender, SettingChangedEventArgs e)
        {
            if (e.SettingName == nameof(GlassFurnaceSettings))
            {
                // A device change clears both flags, so the next no-flame path captures a frame
                // from the new device without waiting.
                if (_furnaceSettings.SelectedDeviceChanged)
                {
                    _processorInitialised = false;
                    _frameReceived = false;
                }
                LoadSettings();
                // Always reset after the reload, so the processor stays uninitialised until the
                // next capture.
                _processorInitialised = false; // Reset processor             
            }
        }
        #endregion

        #region IDisposable Implementation
        /// <summary>
        /// Tears down in order: tags, camera subscription, video server registration, timer, model,
        /// then event handlers; the flag makes repeat calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                UnregisterTags();
                if (_videoReceiver != null)
                {
                    _videoReceiver.Dispose();
                    _videoReceiver = null;
                }
                if (_videoServer != null)
                {
                    _videoService.UnRegisterVideoServer(_videoServer.Name);
                }
                if (_flameDelay != null)
                {
                    _flameDelay.Stop();
                }
                if(_flameDetectionAI != null)
                {
                    _flameDetectionAI.Dispose();
                }
               
                _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
                _settings.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
                _settings.DeviceSettings.DeviceConfigurationChanged -= DeviceSettings_DeviceConfigurationChanged;
            }
        }

        #endregion IDisposable Implementation
    }
}
