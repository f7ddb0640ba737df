/*
 * Abstract thermal-camera device that turns a derived class's frame reads into processed frames,
 * alarms and published tags. Connect starts the tag update task, asks the derived class to
 * connect, then StartStreaming registers a video server and starts a live-stream thread and a
 * background-update thread. The live thread locks a buffer from a five-frame pool, fills it
 * through ReadFrame, stamps it with cached emissivity, background and ambient values, runs the
 * pipeline and publishes it as _currentFrame. The tag task refreshes those cached values and
 * pushes tags; Disconnect stops the task, waits for both threads to exit, then zeroes tags.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Delegates;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api.Level1;
using DalneTec.Tags;

namespace DalneTec.Devices.Api.Level2
{
    public abstract class CameraBase : Device, IVideoHost
    {
        #region Private Fields

        /// <summary>
        /// Static, so it is shared by every camera instance. It serializes the check-and-reset of
        /// _framePoolDestroyedCounter before a forced compacting collection, so only one instance
        /// triggers the collection for a given batch of disposals.
        /// </summary>
        private static readonly object _gcLock = new object();
        /// <summary>
        /// Counts pooled frames disposed by any instance: in the finalizer, in the idle sweep and
        /// when a buffer is resized. Once it passes CONFIG_TAG_UPDATE_RATE (more than 10
        /// disposals), GetFreeImageBuffer resets it and forces a full compacting collection.
        /// </summary>
        private static int _framePoolDestroyedCounter;
        /// <summary>
        /// Used for three unrelated limits: the configuration-tag interval in UpdateTagThread
        /// (every 11th pass), the disposal count that triggers a forced collection, and the 10 ms
        /// back-off after a live-stream exception.
        /// </summary>
        private const int CONFIG_TAG_UPDATE_RATE = 10;
        /// <summary>
        /// Number of ImageFrame slots in the pool. It also sets the sweep interval in
        /// GetFreeImageBuffer: 5 * 5 + 5 = 30, so the sweep runs on every 31st buffer request.
        /// </summary>
        private const int MAX_FRAME_POOL = 5;
        /// <summary>
        /// Held by StartStreaming and StopStreaming so that thread creation and the wait for thread
        /// exit do not interleave.
        /// </summary>
        private readonly object _streamLock = new object();
        /// <summary>
        /// Binding flags for the GetWriteDelegate lookups. Unlike the getter lookup in
        /// AddBooleanTag, they omit Static and FlattenHierarchy.
        /// </summary>
        private readonly BindingFlags _flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Set by StartStreaming and cleared to null by RunLiveStream itself on exit; StopStreaming
        /// polls for that null to know the thread has finished.
        /// </summary>
        private Thread _liveStreamingThread;
        /// <summary>
        /// Same handshake as the live thread: RunBackgroundUpdate nulls this field as its last
        /// step.
        /// </summary>
        private Thread _backgroundUpdateThread;
        /// <summary>
        /// Loop condition of both stream threads. StopStreaming clears it and then waits for both
        /// thread fields to become null.
        /// </summary>
        private bool _runStreamThreads;
        private VideoServer _videoServer;
        /// <summary>
        /// Starts at 11 so that the first pass of UpdateTagThread already exceeds
        /// CONFIG_TAG_UPDATE_RATE and publishes configuration tags at once. After that it resets to
        /// 0 and increments, so configuration tags run every 11 passes, about 5.5 s at the 500 ms
        /// period.
        /// </summary>
        private int _updateCount = 11;

        /// <summary>
        /// Start of the current 5-second counting window for CalculateCapturedFrameRate. Only its
        /// Second component is read; the default value has second 0.
        /// </summary>
        private DateTime _lastFrameDateTime;
        /// <summary>
        /// Frames per second averaged over the last complete 5-second window. It is stamped onto
        /// each frame and reported by GetCapturedFrameRate.
        /// </summary>
        private double _capturedFrameRate;
        /// <summary>
        /// Frames counted in the current window; CalculateCapturedFrameRate divides it by 5 when
        /// the window closes.
        /// </summary>
        private int _currentCapturedFPS;
        /// <summary>
        /// Limits the "Unable to get free image buffer" warning to the first five occurrences for
        /// this instance.
        /// </summary>
        private int _bufferLogCounter;
        /// <summary>
        /// Rate-of-change value copied from the last processed frame; UpdateLiveTags publishes it
        /// together with the frame ROC alarm status.
        /// </summary>
        private double _frameRocTemperatureCpS;
        private FrameProcessPipeline _frameProcessPipeline;
        /// <summary>
        /// Buffer requests since the last pool sweep in GetFreeImageBuffer.
        /// </summary>
        private int _framePoolCleanupCounter;

        /// <summary>
        /// Allocated fresh by RunLiveStream at the start of each streaming session. Slots are
        /// filled lazily by GetFreeImageBuffer, and the finalizer disposes any that remain.
        /// </summary>
        private ImageFrame[] _framePool;

        /// <summary>
        /// One entry for each possible 16-bit value (2^16 = 65536), allocated with the instance and
        /// visible to derived classes.
        /// </summary>
        protected ushort[] _lutBuffer = new ushort[65536];

        /// <summary>
        /// Token source of the running tag update task. StartUpdateTagTimer cancels and replaces
        /// it; StopUpdateTagTimer only cancels it.
        /// </summary>
        private CancellationTokenSource _tagCancellationSource;
        /// <summary>
        /// Changed only through SetSignalRecordingStatus and published as the IsRecording
        /// configuration tag.
        /// </summary>
        private bool _isSignalRecording;
        private CameraDeviceTagConfiguration _cameraDeviceTagConfiguration;

        #endregion

        #region Protected Fields
        /// <summary>
        /// Set to true by the constructor; nothing in this class clears it.
        /// </summary>
        protected bool _isDefaultSettings;
        /// <summary>
        /// Available to derived classes; nothing in this class reads or writes it.
        /// </summary>
        protected string _macAddress;
        protected string _firmwareVersion;
        protected double _frameRate;
        /// <summary>
        /// Device name part of every TagId this class builds. Connect and InitializeConnection fall
        /// back to the configured device name when it is empty.
        /// </summary>
        protected string _tagIdPrefix;
        /// <summary>
        /// Filled by StartStreaming from GetCameraFeatures. UpdateLiveTags and
        /// UpdateConfigurationTags use it to decide which feature-specific tags to publish.
        /// </summary>
        protected CameraFeatureFlags _cameraFeatures;
        /// <summary>
        /// The last frame published by RunLiveStream. It keeps its buffer lock, held under
        /// cameraBufferId, until the next frame replaces it. The video server, the tag updates and
        /// RunBackgroundUpdate read it through this field.
        /// </summary>
        protected ImageFrame _currentFrame;
        /// <summary>
        /// Read on every processed frame for the raw on-camera background and emissivity values,
        /// and by RunBackgroundUpdate to convert raw averages at trial emissivities. The derived
        /// class assigns it.
        /// </summary>
        protected TemperatureCorrection _temperatureCorrection;
        /// <summary>
        /// Refreshed on every frame by InvalidateCacheNow with the current emissivity, background
        /// and ambient values, then handed to the pipeline.
        /// </summary>
        protected TemperatureLUT _frameLUT;
        protected bool _isStreaming;
        /// <summary>
        /// Width and height together set the pool buffer size (width * height). A change resizes
        /// pooled frames the next time they are found free.
        /// </summary>
        protected long _imageWidth;
        protected long _imageHeight;
        /// <summary>
        /// Ambient value stamped on each frame as AmbientC. It is also each frame's background
        /// temperature when the mode is AutoWithAmbient. Only readings above -40 °C overwrite it.
        /// </summary>
        protected double _cameraTemperatureC;
        /// <summary>
        /// Copied onto each frame as ThermocoupleTempC; this class only reads it.
        /// </summary>
        protected double _thermocoupleTemperatureC;
        /// <summary>
        /// Cast to int and copied onto each frame as ThermocoupleStatus.
        /// </summary>
        protected ThermocoupleStatus _thermocoupleStatus = ThermocoupleStatus.NoThermocouple;
        /// <summary>
        /// Starts at 1 and is replaced by GetEmissivityDALTATO, which turns readings below 0.01
        /// into 1.0. Every frame copies the cached value.
        /// </summary>
        protected double _emissivity = 1;
        /// <summary>
        /// The background default of -50 °C holds only until GetBackgroundTemperatureDALTATO reads the
        /// camera value.
        /// </summary>
        protected double _backgroundTemperatureC = -50;
        /// <summary>
        /// Chooses the background source for each frame: AutoWithAmbient uses the camera
        /// temperature, every other mode uses _backgroundTemperatureC.
        /// </summary>
        protected BackgroundMode _backgroundMode;
        /// <summary>
        /// Lower bound used by the Validate helpers. Values below it are reported as the bound
        /// minus one degree.
        /// </summary>
        protected double _cameraMinTempRangeC;
        /// <summary>
        /// Upper bound used by the Validate helpers. Values above it are reported as the bound plus
        /// one degree.
        /// </summary>
        protected double _cameraMaxTempRangeC;
        /// <summary>
        /// Holds the alarm, rate-of-change, integration and lens settings. The live loop reads the
        /// frame and ambient alarm configurations on every frame, so a change takes effect from the
        /// next frame.
        /// </summary>
        protected CameraSettings _cameraSettings;
        #endregion

        /// <summary>
        /// TagIdPrefix is captured on first access. A later change to _tagIdPrefix does not rebuild
        /// the configuration or its TagIds.
        /// </summary>
        protected CameraDeviceTagConfiguration CameraDeviceTagConfiguration
        {
            get
            {
                // tag configuration creation has to be deferred to after
                // all other setup has been completed in device derivations
                // hence the lazy property implementation
                if (_cameraDeviceTagConfiguration == null)
                {
                    _cameraDeviceTagConfiguration = new CameraDeviceTagConfiguration(TagIdPrefix);
                }

                return _cameraDeviceTagConfiguration;
            }
        }

        protected FrameProcessPipeline FrameProcessPipeline
        {
            get
            {
                // frame process creation is deferred to after
                // all other setup has been completed in device derivations
                // hence the lazy property implementation
                if (_frameProcessPipeline == null)
                    _frameProcessPipeline = new FrameProcessPipeline();

                return _frameProcessPipeline;
            }
        }

        /// <summary>
        /// Null until RunStreamingServer runs, and stays null when VideoService is null. The live
        /// loop then skips the new-frame notification.
        /// </summary>
        protected VideoServer VideoServer => _videoServer;
        /// <summary>
        /// Instances start disconnected with fresh default settings. Connect is the only path here
        /// that moves them on.
        /// </summary>
        public CameraBase()
        {
            _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;
            _cameraSettings = new CameraSettings();
            _isDefaultSettings = true;
        }

        /// <summary>
        /// Disposes any pooled frames that remain and counts each disposal toward the shared
        /// forced-collection threshold.
        /// </summary>
        ~CameraBase()
        {
            if (_framePool != null)
            {
                for (int i = 0; i < MAX_FRAME_POOL; i++)
                {
                    if (_framePool[i] != null)
                    {
                        _framePool[i].Dispose();
                        _framePool[i] = null;
                        Interlocked.Increment(ref _framePoolDestroyedCounter);
                    }
                }
            }
        }

        public CameraSettings CameraSettings => _cameraSettings;

        public TemperatureCorrection TemperatureCorrection => _temperatureCorrection;

        /// <summary>
        /// Reports the pipeline's UndistortReady. InitLensUndistort is the path in this class that
        /// configures undistortion.
        /// </summary>
        public bool LensCorrectionCapable => FrameProcessPipeline.UndistortReady;

        public bool LensCorrectionEnabled
        {
            get => _cameraSettings.LensCorrectionEnabled;
            set => _cameraSettings.LensCorrectionEnabled = value;
        }

        public AlarmParameter FrameRocAlarmParameter
	    {
            get { return _cameraSettings.FrameRocAlarmParameter; }
            set { _cameraSettings.FrameRocAlarmParameter = value; }
        }

        /// <summary>
        /// Empty until StartStreaming first reads GetCameraFeatures.
        /// </summary>
        public CameraFeatureFlags CameraFeatures
        {
            get { return _cameraFeatures; }
        }

        /// <summary>
        /// Supplies the video server registry. When it is null, no video server is registered and
        /// frames reach tags only.
        /// </summary>
        internal VideoService VideoService { get; set; }
        /// <summary>
        /// Null by default, meaning this camera has no presets.
        /// </summary>
        public virtual CameraPresets Presets => null;

        #region Abstract Methods

        /// <summary>
        /// Connect reads IsConnected right after this returns to choose between starting the stream
        /// and pushing disconnected tag values.
        /// </summary>
        protected abstract void ConnectToCamera();

        /// <summary>
        /// Called by StartStreaming to cache the flags and again by RegisterAllTags to decide which
        /// feature tags to register.
        /// </summary>
        protected abstract CameraFeatureFlags GetCameraFeatures();

        protected abstract void DisconnectFromCamera();

        /// <summary>
        /// Fills the locked pool frame. True publishes it; false makes the live loop release the
        /// buffer and try again on its next pass.
        /// </summary>
        protected abstract bool ReadFrame(ImageFrame frameData);

        /// <summary>
        /// Its value names the stream threads and is published as the CameraType tag.
        /// </summary>
        public abstract Cameras GetCameraType();

        public abstract void SaveSettings();

        public abstract double GetFrameRate();

        public abstract void SetFrameRate(double frameRate);

        /// <summary>
        /// Readings at or below -40 °C are discarded by GetCameraTemperatureDALTATO, which keeps
        /// the previous value.
        /// </summary>
        public abstract double GetCameraTemperature();

        public abstract DateTime GetCameraCalibrationDate();

        /// <summary>
        /// Results below 0.01 are replaced by 1.0 in GetEmissivityDALTATO.
        /// </summary>
        public abstract double GetEmissivity();

        public abstract void SetEmissivity(double emissivity);

        public abstract double GetBackgroundTemperature();

        public abstract void SetBackgroundTemperature(double temperature);

        public abstract BackgroundMode GetBackgroundTemperatureMode();

        public abstract void SetBackgroundTemperatureMode(BackgroundMode temperatureMode);

        public abstract int[] GetCameraResolution();

        /// <summary>
        /// This class asks only for labels 1 and 2.
        /// </summary>
        public abstract string GetCalibrationLabel(int calibrationLabelNum);

        public abstract double GetWindowTransmissionFactor();

        public abstract void SetWindowTransmissionFactor(double transmissionFactor);

        public abstract string GetCameraMacAddress();

        public abstract void SetIPAddress(bool isDhcp, IPAddress iPAddress, IPAddress subnetMask);

        #endregion

        #region IVideoHost interface

        /// <summary>
        /// Also the key used to unregister the video server in StopStreamingServer.
        /// </summary>
        public string Name => DeviceConfiguration.DeviceName;
        /// <summary>
        /// Because this is true, RunBackgroundUpdate reads pixel data only after a successful
        /// LockBuffers on the current frame.
        /// </summary>
        public bool UsesLockedBuffers => true;
        public bool PubliclyVisible => true;
        public RoiConfiguration RoiConfiguration => DeviceConfiguration.RoiConfiguration;
        public bool IsRoiVisible => RoiConfiguration.ShowRois;

        /// <summary>
        /// Returns the published frame without locking it. A caller that reads its buffers locks
        /// them itself, as RunBackgroundUpdate does.
        /// </summary>
        public ImageFrame GetImageFrame()
        {
            return _currentFrame;
        }

        public virtual FrameDataType FrameDataType => FrameDataType.Brightness;
        #endregion

        #region Overridable Methods
        public virtual double GetCameraBasedEmissivity() { return 1.0; }
        public virtual double GetCameraBasedBackgroundTemperature() { return 0.0; }
        /// <summary>
        /// Truncates _frameRate, so 9.9 becomes 9. The live loop treats a result of zero or less as
        /// 1 frame per second.
        /// </summary>
        protected virtual int GetStreamingFrameRate()
        {
            return (int)_frameRate;
        }
        public virtual BackgroundMode GetCameraBasedBackgroundMode() { return BackgroundMode.Disabled; }
        /// <summary>
        /// Runs on the live-stream thread before its first frame, and again after SetFrameRate in
        /// SetFrameRateDALTATO.
        /// </summary>
        protected virtual void OnStartRunLiveStream()
        { }
        /// <summary>
        /// Runs on the live-stream thread after its loop ends, and before SetFrameRate in
        /// SetFrameRateDALTATO.
        /// </summary>
        protected virtual void OnStopRunLiveStream()
        { }

        #region DALTATO Calls

        /// <summary>
        /// Reached from SetCommand ("NUCNow") on a separate task; the base version does nothing.
        /// </summary>
        protected internal virtual void NucNowDALTATO(bool nucNow) { }

        /// <summary>
        /// Reached from SetCommand ("NUCInhibit") on a separate task; the base version does
        /// nothing.
        /// </summary>
        protected internal virtual void NucInhibitDALTATO(bool nucInhibit) { }

        public virtual void SetAutoTargetFocusDALTATO(double targetDistance) { }

        /// <summary>
        /// Null means the camera has no on-camera profiles.
        /// </summary>
        public virtual string[] GetOnCameraProfilesNames()
        {
            return null;
        }

        public virtual int GetActiveOnCameraProfile()
        {
            return 0;
        }

        public virtual void SetActiveOnCameraProfile(int profileNumber)
        { }

        /// <summary>
        /// The base version reports the Off name of BarrelDistortion; the settings tab publishes
        /// this string.
        /// </summary>
        public virtual string GetBarrelDistortionDALTATO() => BarrelDistortion.Off.ToString();

        public virtual void SetBarrelDistortionDALTATO(string barrelDistortion) { }

        /// <summary>
        /// Published as the RetractionByFault tag only when the camera reports the RetractIndicator
        /// feature.
        /// </summary>
        public virtual bool GetIsRetractedByFault() { return false; }
         
        #endregion

        /// <summary>
        /// Called by the live loop after each published frame. Frame max, mean and min pass through
        /// ValidateWithCameraRange, and the frame alarm status is attached only to the value chosen
        /// by the frame alarm parameter. With parameter Mean, for example, only FrameMean carries
        /// the status and the others carry null. The four boolean alarm tags are each true only for
        /// their own status.
        /// </summary>
        protected virtual void UpdateFrameTags()
        {
            try
            {
                if ((TagCreator != null) && (_currentFrame != null))
                {
                    Dictionary<CameraDeviceTagId, TagId> cameraDeviceTagIds = CameraDeviceTagConfiguration.CameraDeviceTagIds;

                    bool isConnected = IsConnected;
                    const TagDataContext tdCtxtNumber = TagDataContext.None;
                    // Nullable: the alarm may have no status, and then every boolean alarm tag
                    // below is false.
                    AlarmStatus? statusAmb = _currentFrame.MetaData.Alarm.Status;
                    AlarmConfiguration frameAlarmConfig = GetFrameAlarmConfiguration();

                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameMax], new TimedDouble(ValidateWithCameraRange(_currentFrame.MetaData.MaxTempC), DateTime.Now, isConnected, tdCtxtNumber, frameAlarmConfig.Parameter == AlarmParameter.Max ? statusAmb : null));
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameMean], new TimedDouble(ValidateWithCameraRange(_currentFrame.MetaData.MeanTempC), DateTime.Now, isConnected, tdCtxtNumber, frameAlarmConfig.Parameter == AlarmParameter.Mean ? statusAmb : null));
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameMin], new TimedDouble(ValidateWithCameraRange(_currentFrame.MetaData.MinTempC), DateTime.Now, isConnected, tdCtxtNumber, frameAlarmConfig.Parameter == AlarmParameter.Min ? statusAmb : null));
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameHighAlarm], statusAmb == AlarmStatus.HighAlarm);
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameHighWarning], statusAmb == AlarmStatus.HighWarning);
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameLowWarning], statusAmb == AlarmStatus.LowWarning);

                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameLowAlarm], statusAmb == AlarmStatus.LowAlarm);

                    // ToList iterates a copy, so adding or removing regions during the loop does
                    // not disturb it.
                    List<RegionOfInterest> rois = DeviceConfiguration.RoiConfiguration.Rois?.ToList();

                    if (rois != null)
                    {
                        foreach (RegionOfInterest roi in rois)
                        {
                            AlarmStatus? status = roi.MetaData.Alarm.Status;
                            AlarmParameter diParameter = roi.AlarmConfig.Parameter;
                            DateTime now = DateTime.Now;

                            // Max uses the high correction threshold with isHighThreshold true;
                            // mean and min use the low threshold. A NaN max with a high threshold
                            // of 500 is published as 501.
                            TagCreator.UpdateTag(roi.MaxTagId, new TimedDouble(ValidateRoiWithCameraRange(roi.MetaData.MaxTempC, roi.IsCorrectionHighThreshold, roi.CorrectionHighThresholdC , true), now, isConnected, tdCtxtNumber, diParameter == AlarmParameter.Max ? status : null));
                            TagCreator.UpdateTag(roi.MeanTagId, new TimedDouble(ValidateRoiWithCameraRange(roi.MetaData.MeanTempC, roi.IsCorrectionLowThreshold, roi.CorrectionLowThresholdC, false), now, isConnected, tdCtxtNumber, diParameter == AlarmParameter.Mean ? status : null));
                            TagCreator.UpdateTag(roi.MinTagId , new TimedDouble(ValidateRoiWithCameraRange(roi.MetaData.MinTempC, roi.IsCorrectionLowThreshold, roi.CorrectionLowThresholdC, false), now, isConnected, tdCtxtNumber, diParameter == AlarmParameter.Min ? status : null));
                            // Level tags carry no alarm status, unlike the temperature values
                            // above.
                            TagCreator.UpdateTag(roi.ROILevelTemperatureAboveTagId, new TimedDouble(roi.MetaData.ROILevelTemperatureAbove, now, isConnected, TagDataContext.TemperatureC));
                            TagCreator.UpdateTag(roi.ROILevelTemperatureBelowTagId, new TimedDouble(roi.MetaData.ROILevelTemperatureBelow, now, isConnected, TagDataContext.TemperatureC));
                            TagCreator.UpdateTag(roi.HighAlarmTagId, status == AlarmStatus.HighAlarm);
                            TagCreator.UpdateTag(roi.HighWarningTagId, status == AlarmStatus.HighWarning);
                            TagCreator.UpdateTag(roi.LowWarningTagId, status == AlarmStatus.LowWarning);
                            TagCreator.UpdateTag(roi.LowAlarmTagId, status == AlarmStatus.LowAlarm);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the remaining tags of this pass are skipped; the next
                // frame tries again.
                ErrorLogService.Error(GetType(), "Error updating FrameTags", ex, "UpdateFrameTags");
            }
        }

        /// <summary>
        /// Called by the tag task about every 500 ms and once at the start and end of each
        /// streaming session. It publishes the captured frame rate, each region's emissivity,
        /// background and rate-of-change values, the thermocouple tags allowed by the feature
        /// flags, the ambient alarm booleans and the frame rate-of-change value.
        /// </summary>
        protected virtual void UpdateLiveTags()
        {
            try
            {
                if ((TagCreator != null) && (_currentFrame != null))
                {
                    Dictionary<CameraDeviceTagId, TagId> cameraDeviceTagIds = CameraDeviceTagConfiguration.CameraDeviceTagIds;

                    bool isConnected = IsConnected;
                    const TagDataContext tdCtxtNumber = TagDataContext.None;
                    const TagDataContext tdCtxtTempRate = TagDataContext.RocTemperatureCSec;
                    AlarmStatus? status = _currentFrame.MetaData.Alarm.Status;
                    AlarmStatus? ambientStatus = _currentFrame.AmbientAlarm.Status;
                    AlarmStatus? rocStatus = _currentFrame.MetaData.RocAlarmStatus;
                    AlarmConfiguration frameAlarmConfig = GetFrameAlarmConfiguration();

                    // The frame rate stamped on the published frame, the 5-second average from
                    // CalculateCapturedFrameRate.
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.CapturedFrameRate], _currentFrame.FrameRate);

                    List <RegionOfInterest> rois = DeviceConfiguration.RoiConfiguration.Rois?.ToList();

                    if (rois != null)
                    {
                        foreach (RegionOfInterest roi in rois)
                        {
                            var pstatus = roi.MetaData.Alarm.Status;
                            AlarmStatus? rocStatusroi = roi.MetaData.RocAlarmStatus;

                            AlarmParameter diParameter = roi.AlarmConfig.Parameter;
                            TagCreator.UpdateTag(roi.EmissivityTagId, new TimedDouble(roi.MetaData.Emissivity, DateTime.Now, isConnected, TagDataContext.TemperatureC));
                            TagCreator.UpdateTag(roi.BackgroundTempTagId, new TimedDouble(roi.MetaData.BgTempC, DateTime.Now, isConnected, tdCtxtNumber));
                            // Rising maps to HighAlarm and falling to LowAlarm in the region's
                            // rate-of-change status.
                            TagCreator.UpdateTag(roi.RocRisingAlarmTagId, rocStatusroi == AlarmStatus.HighAlarm);
                            TagCreator.UpdateTag(roi.RocFallingAlarmTagId, rocStatusroi == AlarmStatus.LowAlarm);
                            TagCreator.UpdateTag(roi.RocValueTagId, new TimedDouble(roi.MetaData.RocTemperatureCpS, DateTime.Now, isConnected, tdCtxtTempRate, rocStatusroi));
                        }
                    }

                    // Matches the filter in RegisterAllTags, so these tags are updated only when
                    // the feature that registered them is present.
                    if (CameraFeaturesExt.HasFeature(_cameraFeatures, CameraFeatureFlags.Borescope))
                    {
                        TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.ThermocoupleStatus], _currentFrame.ThermocoupleStatus);
                    }

                    if (CameraFeaturesExt.HasFeature(_cameraFeatures, CameraFeatureFlags.ThermocoupleTemperature))
                    {
                        TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.ThermocoupleTemperature], new TimedDouble(_currentFrame.ThermocoupleTempC, DateTime.Now, isConnected, tdCtxtNumber));
                    }
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.AmbientHighAlarm], ambientStatus == AlarmStatus.HighAlarm);
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.AmbientHighWarning], ambientStatus == AlarmStatus.HighWarning);
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.AmbientLowWarning], ambientStatus == AlarmStatus.LowWarning);
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.AmbientLowAlarm], ambientStatus == AlarmStatus.LowAlarm);
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameRocRisingAlarm], rocStatus == AlarmStatus.HighAlarm);
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameRocFallingAlarm], rocStatus == AlarmStatus.LowAlarm);
                    // Uses the value cached by the live loop rather than reading _currentFrame
                    // again, with the frame rate-of-change status attached.
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameRocValue], new TimedDouble(_frameRocTemperatureCpS, DateTime.Now, isConnected, tdCtxtTempRate, rocStatus));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error updating LiveTags", ex, "UpdateLiveTags");
            }
        }

        /// <summary>
        /// Subscribed in RegisterAllTags and removed in DeregisterAllTags. Change types other than
        /// Add and Remove leave the tags unchanged.
        /// </summary>
        protected virtual void RoiConfig_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            switch (e.RoiChangeType)
            {
                case RoiChangeType.Add:
                    RegisterRoiTags(e.Roi);
                    break;
                // A deletion unregisters only the region passed in the event arguments.
                case RoiChangeType.Remove:
                    UnregisterRoiTags(e.Roi);
                    break;
            }
        }

        public override DeviceLevel1Enumerations.DeviceCategory GetDeviceCategory()
        {
            return DeviceLevel1Enumerations.DeviceCategory.Camera;
        }

        /// <summary>
        /// Connects the camera with pre-existing IP address
        /// </summary>
        public override void Connect()
        {
            // The default CanConnect only checks that the device is enabled.
            if (!CanConnect())
                return;

            // Connects only from Disconnected; a call while Connecting, Connected or Disconnecting
            // returns without effect.
            if (_connectionStatus != DeviceLevel1Enumerations.ConnectionStatus.Disconnected)
                return;

            try
            {
                // Must happen before anything reads CameraDeviceTagConfiguration, which keeps the
                // prefix it sees first.
                if (string.IsNullOrEmpty(_tagIdPrefix) && DeviceConfiguration != null)
                    _tagIdPrefix = DeviceConfiguration.DeviceName;

                // Starts the tag task before the camera connects, so the IsConnected and
                // ConnectionStatus tags are published even if the connection fails.
                InitializeConnection();

                ConnectToCamera();

                // IsConnected reflects whatever state ConnectToCamera left behind.
                if (IsConnected)
                {
                    StartStreaming();
                }
                else
                {
                    // A connection that fails without throwing still pushes the disconnected tag
                    // values.
                    UpdateTagsAfterDisconnection();
                }
            }
            catch (Exception ex)
            {
                // The status is forced back to Disconnected so that a later Connect passes the
                // status check. The tag task started by InitializeConnection keeps running and
                // publishes the disconnected state.
                ErrorLogService.Error(GetType(), "Error during Connect()", ex, "Connect") ;
                _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;
                UpdateTagsAfterDisconnection();
            }
        }

        protected virtual void InitializeConnection()
        {
            if (string.IsNullOrEmpty(_tagIdPrefix) && DeviceConfiguration != null)
                _tagIdPrefix = DeviceConfiguration.DeviceName;

            // Cancels any earlier tag task before starting a new one, so repeated connects keep
            // one running loop.
            StartUpdateTagTimer();
        }
        /// <summary>
        /// Disconnects the camera
        /// </summary>
        public override void Disconnect()
        {
            // Set first so that Connect refuses to start and the live loop idles while teardown
            // runs.
            _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnecting;

            try
            {
                // Stops the tag task before the threads and the camera go away, so it stops
                // calling the camera getters.
                StopUpdateTagTimer();

                // notifies threads to cease running

                StopStreaming();

                // disconnect from camera
                DisconnectFromCamera();
                // Pushes disconnected values, then zeroes the timestamped temperature tags with
                // their connected flag false.
                UpdateTagsAfterDisconnection();
                UpdateTimedDoubleTagsAfterDisconnection();
            }
            finally
            {
                // Runs even when a teardown step throws; the exception then reaches the caller,
                // but the device can still be connected again.
                _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;
            }
        }

        /// <summary>
        /// Called by the tag task every 11th pass and at the start and end of each stream.
        /// Connection tags are always published; the rest only while connected. Their DALTATO
        /// getters refresh the cached emissivity, background temperature and mode and camera
        /// temperature that the live loop stamps onto frames, so this is how camera-side changes
        /// reach processed frames.
        /// </summary>
        protected override void UpdateConfigurationTags()
        {
            bool isConnected = IsConnected;
            try
            {
                var cameraDeviceTagIds = CameraDeviceTagConfiguration.CameraDeviceTagIds;

                TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.IsConnected], isConnected);
                TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.ConnectionStatus], GetConnectionStatus().ToString());
                TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.IsDeviceEnabled], _tcpCommsSettings.IsDeviceEnable);

                if ((TagCreator != null) && IsConnected)
                {
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.CameraType], GetCameraType());
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.IPAddress], _tcpCommsSettings.DeviceIPAddress.ToString());
                    // Format "u" is the universal sortable date-time pattern.
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.CalibrationDate], GetCameraCalibrationDate().ToString("u"));
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.WindowTransmission], GetWindowTransmissionFactor());
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.CalibrationLabel1], GetCalibrationLabel1DALTATO());
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.CalibrationLabel2], GetCalibrationLabel2DALTATO());
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.BackgroundTemperature], new TimedDouble(GetBackgroundTemperatureDALTATO(), DateTime.Now, isConnected, TagDataContext.None));
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.BackgroundTemperatureMode], GetBackgroundTemperatureModeDALTATO());
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.Emissivity], GetEmissivityDALTATO());
                    // Attaches the ambient alarm status of the current frame, or null before any
                    // frame has been published.
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.CameraTemperature], new TimedDouble(GetCameraTemperatureDALTATO(), DateTime.Now, isConnected, TagDataContext.None, _currentFrame?.AmbientAlarm.Status));
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameRate], GetFrameRateDALTATO());
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.NUCTime], GetAutomaticTimeNucDALTATO());
                    // Index 0 is published as the range minimum and index 1 as the maximum.
                    var minMax = GetTemperatureRange();
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.TemperatureRangeMin], minMax[0]);
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.TemperatureRangeMax], minMax[1]);
                    TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.IsRecording], GetSignalRecordingStatus());
                    // Published only for cameras whose cached features include RetractIndicator,
                    // the same condition RegisterAllTags uses.
                    if (CameraFeaturesExt.HasFeature(_cameraFeatures, CameraFeatureFlags.RetractIndicator))
                    {
                        TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.RetractionByFault], GetIsRetractedByFault());
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error updating ConfigurationTags", ex, "UpdateConfigurationTags");
            }
        }

        /// <summary>
        /// Builds the TagIds from the prefix and fixed names instead of the tag configuration
        /// dictionary.
        /// </summary>
        protected override void UpdateTagsAfterReConnection()
        {
            if (TagCreator != null)
            {
                TagCreator.UpdateTag(new TagId(TagIdPrefix, "IsConnected"), true);
                TagCreator.UpdateTag(new TagId(TagIdPrefix, "ConnectionStatus"), "Connected");
                TagCreator.UpdateTag(new TagId(TagIdPrefix, "IsDeviceEnabled"), _tcpCommsSettings.IsDeviceEnable);
            }
        }

        /// <summary>
        /// Subscribes to region changes, registers the four command tags and each region's tags,
        /// then adds every configured device tag that the camera's features allow. The DataType
        /// string chooses the tag kind; a type outside the five cases below adds no tag.
        /// </summary>
        public override void RegisterAllTags()
        {
            if (TagCreator != null)
            {

                if (DeviceConfiguration != null)
                {
                    //Add Event handlers for Roi updates
                    RoiConfiguration roiConfig = DeviceConfiguration.RoiConfiguration;
                    roiConfig.RoiConfigurationChanged += RoiConfig_RoiConfigurationChanged;

                    RegisterTcpCommandTags();
                    //register ROI tags
                    foreach (RegionOfInterest roi in roiConfig.Rois)
                    {
                        // Stamps the frame size known at this moment; it is zero if the derived
                        // class has not yet set the image dimensions.
                        roi.MetaData.FrameWidth = (int)_imageWidth;
                        roi.MetaData.FrameHeight = (int)_imageHeight;
                        RegisterRoiTags(roi);
                    }
                }

                // Queried fresh because _cameraFeatures is filled only once streaming starts,
                // which may be after registration.
                CameraFeatureFlags cameraFeatures = GetCameraFeatures();

                var deviceTags = CameraDeviceTagConfiguration.CameraDeviceTags;

                foreach (var deviceTag in deviceTags)
                {
                    CameraDeviceTag cameraDeviceTag = deviceTag.Value;
                    CameraDeviceTagId cameraDeviceTagId = deviceTag.Key;

                    if ((cameraDeviceTagId == CameraDeviceTagId.RetractionByFault) &&
                        !CameraFeaturesExt.HasFeature(cameraFeatures, CameraFeatureFlags.RetractIndicator))
                        continue;

                    if ((cameraDeviceTagId == CameraDeviceTagId.ThermocoupleTemperature) &&
                        !CameraFeaturesExt.HasFeature(cameraFeatures, CameraFeatureFlags.ThermocoupleTemperature))
                        continue;

                    if ((cameraDeviceTagId == CameraDeviceTagId.ThermocoupleStatus) &&
                        !CameraFeaturesExt.HasFeature(cameraFeatures, CameraFeatureFlags.Borescope))
                        continue;

                    // Type.GetType resolves the DataType string, for example "System.Double".
                    Tag tag = new Tag(cameraDeviceTag.TagId,
                                        cameraDeviceTag.Description,
                                        Type.GetType(cameraDeviceTag.DataType),
                                        cameraDeviceTag.Value,
                                        cameraDeviceTag.MinValue,
                                        cameraDeviceTag.MaxValue,
                                        TagState.Good,
                                        cameraDeviceTag.AccessLevel,
                                        cameraDeviceTag.UserLevel,
                                        cameraDeviceTag.Status,
                                        cameraDeviceTag.OpcVisible,
                                        cameraDeviceTag.LoggingVisible,
                                        cameraDeviceTag.DataPairVisible);


                    switch (cameraDeviceTag.DataType)
                    {
                        case "System.Boolean":
                            AddBooleanTag(cameraDeviceTag, tag);
                            break;

                        case "System.String":
                            AddStringTag(cameraDeviceTag, tag);
                            break;

                        case "System.Double":
                            // The seven names in IsTimedDoubleTag become timestamped TimedDouble
                            // tags; any other double becomes a plain double tag.
                            if (IsTimedDoubleTag(tag.Id.TagName))
                                AddTimedDoubleTag(cameraDeviceTag, tag);
                            else
                                AddDoubleTag(cameraDeviceTag, tag);

                            break;

                        case "System.Int32":
                            AddIntTag(cameraDeviceTag, tag);
                            break;

                        case "System.Int16":
                            AddShortTag(cameraDeviceTag, tag);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes disconnected values while the tags still exist, then unsubscribes from region
        /// changes and removes the command, region and device tags.
        /// </summary>
        public override void DeregisterAllTags()
        {
            UpdateTagsAfterDisconnection();
            if (DeviceConfiguration != null)
            {
                RoiConfiguration roiConfig = DeviceConfiguration.RoiConfiguration;
                roiConfig.RoiConfigurationChanged -= RoiConfig_RoiConfigurationChanged;

                UnRegisterTcpCommandTags();
                foreach (RegionOfInterest roi in roiConfig.Rois)
                {
                    UnregisterRoiTags(roi);
                }
            }

            // Device tags are removed only under a non-blank prefix. Every configured tag is
            // included, even those RegisterAllTags skipped for missing features.
            if ((TagCreator != null) && (!string.IsNullOrWhiteSpace(TagIdPrefix)))
            {
                var deviceTags = CameraDeviceTagConfiguration.CameraDeviceTags;

                foreach (var deviceTag in deviceTags)
                {
                    TagCreator.RemoveTag(deviceTag.Value.TagId);
                }
            }
        }

        /// <summary>
        /// Accepts only string commands addressed to this device's prefix. Each recognized command
        /// runs on its own task, so the caller does not wait for the camera. Unknown tag names are
        /// ignored.
        /// </summary>
        public override void SetCommand(TagId tagId, object command)
        {
            if (!(command is string))
                return;

            if (tagId.DeviceName == TagIdPrefix)
            {
                switch (tagId.TagName)
                {
                    case "FocusType":
                        // A non-numeric string makes Convert.ToInt32 throw inside the task rather
                        // than in SetCommand.
                        Task.Factory.StartNew(() => SetFocusTypeDALTATO(Convert.ToInt32(command)));
                        break;

                    case "FrameRate":
                        {
                            // A failed parse leaves rate at 0, which the check below rejects. For
                            // example, "abc" and "-5" are ignored, while "12.5" sets 12.5 frames
                            // per second.
                            float.TryParse(command.ToString(), out float rate);
                            if (rate > 0)
                            {
                                Task.Factory.StartNew(() => SetFrameRateDALTATO(rate));
                            }
                            break;
                        }

                    case "NUCNow":
                        {
                            // bool.TryParse ignores case, so "true" and "True" both work; any
                            // other text is ignored.
                            if (bool.TryParse(command.ToString(), out bool flag))
                            {
                                Task.Factory.StartNew(() => NucNowDALTATO(flag));
                            }

                            break;
                        }

                    case "NUCInhibit":
                        {
                            if (bool.TryParse(command.ToString(), out bool flag))
                            {
                                Task.Factory.StartNew(() => NucInhibitDALTATO(flag));
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Alarm settings live in _cameraSettings. The live loop builds new frame and ambient
        /// alarms from them on every frame, so a setter here takes effect from the next frame.
        /// </summary>
        public AlarmConfiguration GetAmbientAlarmConfiguration()
        {
            return _cameraSettings.AmbientAlarmConfiguration;
        }

        public AlarmConfiguration GetFrameAlarmConfiguration()
        {
            return _cameraSettings.FrameAlarmConfiguration;
        }

        public void SetAmbientAlarmConfiguration(AlarmConfiguration configuration)
        {
            _cameraSettings.AmbientAlarmConfiguration = configuration;
        }

        public void SetFrameAlarmConfiguration(AlarmConfiguration configuration)
        {
            _cameraSettings.FrameAlarmConfiguration = configuration;
        }

        /// <summary>
        /// The rate-of-change configuration, period and parameter are read from the same settings
        /// object that the live loop passes to ProcessImage.
        /// </summary>
        public RocAlarmConfiguration GetFrameRocAlarmConfiguration()
        {
            return _cameraSettings.FrameRocAlarmConfiguration;
        }

        public TimeSpan GetFrameRocTimePeriod()
        {
            return _cameraSettings.FrameRocTimePeriod;
        }

        public AlarmParameter GetFrameRocParameter()
        {
            return _cameraSettings.FrameRocAlarmParameter;
        }

        public void SetFrameRocAlarmConfiguration(RocAlarmConfiguration configuration)
        {
            _cameraSettings.FrameRocAlarmConfiguration = configuration;
        }

        public void SetFrameRocTimePeriod(TimeSpan frameRocTimePeriod)
        {
            _cameraSettings.FrameRocTimePeriod = frameRocTimePeriod;
        }

        public void SetFrameRocParameter(AlarmParameter frameRocAlarmParameter)
        {
            _cameraSettings.FrameRocAlarmParameter = frameRocAlarmParameter;
        }
        /// <summary>
        /// Frame integration settings also travel to ProcessImage inside _cameraSettings.
        /// </summary>
        public FrameIntegration GetFrameIntegrationSettings()
        {
            return _cameraSettings.FrameIntegration;
        }

        public void SetFrameIntegrationSettings(FrameIntegration frameIntegration)
        {
            _cameraSettings.FrameIntegration = frameIntegration;
        }

        /// <summary>
        /// Value from the last closed 5-second window, zero until the first window closes.
        /// </summary>
        public double GetCapturedFrameRate()
        {
            return _capturedFrameRate;
        }

        public bool GetSignalRecordingStatus()
        {
            return _isSignalRecording;
        }

        /// <summary>
        /// Refreshes one UI tab's tags on demand. Values not in the switch do nothing, and so does
        /// any call when there is no TagCreator.
        /// </summary>
        public void UpdateTag(CameraUISettings cameraSettings)
        {
            if (TagCreator == null) 
                return;

            switch(cameraSettings)
            {
                case CameraUISettings.SettingsTab:
                    UpdateSettingsTab();
                    break;

                case CameraUISettings.NetworkTab:
                    UpdateNetworkTab();
                    break;

                case CameraUISettings.AlarmsTab:
                    UpdateAlarmTab();
                    break;
            }
        }
        #endregion

        #region Sub State Machine Calls

        /// <summary>
        /// Reads the camera and caches the result, which later frames use as their background
        /// temperature.
        /// </summary>
        internal double GetBackgroundTemperatureDALTATO()
        {
            _backgroundTemperatureC = GetBackgroundTemperature();

            return _backgroundTemperatureC;
        }

        /// <summary>
        /// Caching the mode here also changes where later frames take their background temperature
        /// from.
        /// </summary>
        internal string GetBackgroundTemperatureModeDALTATO()
        {
            _backgroundMode = GetBackgroundTemperatureMode();

            return _backgroundMode.ToString();
        }

        /// <summary>
        /// Readings at or below -40 °C keep the previous value. A reading of -273 returns whatever
        /// was cached, which is 0 before any valid reading.
        /// </summary>
        internal double GetCameraTemperatureDALTATO()
        {
            var cameraTemp = GetCameraTemperature();
            if (cameraTemp > -40.0)
            {
                _cameraTemperatureC = cameraTemp;
            }

            return _cameraTemperatureC;
        }

        /// <summary>
        /// Readings below 0.01 become 1.0; a camera reporting 0 yields 1.0, and that value is
        /// cached for the frames.
        /// </summary>
        internal double GetEmissivityDALTATO()
        {
            _emissivity = GetEmissivity(); // derived classes provide implementation
            if (_emissivity < 0.01)
                _emissivity = 1.0;

            return _emissivity;
        }

        /// <summary>
        /// The base camera reports a fixed exposure.
        /// </summary>
        internal virtual string GetExposureModeDALTATO()
        {
            return ExposureMode.FixedExposure.ToString();
        }

        protected internal virtual void SetFocusTypeDALTATO(int focusValue)
        {}

        /// <summary>
        /// Reads the configured comms settings, not the camera.
        /// </summary>
        public virtual string GetIPAddress()
        {
            return _tcpCommsSettings.DeviceIPAddress.ToString();
        }

        internal string GetIPAddressDALTATO()
        {
            return GetIPAddress();
        }

        public virtual bool GetDHCP()
        {
            return _tcpCommsSettings.DeviceIPMode == IPMode.DHCP;
        }

        /// <summary>
        /// Used by UpdateNetworkTab for the DHCP tag.
        /// </summary>
        internal bool GetDHCPSST()
        {
            return GetDHCP();
        }

        public virtual string GetNUCStateDALTATO()
        {
            return DeviceCameraLevel2Enumerations.NucState.Off.ToString();
        }


        public virtual void SetNUCStateDALTATO(string nucState)
        {
        }

        /// <summary>
        /// Zero is the base value for the automatic NUC time tag.
        /// </summary>
        public virtual int GetAutomaticTimeNucDALTATO()
        {
            return 0;
        }

        public virtual void SetAutomaticTimeNucDALTATO(int time)
        {
        }

        public virtual int GetThermocoupleStatusDALTATO()
        {
            return (int)DalneTec.Common.Enumerations.ThermocoupleStatus.NoThermocouple;
        }

        public virtual double GetThermocoupleTemperatureDALTATO()
        {
            return 0;
        }

        /// <summary>
        /// Falls back in order: the comms setting, then the device configuration's IsEnabled, then
        /// true when neither exists.
        /// </summary>
        protected virtual bool IsDeviceEnabled()
        {
            return _tcpCommsSettings?.IsDeviceEnable ?? DeviceConfiguration?.IsEnabled ?? true;
        }

        /// <summary>
        /// Ask camera if it is ready to connect
        /// </summary>
        /// <returns>true if ready to connect, false if still doing a connection attempt</returns>
        protected virtual bool CanConnect()
        {
            return IsDeviceEnabled();
        }

        /// <summary>
        /// String forms used by UpdateAlarmTab.
        /// </summary>
        internal string GetFrameAlarmConfigurationDALTATO()
        {
            return GetFrameAlarmConfiguration().ToString();
        }

        internal string GetFrameRocAlarmConfigurationDALTATO()
        {
            return GetFrameRocAlarmConfiguration().ToString();
        }

        internal string GetFrameRocTimePeriodDALTATO()
        {
            return GetFrameRocTimePeriod().ToString();
        }

        internal string GetFrameRocParameterDALTATO()
        {
            return GetFrameRocParameter().ToString();
        }

        internal double GetFrameRateDALTATO()
        {
            return GetFrameRate();
        }

        /// <summary>
        /// Called from SetCommand on a worker task. Any exception ends the sequence silently, so
        /// the start hook runs only when SetFrameRate succeeded. The live loop picks up the new
        /// rate through GetStreamingFrameRate at the end of its next pass.
        /// </summary>
        internal void SetFrameRateDALTATO(double frameRate)
        {
            try
            {
                OnStopRunLiveStream();
                SetFrameRate(frameRate);
                OnStartRunLiveStream();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Label 1 feeds the CalibrationLabel1 tag and label 2 the CalibrationLabel2 tag.
        /// </summary>
        internal string GetCalibrationLabel1DALTATO()
        {
            return GetCalibrationLabel(1);
        }

        internal string GetCalibrationLabel2DALTATO()
        {
            return GetCalibrationLabel(2);
        }

        /// <summary>
        /// Gets the camera SubnetMask
        /// </summary>
        /// <returns>The SubnetMask</returns>
        public virtual string GetSubnetMask()
        {
            return _tcpCommsSettings.DeviceSubnetMask.ToString();
        }

        internal string GetSubnetMaskDALTATO()
        {
            return GetSubnetMask();
        }

        internal string GetAmbientAlarmConfigurationDALTATO()
        {
            return GetAmbientAlarmConfiguration().ToString();
        }

        /// <summary>
        /// Parses the string form and replaces the ambient alarm configuration, which applies from
        /// the next frame.
        /// </summary>
        internal void SetAmbientAlarmConfigurationDALTATO(string configuration)
        {
            SetAmbientAlarmConfiguration(AlarmConfiguration.GetAlarmConfigurationFromString(configuration));
        }

        internal virtual void SetExposureModeDALTATO(string exposureMode)
        {}

        /// <summary>
        /// Enum.Parse is case-sensitive and throws on unknown names; such input is ignored and the
        /// mode stays unchanged.
        /// </summary>
        internal void SetBackgroundTemperatureModeDALTATO(string temperatureMode)
        {
            try
            {
                var mode =
                    (BackgroundMode)
                        Enum.Parse(typeof(BackgroundMode), temperatureMode);
                SetBackgroundTemperatureMode(mode);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The one-second sleep in finally blocks the caller whether or not the camera accepted the
        /// value.
        /// </summary>
        internal void SetBackgroundTemperatureDALTATO(double temperature)
        {
            try
            {
                SetBackgroundTemperature(temperature);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                Thread.Sleep(1000);
            }
        }

        internal void SetFrameAlarmConfigurationDALTATO(string configuration)
        {
            SetFrameAlarmConfiguration(AlarmConfiguration.GetAlarmConfigurationFromString(configuration));
        }

        public void SetSignalRecordingStatus(bool recordingStatus)
        {
            _isSignalRecording = recordingStatus;
        }

        internal void SetFrameRocTimePeriodDALTATO(string frameRocTimePeriod)
        {
            // TimeSpan.Parse throws on malformed text, and this method does not catch it;
            // "00:00:10" gives ten seconds.
            var timeSpan = TimeSpan.Parse(frameRocTimePeriod);
            SetFrameRocTimePeriod(timeSpan);
        }
        internal void SetFrameRocAlarmConfigurationDALTATO(string configuration)
        {
            SetFrameRocAlarmConfiguration(RocAlarmConfiguration.GetAlarmConfigurationFromString(configuration));
        }

        internal void SetFrameRocParameterDALTATO(string frameRocAlarmParameter)
        {
            // GetParameter maps any name other than Max, Mean or Min to Max.
            SetFrameRocParameter(GetParameter(frameRocAlarmParameter));
        }

        internal double GetWindowTransmissionDALTATO()
        {
            return GetWindowTransmissionFactor();
        }

        internal void SetWindowTransmissionDALTATO(double transmissionFactor)
        {
            SetWindowTransmissionFactor(transmissionFactor);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Starts streaming frames to monitor and video display server(s)
        /// </summary>
        protected void StartStreaming()
        {
            // Checked before taking the lock, so a second call while streaming returns at once.
            if (_isStreaming)
                return;

            // Cached before the threads start, because the tag updates read these flags.
            _cameraFeatures = GetCameraFeatures();

            lock (_streamLock)
            {
                // Registered before the threads start, so the first published frame can notify the
                // server.
                RunStreamingServer();

                _isStreaming = true;
                _runStreamThreads = true;

                // A thread is created only when its field is null. StopStreaming waits for both
                // fields to clear, so a restart after a stop creates fresh threads.
                if (_liveStreamingThread == null)
                {
                    _liveStreamingThread = new Thread(RunLiveStream)
                    {
                        IsBackground = true,
                        Name = $"CameraLiveStream ({GetCameraType()})"
                    };
                    _liveStreamingThread.Start();
                }

                if (_backgroundUpdateThread == null)
                {
                    _backgroundUpdateThread = new Thread(RunBackgroundUpdate)
                    {
                        IsBackground = true,
                        Name = $"CameraBackgroundUpdate ({GetCameraType()})"
                    };
                    _backgroundUpdateThread.Start();
                }
            }
        }

        /// <summary>
        /// Stops threads and video server runners
        /// </summary>
        protected void StopStreaming()
        {
            // Blocks until both stream threads have run to their end. It must not be called on
            // either stream thread, because that thread could never clear its own field while
            // waiting here.
            lock (_streamLock)
            {
                if (_isStreaming)
                {
                    _isStreaming = false;

                    _runStreamThreads = false;

                    // The live thread can take up to its 400 ms pacing sleep plus one ReadFrame to
                    // notice; the background thread checks the flag every 200 ms.
                    while ((_liveStreamingThread != null) || (_backgroundUpdateThread != null))
                    {
                        Thread.Sleep(50);
                    }
                }

                // Unregisters the server even when streaming had not started.
                StopStreamingServer();
            }
        }

        /// <summary>
        /// Initializes and runs a streaming server
        /// </summary>
        protected void RunStreamingServer()
        {
            // With no VideoService the field becomes null and frame notifications are skipped.
            _videoServer = VideoService?.RegisterVideoServer(this);
        }

        /// <summary>
        /// Stops a streaming server
        /// </summary>
        protected void StopStreamingServer()
        {
            // Unregistered by device name, the same value that Name exposes.
            VideoService?.UnRegisterVideoServer(DeviceConfiguration.DeviceName);
        }

        /// <summary>
        /// The camera dropped its link (an SDK event, or a frame wait that timed out on the stream
        /// thread). It is disconnected off that thread; DeviceService then connects it again.
        /// </summary>
        protected void OnConnectionLost(object sender = null, EventArgs e = null)
        {
            // Disconnect runs on a pool task, so its wait for the stream threads never runs on the
            // stream thread that reported the loss.
            ErrorLogService.Warn(GetType(), "Connection to the camera lost", nameof(OnConnectionLost));
            Task.Run(Disconnect);
        }

        /// <summary>
        /// Starts one long-lived loop on a pool task. A previous loop is cancelled and given 200 ms
        /// before its token source is disposed and replaced. Without a TagCreator nothing starts.
        /// </summary>
        protected void StartUpdateTagTimer()
        {
            if (TagCreator != null)
            {
                try
                {
                    if (_tagCancellationSource != null)
                    {
                        _tagCancellationSource?.Cancel();
                        // Allow for some pause between threads, in case overlap causes problems
                        Thread.Sleep(200);
                    }
                    _tagCancellationSource?.Dispose();

                    _tagCancellationSource = new CancellationTokenSource();

                    CancellationToken cancellationToken = _tagCancellationSource.Token;

                    // The token passed to StartNew also stops the task before it begins if
                    // cancellation comes first.
                    Task.Factory.StartNew(() => UpdateTagThread(cancellationToken), cancellationToken);
                }
                catch (ThreadStartException) { Console.WriteLine("Unable to start the Tag Update Thread"); }
            }
        }

        /// <summary>
        /// Only signals cancellation. The loop sees it between steps or wakes early from its wait.
        /// </summary>
        protected void StopUpdateTagTimer()
        {
            _tagCancellationSource?.Cancel();
        }

        /// <summary>
        /// Uses the image size at the time of the call, so the derived class should set the
        /// dimensions first.
        /// </summary>
        protected internal void InitLensUndistort(float[] lensFactors, float focalLen, DeviceCameraLevel2Enumerations.UndistortZoomModes zoomMode = DeviceCameraLevel2Enumerations.UndistortZoomModes.None)
        {
            FrameProcessPipeline.InitLensUndistort(lensFactors, (int)_imageWidth, (int)_imageHeight, focalLen, zoomMode);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Body of the live-stream thread. Each pass skips work while the device is not Connected,
        /// locks a free pool buffer, reads a frame into it, stamps metadata, runs the pipeline and
        /// alarms, and then publishes the frame by releasing the previous frame's lock and swapping
        /// _currentFrame. It ends with a computed pacing sleep before the next pass.
        /// </summary>
        private void RunLiveStream()
        {
            // Starts at 100 so the first exception is logged: 101 is above 99. After that only
            // every hundredth exception is logged.
            int logExceptionCount = 100;
            Stopwatch timer = new Stopwatch();
            int streamingFrameRate = GetStreamingFrameRate();
            // Guards the division below; at 25 frames per second frameDelay is 1000 / 25 = 40 ms.
            int frameRate = streamingFrameRate <= 0 ? 1 : streamingFrameRate;
            int frameDelay = 1000 / frameRate;
            FrameProcessPipeline frameProcessPipeline = FrameProcessPipeline;

            Thread.Sleep(50);

            OnStartRunLiveStream();

            // Clears each region's LUT at the start of a session.
            IEnumerable<RegionOfInterest> liveRois = DeviceConfiguration.RoiConfiguration?.Rois;
            if (liveRois != null)
            {
                foreach (RegionOfInterest roi in liveRois)
                    roi.MetaData.FrameLUT = null;
            }

            // Publishes configuration and live tags once before the first frame.
            UpdateConfigurationTags();
            UpdateLiveTags();

            // A new pool for each session; GetFreeImageBuffer fills its slots lazily.
            _framePool = new ImageFrame[MAX_FRAME_POOL];

            // Locks a first buffer for _currentFrame, so there is a published frame holding a lock
            // from the start. cameraBufferId tracks that lock; if no buffer is free it is -1 and
            // the frame is null.
            int cameraBufferId = GetFreeImageBuffer(ref _currentFrame);

            ImageFrame imageframe = null;
            int bufferId = -1;

            Stopwatch stopWatchRead = new Stopwatch();
            Stopwatch stopWatchProc = new Stopwatch();
            float movingAverageReadFrame = 0;
            float movingAverageRXWaitTime = 0;

            while (_runStreamThreads)
            {
                imageframe = null;

                {
                    try
                    {
                        // Disconnecting and Connecting also count as not connected here, so the
                        // loop idles in 100 ms steps.
                        if (_connectionStatus != DeviceLevel1Enumerations.ConnectionStatus.Connected)
                        {
                            Thread.Sleep(100);
                            continue;
                        }

                        bufferId = GetFreeImageBuffer(ref imageframe);
                        // Retries at once with no sleep until a buffer frees; only the first five
                        // failures are logged.
                        if (bufferId == -1)
                            continue;

                        stopWatchRead.Restart();

                        // On false the buffer is returned to the pool and bufferId cleared, so the
                        // exception path cannot release it twice.
                        if (ReadFrame(imageframe))
                        {
                            imageframe.MetaData.FrameWidth = (int)_imageWidth;
                            imageframe.MetaData.FrameHeight = (int)_imageHeight;

                            imageframe.MetaData.CameraMinTempC = (float)_cameraMinTempRangeC;
                            imageframe.MetaData.CameraMaxTempC = (float)_cameraMaxTempRangeC;

                            // Records the correction values the camera itself applied, beside the
                            // software values stamped below.
                            imageframe.MetaData.OnCameraBgTemperatureC = _temperatureCorrection.RawBackgroundTemperatureC;
                            imageframe.MetaData.OnCameraBgMode = _temperatureCorrection.RawIsBackgroundCorrected ? BackgroundMode.Manual : BackgroundMode.Disabled;
                            imageframe.MetaData.OnCameraEmissivity = _temperatureCorrection.RawEmissivity;
                            imageframe.FrameRate = _capturedFrameRate;

                            imageframe.ThermocoupleStatus = (int)_thermocoupleStatus;
                            imageframe.ThermocoupleTempC = (float)_thermocoupleTemperatureC;

                            // The emissivity and ambient values are copied per frame from the
                            // cached DALTATO values, which the tag thread refreshes.
                            imageframe.MetaData.Emissivity = _emissivity;
                            imageframe.AmbientC = (float)_cameraTemperatureC;

                            // AutoWithAmbient uses the camera temperature as background; any other
                            // mode uses the cached background temperature.
                            if (_backgroundMode == BackgroundMode.AutoWithAmbient)
                            {
                                imageframe.MetaData.BgTempC = (float)_cameraTemperatureC;
                            }
                            else
                            {
                                imageframe.MetaData.BgTempC = (float)_backgroundTemperatureC;
                            }

                            stopWatchRead.Stop();
                            // Exponential moving average with weight 0.25. The
                            // ticks-to-milliseconds conversion uses integer division, so partial
                            // milliseconds are dropped. With an average of 8 and a read of 12 ms
                            // the average becomes 8 + (12 - 8) * 0.25 = 9.
                            movingAverageReadFrame += (((1000 * stopWatchRead.ElapsedTicks) / Stopwatch.Frequency) - movingAverageReadFrame) * 0.25f;
                            imageframe.FrameData.ProcessingStats.ReadFrameTime = movingAverageReadFrame;

                            // Refreshes the LUT with the current software correction inputs before
                            // the pipeline uses it.
                            _frameLUT.InvalidateCacheNow(_emissivity, _backgroundTemperatureC, _backgroundMode, _cameraTemperatureC);

                            frameProcessPipeline.FrameLUT = _frameLUT;

                            // Milliseconds since the previous frame's processing started, zero on
                            // the first frame because the stopwatch has not run yet.
                            long processTime = stopWatchProc.ElapsedMilliseconds;

                            stopWatchProc.Restart();

                            frameProcessPipeline.ProcessImage(imageframe, DeviceConfiguration, _cameraSettings, null, processTime);

                            // Frame alarm from min, mean and max; the ambient alarm below comes
                            // from AmbientC. Both statuses go to the beep manager.
                            imageframe.MetaData.Alarm = new Alarm(_cameraSettings.FrameAlarmConfiguration,
                                imageframe.MetaData.MinTempC, imageframe.MetaData.MeanTempC, imageframe.MetaData.MaxTempC);

                            AlarmBeepManager.Instance.TriggerBeep(imageframe.MetaData.Alarm.Status);

                            imageframe.AmbientAlarm = new Alarm(_cameraSettings.AmbientAlarmConfiguration, imageframe.AmbientC);

                            AlarmBeepManager.Instance.TriggerBeep(imageframe.AmbientAlarm.Status);

                            // Cached for UpdateLiveTags, which runs on the tag task.
                            _frameRocTemperatureCpS = imageframe.MetaData.RocTemperatureCpS;

                            // The previous frame's lock is released before the swap, and ownership
                            // of bufferId moves to cameraBufferId. Nulling imageframe keeps the
                            // exception and exit paths from releasing the frame that is now
                            // published.
                            _currentFrame?.ReleaseLock(cameraBufferId);

                            _currentFrame = imageframe;
                            imageframe = null;
                            cameraBufferId = bufferId;

                            // Notified after the swap, so GetImageFrame already returns the new
                            // frame.
                            _videoServer?.NewFrameDataAvailable();
                            UpdateFrameTags();

                            CalculateCapturedFrameRate();
                        }
                        else
                        {
                            imageframe.ReleaseLock(bufferId);
                            bufferId = -1;

                        }

                        // Re-read on each pass so rate changes apply without restarting the
                        // thread; zero or less becomes 1.
                        int newFrameRate = GetStreamingFrameRate();
                        if (frameRate != newFrameRate)
                        {
                            frameRate = newFrameRate <= 0 ? 1 : newFrameRate;
                            frameDelay = 1000 / frameRate;
                        }

                        // Time since the timer was last restarted, which is the whole previous
                        // pass including its sleep. It is 0 on the first pass because the timer
                        // was never started.
                        long readFrameTime = timer.ElapsedMilliseconds;

                        // Aims at 70% of the time left in the frame period. With frameDelay 40 and
                        // 20 ms elapsed: (40 - 21) * 0.7 = 13.3 ms. Overruns go negative and are
                        // clamped to 2 below.
                        float nextFrameDelay = (float)((frameDelay - (1 + timer.ElapsedMilliseconds)) * 0.7f);
                        timer.Restart();

                        // Devices reporting "DanuCamera" pace by the receive wait time. RXWaitTime
                        // minus 15 adds to a running sum, and the delay is 0.2 times that value
                        // plus 0.1 times the sum. With RXWaitTime 25 and a previous sum of 50: 10
                        // * 0.2 + 60 * 0.1 = 8 ms.
                        if (GetDeviceType() == "DanuCamera")
                        {
                            float shortWaitRXTimeout = _currentFrame.FrameData.ProcessingStats.RXWaitTime - 15;

                            if (shortWaitRXTimeout < 0)
                            {
                                // A negative value is replaced by one no greater than -30, which
                                // shortens the following delays through the running sum.
                                shortWaitRXTimeout = Math.Min(frameDelay - readFrameTime, -30);
                            }

                            movingAverageRXWaitTime += shortWaitRXTimeout;
                            nextFrameDelay = shortWaitRXTimeout * 0.2f + movingAverageRXWaitTime * 0.1f;

                            // The sum is clamped to ±5000 only after this pass's delay has been
                            // computed.
                            if (movingAverageRXWaitTime > 5000)
                                movingAverageRXWaitTime = 5000;
                            else if (movingAverageRXWaitTime < -5000)
                                movingAverageRXWaitTime = -5000;
                        }

                        // Reads averaging under 1 ms use the minimum 2 ms delay.
                        if (movingAverageReadFrame < 1)
                        {
                            nextFrameDelay = 2;
                        }

                        // The delay is held between 2 and 400 ms.
                        if (nextFrameDelay < 2)
                            nextFrameDelay = 2;

                        else if (nextFrameDelay > 400)
                            nextFrameDelay = 400;

                        // Recorded on the published frame's statistics.
                        _currentFrame.FrameData.ProcessingStats.InterframeDelayTime = nextFrameDelay;
                        // Sleeps in steps of a quarter of the remainder, with a 2 ms floor. For
                        // 13.3 ms: 3, then six steps of 2, for 15 ms in total.
                        while (nextFrameDelay > 0)
                        {
                            const int RX_DELAY_STEP = 4;
                            int sleepTime = (int)Math.Max(2, nextFrameDelay / RX_DELAY_STEP);
                            nextFrameDelay -= sleepTime;
                            Thread.Sleep(sleepTime);
                        }

                    }
                    catch (Exception ex)
                    {
                        // A frame that was locked but not published is returned to the pool.
                        imageframe?.ReleaseLock(bufferId);
                        bufferId = -1;

                        // Counts exceptions between log entries, so a stream that keeps failing
                        // logs only every hundredth one.
                        logExceptionCount++;

                        if (logExceptionCount > 99)
                        {
                            ErrorLogService.Error(GetType(), $"Live stream exception (only logging 1 in 100)", ex, "RunLiveStream");
                            logExceptionCount = 0;
                        }
                        // A 10 ms back-off that reuses the CONFIG_TAG_UPDATE_RATE value.
                        Thread.Sleep(CONFIG_TAG_UPDATE_RATE);
                    }
                }
            }

            // On exit, releases the published frame's lock and any buffer still locked mid-pass.
            _currentFrame?.ReleaseLock(cameraBufferId);
            imageframe?.ReleaseLock(bufferId);

            OnStopRunLiveStream();

            // update live tags for the last frames time
            UpdateConfigurationTags();
            // These final updates carry the last frame's values after streaming stops.
            UpdateLiveTags();

            // Clearing the field is the signal that StopStreaming waits for.
            _liveStreamingThread = null;
        }

        /// <summary>
        /// Updates the tag after disconnecting.
        /// </summary>
        private void UpdateTimedDoubleTagsAfterDisconnection()
        {
            if (TagCreator != null)
            {
                Dictionary<CameraDeviceTagId, TagId> cameraDeviceTagIds = CameraDeviceTagConfiguration.CameraDeviceTagIds;

                // Zeros sent with the connected flag false. Rate-of-change values and alarm
                // booleans are not reset here.
                TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameMax],
                                                            new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));
                TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameMean],
                                                            new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));
                TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameMin],
                                                            new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));
                TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.CameraTemperature],
                                                            new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));
                TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.BackgroundTemperature],
                                                            new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));
                TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.ThermocoupleTemperature],
                                                           new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));

                // With no region list the method returns after the device-level tags.
                List<RegionOfInterest> rois = DeviceConfiguration.RoiConfiguration.Rois?.ToList();
                if (rois == null)
                    return;

                foreach (RegionOfInterest roi in rois)
                {
                    TagCreator.UpdateTag(roi.MaxTagId, new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));
                    TagCreator.UpdateTag(roi.MeanTagId, new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));
                    TagCreator.UpdateTag(roi.MinTagId, new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));
                    TagCreator.UpdateTag(roi.EmissivityTagId, new TimedDouble(0.0, DateTime.Now, false, TagDataContext.TemperatureC));
                    TagCreator.UpdateTag(roi.BackgroundTempTagId, new TimedDouble(0.0, DateTime.Now, false, TagDataContext.None));
                    TagCreator.UpdateTag(roi.ROILevelTemperatureAboveTagId, new TimedDouble(0.0, DateTime.Now, false, TagDataContext.TemperatureC));
                    TagCreator.UpdateTag(roi.ROILevelTemperatureBelowTagId, new TimedDouble(0.0, DateTime.Now, false, TagDataContext.TemperatureC));
                }
            }
        }
        /// <summary>
        /// Values outside the camera range are reported one degree past the bound. With a range of
        /// -20 to 500, 612 becomes 501 and -35 becomes -21. NaN fails both comparisons and is
        /// returned unchanged.
        /// </summary>
        private double ValidateWithCameraRange(double value)
        {
            if (value < _cameraMinTempRangeC)
            {
                return _cameraMinTempRangeC - 1;
            }
            else if (value > _cameraMaxTempRangeC)
            {
                return _cameraMaxTempRangeC + 1;
            }
            return value;
        }

        /// <summary>
        /// A NaN value with a correction threshold enabled becomes threshold + 1 for high or
        /// threshold - 1 for low, so 300 gives 301 and a low threshold of 50 gives 49. A NaN
        /// without a threshold passes through as NaN; other values are clamped as in
        /// ValidateWithCameraRange.
        /// </summary>
        private double ValidateRoiWithCameraRange(double value, bool isCorrectionThreshold, int correctionThresholdC, bool isHighThreshold)
        {
            if (double.IsNaN(value) && isCorrectionThreshold)
            {
                return isHighThreshold ? (correctionThresholdC + 1) : correctionThresholdC - 1;
            }
            else if (value < _cameraMinTempRangeC)
            {
                return _cameraMinTempRangeC - 1;
            }
            else if (value > _cameraMaxTempRangeC)
            {
                return _cameraMaxTempRangeC + 1;
            }
            return value;
        }

        /// <summary>
        /// Exactly these seven names are registered as timestamped TimedDouble tags;
        /// RegisterAllTags sends every other double to AddDoubleTag.
        /// </summary>
        private static bool IsTimedDoubleTag(string tagName)
        {
            switch (tagName)
            {
                case "FrameMax":
                case "FrameMin":
                case "FrameMean":
                case "CameraTemperature":
                case "ThermocoupleTemperature":
                case "FrameRocValue":
                case "BackgroundTemperature":
                    return true;

                default:
                    return false;

            }
        }

        /// <summary>
        /// The DALTATO getters called here also refresh the cached emissivity and background values
        /// that the live loop stamps onto frames.
        /// </summary>
        private void UpdateSettingsTab()
        {
            Dictionary<CameraDeviceTagId, TagId> cameraDeviceTagIds = CameraDeviceTagConfiguration.CameraDeviceTagIds;

            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameRate], GetFrameRateDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.Emissivity], GetEmissivityDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.BackgroundTemperatureMode], GetBackgroundTemperatureModeDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.BackgroundTemperature], new TimedDouble(GetBackgroundTemperatureDALTATO(), DateTime.Now, IsConnected, TagDataContext.None));
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.ExposureMode], GetExposureModeDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.NUCState], GetNUCStateDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.NUCTime], GetAutomaticTimeNucDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.BarrelDistortion], GetBarrelDistortionDALTATO());
        }

        /// <summary>
        /// Values come from the comms settings unless a derived class overrides the getters.
        /// </summary>
        private void UpdateNetworkTab()
        {
            Dictionary<CameraDeviceTagId, TagId> cameraDeviceTagIds = CameraDeviceTagConfiguration.CameraDeviceTagIds;

            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.DHCP], GetDHCPSST());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.IPAddress], GetIPAddressDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.SubnetMask], GetSubnetMaskDALTATO());
        }

        /// <summary>
        /// Publishes the string forms of the alarm and rate-of-change settings.
        /// </summary>
        private void UpdateAlarmTab()
        {
            Dictionary<CameraDeviceTagId, TagId> cameraDeviceTagIds = CameraDeviceTagConfiguration.CameraDeviceTagIds;

            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.AmbientAlarmConfiguration], GetAmbientAlarmConfigurationDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameAlarmConfiguration], GetFrameAlarmConfigurationDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameRocTimePeriod], GetFrameRocTimePeriodDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameRocParameter], GetFrameRocParameterDALTATO());
            TagCreator.UpdateTag(cameraDeviceTagIds[CameraDeviceTagId.FrameRocAlarmConfiguration], GetFrameRocAlarmConfigurationDALTATO());
        }
        /// <summary>
        /// Binds the setter and reads the initial value by reflection, with "NA" meaning none. If
        /// binding the setter throws, the getter read is skipped and value stays false. Every
        /// failure is swallowed, and finally still adds the tag with whatever value and delegate
        /// were obtained. The getter lookup here also searches static and inherited static methods.
        /// </summary>
        private void AddBooleanTag(CameraDeviceTag cameraDeviceTag, Tag tag)
        {
            TagDataWriteDelegate<bool> setDelegate = null;
            bool value = false;
            const BindingFlags flag = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

            try
            {
                if (cameraDeviceTag.SetMethodName != "NA")
                    GetWriteDelegate(cameraDeviceTag.SetMethodName, out setDelegate);

                if (cameraDeviceTag.GetMethodName != "NA")
                    value = (bool)this.GetType().GetMethod(cameraDeviceTag.GetMethodName, flag)
                                .Invoke(this, null);

            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                TagCreator.AddTag(tag.Id, tag.Description, value, tag.GetMinValue<bool>(), tag.GetMaxValue<bool>(), tag.AccessLevel, setDelegate, tag.Status,
                                                    tag.OpcVisible, tag.LoggingVisible, false);
            }
        }

        private void AddStringTag(CameraDeviceTag cameraDeviceTag, Tag tag)
        {
            TagDataWriteDelegate<string> setDelegate = null;
            // The initial value stays "0" when there is no getter or the read fails.
            var value = "0";
            const BindingFlags flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            try
            {
                if (cameraDeviceTag.SetMethodName != "NA")
                    GetWriteDelegate(cameraDeviceTag.SetMethodName, out setDelegate);

                if (cameraDeviceTag.GetMethodName != "NA")
                    value = (string)this.GetType().GetMethod(cameraDeviceTag.GetMethodName, flag)
                                .Invoke(this, null);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                TagCreator.AddTag(tag.Id, tag.Description, value, tag.GetMinValue<string>(), tag.GetMaxValue<string>(), tag.AccessLevel, setDelegate, tag.Status, tag.OpcVisible, tag.LoggingVisible);
            }
        }

        private void AddDoubleTag(CameraDeviceTag cameraDeviceTag, Tag tag)
        {
            TagDataWriteDelegate<double> setDelegate = null;
            double value = 0;
            const BindingFlags flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            try
            {
                if (cameraDeviceTag.SetMethodName != "NA")
                    GetWriteDelegate(cameraDeviceTag.SetMethodName, out setDelegate);

                if (cameraDeviceTag.GetMethodName != "NA")
                    value = (double)this.GetType().GetMethod(cameraDeviceTag.GetMethodName, flag)
                                .Invoke(this, null);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {

                TagCreator.AddTag(tag.Id, tag.Description, value, tag.GetMinValue<double>(), tag.GetMaxValue<double>(), tag.AccessLevel,
                                                    setDelegate, tag.Status, tag.OpcVisible, tag.LoggingVisible, tag.DataPairVisible);
            }
        }

        /// <summary>
        /// The initial value is marked disconnected, and the minimum and maximum become TimedDouble
        /// bounds. Unlike the other Add helpers, the setter is the last argument.
        /// </summary>
        private void AddTimedDoubleTag(CameraDeviceTag cameraDeviceTag, Tag tag)
        {
            TagDataWriteDelegate<double> setDelegate = null;
            double value = 0;
            const BindingFlags flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            try
            {
                if (cameraDeviceTag.SetMethodName != "NA")
                    GetWriteDelegate(cameraDeviceTag.SetMethodName, out setDelegate);

                if (cameraDeviceTag.GetMethodName != "NA")
                    value = (double)this.GetType().GetMethod(cameraDeviceTag.GetMethodName, flag)
                                .Invoke(this, null);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                TagCreator.AddTag(tag.Id, tag.Description, new TimedDouble(value, DateTime.Now, false, TagDataContext.None), new TimedDouble(tag.GetMinValue<double>()), new TimedDouble(tag.GetMaxValue<double>()), tag.AccessLevel,
                                                                tag.Status, tag.OpcVisible, TagDataContext.None, setDelegate);
            }
        }

        /// <summary>
        /// Same pattern as AddDoubleTag; the getter's return must unbox to int or the read fails
        /// and 0 is kept.
        /// </summary>
        private void AddIntTag(CameraDeviceTag cameraDeviceTag, Tag tag)
        {
            TagDataWriteDelegate<int> setDelegate = null;
            var value = 0;
            const BindingFlags flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            try
            {
                if (cameraDeviceTag.SetMethodName != "NA")
                    GetWriteDelegate(cameraDeviceTag.SetMethodName, out setDelegate);

                if (cameraDeviceTag.GetMethodName != "NA")
                    value = (int)this.GetType().GetMethod(cameraDeviceTag.GetMethodName, flag)
                                .Invoke(this, null);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                TagCreator.AddTag(tag.Id, tag.Description, value, tag.GetMinValue<int>(), tag.GetMaxValue<int>(), tag.AccessLevel, setDelegate, tag.Status, tag.OpcVisible, tag.LoggingVisible);
            }
        }

        /// <summary>
        /// The getter's return must unbox to short exactly, or the read fails and 0 is kept.
        /// </summary>
        private void AddShortTag(CameraDeviceTag cameraDeviceTag, Tag tag)
        {
            TagDataWriteDelegate<short> setDelegate = null;
            short value = 0;
            const BindingFlags flag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            try
            {
                if (cameraDeviceTag.SetMethodName != "NA")
                    GetWriteDelegate(cameraDeviceTag.SetMethodName, out setDelegate);

                if (cameraDeviceTag.GetMethodName != "NA")
                    value = (short)this.GetType().GetMethod(cameraDeviceTag.GetMethodName, flag)
                                .Invoke(this, null);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                TagCreator.AddTag(tag.Id, tag.Description, value, tag.GetMinValue<short>(), tag.GetMaxValue<short>(), tag.AccessLevel, setDelegate, tag.Status, tag.OpcVisible,
                                                       tag.LoggingVisible);
            }
        }

        /// <summary>
        /// Looks the method up by name and binds it to this instance. A missing method, an
        /// ambiguous overload or a signature mismatch throws, and the calling Add helper catches
        /// it. The four overloads below work the same way for their own data types.
        /// </summary>
        private void GetWriteDelegate(string setMethodName, out TagDataWriteDelegate<bool> retDelegate)
        {
            MethodInfo mi = this.GetType().GetMethod(setMethodName, _flag);
            retDelegate = Delegate.CreateDelegate(typeof(TagDataWriteDelegate<bool>), this, mi) as TagDataWriteDelegate<bool>;
        }

        private void GetWriteDelegate(string setMethodName, out TagDataWriteDelegate<string> retDelegate)
        {
            MethodInfo mi = GetType().GetMethod(setMethodName, _flag);
            retDelegate = Delegate.CreateDelegate(typeof(TagDataWriteDelegate<string>), this, mi) as TagDataWriteDelegate<string>;
        }

        private void GetWriteDelegate(string setMethodName, out TagDataWriteDelegate<double> retDelegate)
        {
            MethodInfo mi = GetType().GetMethod(setMethodName, _flag);
            retDelegate = Delegate.CreateDelegate(typeof(TagDataWriteDelegate<double>), this, mi) as TagDataWriteDelegate<double>;
        }

        private void GetWriteDelegate(string setMethodName, out TagDataWriteDelegate<int> retDelegate)
        {
            MethodInfo mi = GetType().GetMethod(setMethodName, _flag);
            retDelegate = Delegate.CreateDelegate(typeof(TagDataWriteDelegate<int>), this, mi) as TagDataWriteDelegate<int>;
        }

        private void GetWriteDelegate(string setMethodName, out TagDataWriteDelegate<short> retDelegate)
        {
            MethodInfo mi = GetType().GetMethod(setMethodName, _flag);
            retDelegate = Delegate.CreateDelegate(typeof(TagDataWriteDelegate<short>), this, mi) as TagDataWriteDelegate<short>;
        }

        /// <summary>
        /// Adds fifteen tags per region: read-only min, mean and max on a 0 to 3000 scale; a
        /// writable emissivity from 0.01 to 1.2; four alarm booleans; a writable background; a
        /// rate-of-change value and its two alarms; two level values from 0 to 100; and a writable
        /// external temperature, which RunBackgroundUpdate uses for its emissivity search.
        /// UnregisterRoiTags removes the same fifteen.
        /// </summary>
        private void RegisterRoiTags(RegionOfInterest roi)
        {
            TagCreator.AddTag(roi.MinTagId,
                                                roi.MinTagId.ToString(),
                                                new TimedDouble(roi.MetaData.MinTempC, DateTime.Now, false, TagDataContext.None),
                                                new TimedDouble(0.0),
                                                new TimedDouble(3000.0),
                                                TagAccess.Read,
                                                TagStatus.DataTag,
                                                true,
                                                TagDataContext.None);
            TagCreator.AddTag(roi.MeanTagId,
                                                roi.MeanTagId.ToString(),
                                                new TimedDouble(roi.MetaData.MeanTempC, DateTime.Now, false, TagDataContext.None),
                                                new TimedDouble(0.0),
                                                new TimedDouble(3000.0),
                                                TagAccess.Read,
                                                TagStatus.DataTag,
                                                true,
                                                TagDataContext.None);
            TagCreator.AddTag(roi.MaxTagId,
                                                roi.MaxTagId.ToString(),
                                                new TimedDouble(roi.MetaData.MaxTempC, DateTime.Now, false, TagDataContext.None),
                                                new TimedDouble(0.0),
                                                new TimedDouble(3000.0),
                                                TagAccess.Read,
                                                TagStatus.DataTag,
                                                true,
                                                TagDataContext.None);
            // Writes go to roi.SetEmissivity, so the tag is also the input path for the region's
            // emissivity.
            TagCreator.AddTag(roi.EmissivityTagId,
                                                roi.EmissivityTagId.ToString(),
                                                new TimedDouble(roi.MetaData.Emissivity, DateTime.Now, false, TagDataContext.TemperatureC),
                                                new TimedDouble(0.01),
                                                new TimedDouble(1.2),
                                                TagAccess.ReadWrite,
                                                TagStatus.DataTag,
                                                false,
                                                TagDataContext.TemperatureC,
                                                roi.SetEmissivity);
            TagCreator.AddTag(roi.HighAlarmTagId,
                                                roi.HighAlarmTagId.ToString(),
                                                false,
                                                false,
                                                true,
                                                TagAccess.Read,
                                                TagStatus.DataTag, true,
                                                true,
                                                false,
                                                TagDataContext.TemperatureC,
                                                false);
            TagCreator.AddTag(roi.HighWarningTagId,
                                                roi.HighWarningTagId.ToString(),
                                                false,
                                                false,
                                                true,
                                                TagAccess.Read,
                                                TagStatus.DataTag, true,
                                                true,
                                                false,
                                                TagDataContext.TemperatureC,
                                                false);
            TagCreator.AddTag(roi.LowWarningTagId,
                                                roi.LowWarningTagId.ToString(),
                                                false,
                                                false,
                                                true,
                                                TagAccess.Read,
                                                TagStatus.DataTag, true,
                                                true,
                                                false,
                                                TagDataContext.TemperatureC,
                                                false);
            TagCreator.AddTag(roi.LowAlarmTagId,
                                                roi.LowAlarmTagId.ToString(),
                                                false,
                                                false,
                                                true,
                                                TagAccess.Read,
                                                TagStatus.DataTag, true,
                                                true,
                                                false,
                                                TagDataContext.TemperatureC,
                                                false);
            // Writes go to roi.SetBackgroundTemperature.
            TagCreator.AddTag(roi.BackgroundTempTagId,
                                                roi.BackgroundTempTagId.ToString(),
                                                new TimedDouble(roi.MetaData.BgTempC, DateTime.Now, false, TagDataContext.None),
                                                new TimedDouble(0),
                                                new TimedDouble(3000),
                                                TagAccess.ReadWrite,
                                                TagStatus.DataTag, false,
                                                TagDataContext.None,
                                                roi.SetBackgroundTemperature);

            TagCreator.AddTag(roi.RocValueTagId,
                                                   roi.RocValueTagId.ToString(),
                                                   new TimedDouble(roi.MetaData.RocTemperatureCpS, DateTime.Now, false, TagDataContext.TemperatureC),
                                                   new TimedDouble(0),
                                                   new TimedDouble(3000.0),
                                                   TagAccess.Read,
                                                   TagStatus.DataTag, false, TagDataContext.RocTemperatureCSec);
            TagCreator.AddTag(roi.RocRisingAlarmTagId,
                                                   roi.RocRisingAlarmTagId.ToString(),
                                                   false,
                                                   false,
                                                   true,
                                                   TagAccess.Read,
                                                   TagStatus.DataTag, false,
                                                   true,
                                                   false,
                                                   TagDataContext.TemperatureC,
                                                   false);
            TagCreator.AddTag(roi.RocFallingAlarmTagId,
                                                    roi.RocFallingAlarmTagId.ToString(),
                                                    false,
                                                    false,
                                                    true,
                                                    TagAccess.Read,
                                                    TagStatus.DataTag, false,
                                                    true,
                                                    false,
                                                    TagDataContext.TemperatureC,
                                                    false);
            TagCreator.AddTag(roi.ROILevelTemperatureAboveTagId,
                                                    roi.ROILevelTemperatureAboveTagId.ToString(),
                                                    new TimedDouble(roi.MetaData.ROILevelTemperatureAbove, DateTime.Now, false, TagDataContext.TemperatureC),
                                                    new TimedDouble(0.0),
                                                    new TimedDouble(100.0),
                                                    TagAccess.Read,
                                                    TagStatus.DataTag,
                                                    false,
                                                    TagDataContext.TemperatureC);
            TagCreator.AddTag(roi.ROILevelTemperatureBelowTagId,
                                                    roi.ROILevelTemperatureBelowTagId.ToString(),
                                                    new TimedDouble(roi.MetaData.ROILevelTemperatureBelow, DateTime.Now, false, TagDataContext.TemperatureC),
                                                    new TimedDouble(0.0),
                                                    new TimedDouble(100.0),
                                                    TagAccess.Read,
                                                    TagStatus.DataTag,
                                                    false,
                                                    TagDataContext.TemperatureC);
            // Writes go to roi.SetExternalTemperature, the value RunBackgroundUpdate matches
            // against.
            TagCreator.AddTag(roi.ExternalTemperatureTagId,
                                                roi.ExternalTemperatureTagId.ToString(),
                                                new TimedDouble(roi.ExternalTemperature, DateTime.Now, false, TagDataContext.None),
                                                new TimedDouble(0),
                                                new TimedDouble(3000),
                                                TagAccess.ReadWrite,
                                                TagStatus.DataTag, false,
                                                TagDataContext.None,
                                                roi.SetExternalTemperature);
        }

        /// <summary>
        /// Removes exactly the fifteen tags that RegisterRoiTags adds.
        /// </summary>
        private void UnregisterRoiTags(RegionOfInterest roi)
        {
            TagCreator.RemoveTag(roi.MinTagId);
            TagCreator.RemoveTag(roi.MeanTagId);
            TagCreator.RemoveTag(roi.MaxTagId);
            TagCreator.RemoveTag(roi.EmissivityTagId);
            TagCreator.RemoveTag(roi.HighAlarmTagId);
            TagCreator.RemoveTag(roi.HighWarningTagId);
            TagCreator.RemoveTag(roi.LowWarningTagId);
            TagCreator.RemoveTag(roi.LowAlarmTagId);
            TagCreator.RemoveTag(roi.BackgroundTempTagId);
            TagCreator.RemoveTag(roi.RocValueTagId);
            TagCreator.RemoveTag(roi.RocRisingAlarmTagId);
            TagCreator.RemoveTag(roi.RocFallingAlarmTagId);
            TagCreator.RemoveTag(roi.ROILevelTemperatureAboveTagId);
            TagCreator.RemoveTag(roi.ROILevelTemperatureBelowTagId);
            TagCreator.RemoveTag(roi.ExternalTemperatureTagId);
        }

        /// <summary>
        /// Adds four read-only command tags with no write delegate; UnRegisterTcpCommandTags
        /// removes the same four.
        /// </summary>
        private void RegisterTcpCommandTags()
        {
            TagCreator.AddTag(new TagId(TagIdPrefix, "IsPlaying"),
                "Freeze or Restart live image acquisition", false, false, false, TagAccess.Read, null, TagStatus.DataTag,
                false, false, false);
            TagCreator.AddTag(new TagId(TagIdPrefix, "IsVideoRecording"),
                "Start and Stop Recording Images in ERFX file", false, false, false, TagAccess.Read, null, TagStatus.DataTag,
                false, false, false);
            TagCreator.AddTag(new TagId(TagIdPrefix, "IsSaveImage"),
                "Save Image file to disk", false, false, false, TagAccess.Read, null, TagStatus.DataTag, false, false, false);

            // Added SaveImgx Tag since this needed on the native command to save IMGX file to disk.

            TagCreator.AddTag(new TagId(TagIdPrefix, "SaveImgx"),
                               "Save IMGX file to disk", "", "", "", TagAccess.Read, null, TagStatus.DataTag, false, false);


        }

        private void UnRegisterTcpCommandTags()
        {
            TagCreator.RemoveTag(new TagId(TagIdPrefix, "IsPlaying"));
            TagCreator.RemoveTag(new TagId(TagIdPrefix, "IsVideoRecording"));
            TagCreator.RemoveTag(new TagId(TagIdPrefix, "IsSaveImage"));
            TagCreator.RemoveTag(new TagId(TagIdPrefix, "SaveImgx"));
        }

        /// <summary>
        /// Uses only the seconds field and adds 60 when the minute wraps. Last 57 and now 2 gives
        /// 62 - 57 = 5, which closes the window: rate = count / 5. The increment comes after the
        /// reset, so the frame that closes a window is the first one counted in the next.
        /// </summary>
        private void CalculateCapturedFrameRate()
        {   int currentsecond = DateTime.Now.Second;
            int lastsecond = _lastFrameDateTime.Second;

        
            if (currentsecond < lastsecond)
            {
                currentsecond += 60; // 60 seconds in a min.
            }
            if ((currentsecond - lastsecond) >= 5)
            {
                _capturedFrameRate = _currentCapturedFPS / 5.0f;
                _currentCapturedFPS = 0;
                _lastFrameDateTime = DateTime.Now;
            }

            _currentCapturedFPS++;
        }

        /// <summary>
        /// Loop of the tag task. Live tags are published on every pass and configuration tags every
        /// 11th pass, with a 500 ms period measured by the stopwatch. If a pass took 120 ms, the
        /// wait is 380 ms. The wait is on the token's handle, so cancellation ends it at once. An
        /// exception escaping the loop ends the task; only StartUpdateTagTimer starts a new one.
        /// </summary>
        private void UpdateTagThread(CancellationToken cancellationToken)
        {
            try
            {
                Stopwatch stopWatch = new Stopwatch();

                while (true)
                {
              
                    stopWatch.Restart();
                    if (cancellationToken.IsCancellationRequested)
                        break;
                    UpdateLiveTags();
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    if (_updateCount > CONFIG_TAG_UPDATE_RATE)
                    {
                        UpdateConfigurationTags();
                        _updateCount = 0;
                        if (cancellationToken.IsCancellationRequested)
                            break;
                    }

                    _updateCount++;

                    int delay = (int)(500 - stopWatch.ElapsedMilliseconds);
                    if (delay > 0)
                        cancellationToken.WaitHandle.WaitOne(delay);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Device tag thread threw an exception", ex, "UpdateTagThread");
            }
        }

        /// <summary>
        /// Body of the background thread, run about every 5 seconds. Regions in ReferenceRoi mode
        /// copy the mean of their reference region as background. Regions in ExternalTemperature
        /// mode get the emissivity that best matches their external temperature on the current
        /// frame.
        /// </summary>
        private void RunBackgroundUpdate()
        {
            while (_runStreamThreads)
            {
                int bufferId = -1;

                ImageFrame frame = null;

                try
                {
                    if (IsConnected)
                    {
                        // A copy of the region list, so changes during this pass do not affect it.
                        RegionOfInterest[] rois = RoiConfiguration.Rois.ToArray();

                        frame = GetImageFrame();
                        // Locks the published frame's buffers while reading them. A result of -1
                        // means no lock, and the pixel search below is then skipped.
                        bufferId = frame?.LockBuffers() ?? -1;

                        TemperatureCorrection correct = _temperatureCorrection;

                        foreach (RegionOfInterest roi in rois)
                        {
                            if (roi.RoiEmissivityMode == RoiEmissivityMode.ReferenceRoi)
                            {
                                RegionOfInterest refRoi = RoiConfiguration.GetRoiBackgroundReferenceId(roi.RoiBackgroundReferenceId);
                                if (refRoi != null)
                                {
                                    // The reference region's mean in °C from its last processed
                                    // metadata.
                                    roi.BackgroundTemperature = refRoi.MetaData.MeanTempC;
                                }
                            }
                            if (roi.RoiEmissivityMode == RoiEmissivityMode.ExternalTemperature)
                            {
                                if (bufferId != -1 || !UsesLockedBuffers)
                                {
                                    float externalTemp = roi.ExternalTemperature;

                                    // get the raw values from the buffer
                                    ushort[] buffer = frame.FrameData.IntegratedRawValues;

                                    // convert the external temperature to raw
                                    double extTempRaw = TemperatureConverter.ConvertCelsiusToDeciKelvin(externalTemp);
                                    // Both temperatures go through ConvertCelsiusToDeciKelvin, so
                                    // they are in the units used to compare with
                                    // RawToTemperaturedK's result.
                                    double ambRaw = TemperatureConverter.ConvertCelsiusToDeciKelvin(frame.AmbientC);

                                    // find the average of the values in region of interest
                                    int pixelCount = roi.Pixels.Length;
                                    int[] pixels = roi.Pixels;

                                    const float emMin = 0.1f;

                                    const float emMax = 1.0f;

                                    const float emStep = 0.01f;

                                    float bestEm = emMin;

                                    double closestValue = 100000;

                                    ulong value = 0;

                                    for (int i = 0; i < pixelCount; i++)
                                    {
                                        int pixelIndex = pixels[i];
                                        // Indices past the buffer are skipped but still counted in
                                        // the divisor. Values 100, 200 and 300 plus one skipped
                                        // pixel average to 600 / 4 = 150. A region with no pixels
                                        // divides by zero; the exception is logged below.
                                        if (pixelIndex < buffer.Length)
                                            value += buffer[pixelIndex];
                                    }

                                    int pixelAverage = (int)(value / (ulong)pixelCount);

                                    // Regions with background mode not Off use the camera's own
                                    // background mode; otherwise Manual is used.
                                    BackgroundMode bgModeToUse =
                                        (roi.RoiBackgroundMode != RoiBackgroundMode.Off)
                                            ? frame.MetaData.OnCameraBgMode
                                            : BackgroundMode.Manual;

                                    // need to iterate through the possible emissivities
                                    for (float em = emMin; em <= emMax; em += emStep)
                                    {
                                        // Tries emissivities from 0.10 upward in 0.01 steps, about
                                        // 91 candidates. Each converts the same average raw value,
                                        // and the candidate whose result lies closest to the
                                        // external temperature wins.
                                        ushort convRaw = correct.RawToTemperaturedK(pixelAverage, em, extTempRaw, bgModeToUse, ambRaw, 1.0f);

                                        double convMinusExt = Math.Abs(extTempRaw - convRaw);

                                        // The strict comparison keeps the lowest emissivity when
                                        // two candidates tie.
                                        if (convMinusExt < closestValue)
                                        {
                                            bestEm = em;
                                            closestValue = convMinusExt;
                                        }
                                    }

                                    // Only regions in ExternalTemperature mode get an emissivity
                                    // assigned here.
                                    roi.Emissivity = bestEm;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(GetType(), "Error updating background temperature", ex, "RunBackgroundUpdate");
                }
                finally
                {
                    // Releases the lock whether the pass succeeded or not; with bufferId -1 the
                    // call receives -1.
                    frame?.ReleaseLock(bufferId);
                }

                // Waits 5 seconds in 200 ms slices, so a stop request is noticed within about 200
                // ms.
                Stopwatch timer = Stopwatch.StartNew();
                while ((timer.ElapsedMilliseconds < 5000) && (_runStreamThreads))
                {
                    Thread.Sleep(200);
                }
            }

            // Clearing the field is the signal that StopStreaming waits for.
            _backgroundUpdateThread = null;
        }

        /// <summary>
        /// Returns a locked pool frame and its lock id, or -1 with a null frame. On every 31st call
        /// it first disposes frames that are free and were last locked more than 60 s ago. When
        /// more than ten frames have been disposed across all instances, it forces a compacting
        /// collection. Then it creates missing slots, resizes free frames whose size no longer
        /// equals width * height, and locks the first free one.
        /// </summary>
        private int GetFreeImageBuffer(ref ImageFrame imageFrame)
        {
            _framePoolCleanupCounter++;
            // The counter is incremented first and must exceed 30, so the sweep runs on the 31st
            // call after each reset.
            if (_framePoolCleanupCounter > (MAX_FRAME_POOL * MAX_FRAME_POOL + MAX_FRAME_POOL))
            {
                _framePoolCleanupCounter = 0;
                for (int i = 0; i < MAX_FRAME_POOL; i++)
                {
                    if (_framePool[i] != null)
                    {

                        if (_framePool[i].IsAvailable && _framePool[i].GetSecondsSinceLastLock() > 60)
                        {
                            _framePool[i].Dispose();
                            _framePool[i] = null;
                            Interlocked.Increment(ref _framePoolDestroyedCounter);
                        }
                    }
                }

                lock (_gcLock)
                {
                    if (_framePoolDestroyedCounter > CONFIG_TAG_UPDATE_RATE)
                    {
                        _framePoolDestroyedCounter = 0;
                        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                        // A forced, blocking, compacting collection of all generations, which also
                        // compacts the large object heap once.
                        GC.Collect(2, GCCollectionMode.Forced, true, true);
                    }
                }
            }

            for (int i = 0; i < MAX_FRAME_POOL; i++)
            {
                if (_framePool[i] == null)
                {
                    // Slots are created lazily, sized from the current image dimensions.
                    _framePool[i] =
                        new ImageFrame((int)(_imageHeight * _imageWidth));
                }

                if (_framePool[i].IsAvailable)
                {
                    // resize if required
                    if (_framePool[i].BufferSize != _imageHeight * _imageWidth)
                    {
                        _framePool[i]?.Dispose();
                        Interlocked.Increment(ref _framePoolDestroyedCounter);
                        _framePool[i] = new ImageFrame((int)(_imageHeight * _imageWidth));
                    }

                    int bufferId = _framePool[i].LockIfFree();

                    // Only a positive id counts as a successful lock; anything else moves on to
                    // the next slot.
                    if (bufferId > 0)
                    {
                        imageFrame = _framePool[i];
                        return bufferId;
                    }
                }
            }

            imageFrame = null;

            // Only the first five failures of this instance are logged.
            if (_bufferLogCounter < 5)
            {
                ErrorLogService.Warn(GetType(), $"{Name} Unable to get free image buffer", "GetFreeImageBuffer");
                _bufferLogCounter++;
            }

            return -1;
        }

        /// <summary>
        /// Exact, case-sensitive names of the AlarmParameter members; any other string, including
        /// null, maps to Max.
        /// </summary>
        private static AlarmParameter GetParameter(string parameter)
        {
            AlarmParameter alarmParameter = AlarmParameter.Max;

            switch (parameter)
            {
                case nameof(AlarmParameter.Max):
                    alarmParameter = AlarmParameter.Max;
                    break;

                case nameof(AlarmParameter.Mean):
                    alarmParameter = AlarmParameter.Mean;
                    break;

                case nameof(AlarmParameter.Min):
                    alarmParameter = AlarmParameter.Min;
                    break;
            }

            return alarmParameter;
        }
        #endregion

    }
}
