/*
 * Runs a Basler Pylon GigE camera as a thermal imager. ConnectToCamera finds the device by IP
 * address, loads the stored calibration or reads it from the camera's user-data file, configures
 * pixel format, binning and output lines, and builds the temperature LUT. During live streaming,
 * ReadFrame takes each grab result and converts Mono16 or Mono12Packed pixels into scaled 16-bit
 * values using the per-pixel FacLUT and an exposure-derived scaling factor. It also drives auto
 * exposure and frame-rate throttling. The settings object, the open Camera and the scaling and
 * exposure fields are shared by the connect, stream and setter paths, so a connect must precede
 * streaming and exposure changes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Text;
using System.Linq;
using System.Threading;
using Basler.Pylon;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using System.ComponentModel.Composition;
using DalneTec.Tags;

namespace DalneTec.Devices.Eber.Api
{
    /// <summary>
    /// Exported through MEF as a Device, so it is created through the parameterless constructor and
    /// configured afterwards by SetCommsSettings and ConnectToCamera.
    /// </summary>
    [DeviceMetaData(DeviceType = "EberCamera")]
    [Export(typeof(Device))]
    public sealed class EberCamera : CameraBase
    {
        #region Constants
        /// <summary>
        /// Ratio between neighbouring exposure steps. Auto exposure and target-temperature exposure
        /// both move the exposure time in powers of 1.5 of the calibration exposure.
        /// </summary>
        private const double SCALE_FACTOR = 1.5;
        /// <summary>
        /// Upper exposure bound used only to work out _maxScaleFactor in InitBaslerParams.
        /// </summary>
        private const int EXPOSURE_TIME_LIMIT = 33000;
        /// <summary>
        /// Milliseconds used for Camera.Open, and for RetrieveResult unless the settings give an
        /// OverrideTimeout.
        /// </summary>
        private const int DEFAULT_FRAME_RX_TIMEOUT = 1000;
        /// <summary>
        /// Address of the device register that ReadRaw reads each file-access chunk from in
        /// ReadCalibrationData.
        /// </summary>
        private const long FILE_ACCESS_BUFFER_ADDRESS = 0xD0000014;
        #endregion

        #region Private Members
        /// <summary>
        /// Null whenever no device is open. DisconnectFromCamera clears it before closing, so
        /// IsConnected turns false at once.
        /// </summary>
        private Camera _camera;
        private Settings _settings;
        private Cameras _cameraType;
        /// <summary>
        /// Per-pixel gain factors from the calibration, indexed the same way as the output frame.
        /// They are applied only to pixels at or above 30 counts.
        /// </summary>
        private float[] _facLUT;
        /// <summary>
        /// Highest power of SCALE_FACTOR the exposure may reach. The value 16 holds only until
        /// InitBaslerParams recalculates it from the calibration exposure.
        /// </summary>
        private int _maxScaleFactor = 16;
        private double _defaultScalingFactor = 1;
        /// <summary>
        /// Peak raw signal of the last frame. ReadFrame resets it per frame, and AdjustAutoExposure
        /// consumes it.
        /// </summary>
        private ushort _maxFrameSignal;
        /// <summary>
        /// Ring buffer of per-frame peak signals, written at _signalFrameCount % 10 and averaged
        /// once ten frames have been collected.
        /// </summary>
        private int[] _lastTenSignalLevel = new int[10];
        /// <summary>
        /// Last exposure time the device accepted. ReadFrame uses it when a grab result carries no
        /// readable exposure chunk.
        /// </summary>
        private int _exposureTime;
        /// <summary>
        /// Multiplier applied to every pixel. ReadFrame recomputes it on each frame from the
        /// frame's exposure time relative to the calibration exposure.
        /// </summary>
        private double _scalingFactor;
        private int _signalFrameCount = 0;
        private bool _retractedByFaultFlag = false;
        private int _frameRxTimeout = DEFAULT_FRAME_RX_TIMEOUT;
        private int _frameErrorCount = 0;
        private int _frameSuccessCount = 0;
        /// <summary>
        /// Starts above the logging threshold, so the first failed grab is logged immediately.
        /// After that, a failure is logged once every 501 failures.
        /// </summary>
        private int _pylonErrorCount = 500;

        #endregion

        #region Constructors
        /// <summary>
        /// Until InitBaslerParams reads the real size from the device, the image size defaults to
        /// 656x494 and the settings are built from the default camera settings for the Eber type.
        /// </summary>
        public EberCamera()
        {
            _cameraType = Cameras.Eber;
            _settings = new Settings(_cameraType, _cameraSettings);
            _imageWidth = 656;
            _imageHeight = 494;
        }
        #endregion

        #region Public Methods
        public override IEnumerable<SupportedDevice> SupportedDevices =>
                new List<SupportedDevice> {
                    new SupportedDevice( DeviceLevel1Enumerations.DeviceCategory.Imager, "EberCamera", Cameras.Eber.ToString(), Cameras.Eber.ToFriendlyString()),
                    new SupportedDevice( DeviceLevel1Enumerations.DeviceCategory.Imager, "EberCamera", Cameras.Eber_klsvn.ToString(), Cameras.Eber_klsvn.ToFriendlyString()),
                    new SupportedDevice( DeviceLevel1Enumerations.DeviceCategory.Imager, "EberCamera", Cameras.AlsaVio.ToString(), Cameras.AlsaVio.ToFriendlyString())
                };

        public override string TagIdPrefix => _tagIdPrefix;
        public override bool IsConnected => _camera != null && _camera.IsConnected && this._connectionStatus == DeviceLevel1Enumerations.ConnectionStatus.Connected;
        public override void SaveSettings() => _settings.ToFile(SettingsPath, _macAddress);
        public override Cameras GetCameraType() => _cameraType;
        public EberResolution GetResolutionMode() => _settings.ResolutionMode;
        /// <summary>
        /// Changing the mode discards the current ROIs and drops the connection. The next connect
        /// then applies the new binning and size through SetBaslerResolution. Setting the same mode
        /// again does nothing.
        /// </summary>
        public void SetResolutionMode(EberResolution resolution)
        {
            if (resolution != _settings.ResolutionMode)
            {
                this.DeviceConfiguration.RoiConfiguration.ImportRois(null);
                _settings.ResolutionMode = resolution;
                this.Disconnect();
            }
        }
        public override double GetBackgroundTemperature() => Math.Round(_settings.BackgroundTemperatureC, 2);
        public override BackgroundMode GetBackgroundTemperatureMode() => _settings.BackgroundMode;
        /// <summary>
        /// For Eber the whole label is returned. For other types the label holds '|'-separated
        /// entries and calNum picks one, counting from 1: for "A|B", calNum 2 gives "B", while
        /// calNum 3 or 0 falls through and returns "A|B". A blank label gives "".
        /// </summary>
        public override string GetCalibrationLabel(int calNum)
        {
            var calLabel = _settings.Calibration.CalibrationLabel;
            if (string.IsNullOrWhiteSpace(calLabel))
                return "";
            if (_cameraType == Cameras.Eber) return calLabel;
            try
            {
                var parts = calLabel.Split('|');
                var index = calNum - 1;
                if (index >= 0 && index < parts.Length)
                {
                    return parts[index];
                }
            }
            catch
            {
                // ignored
            }

            return calLabel;
        }
        public override DateTime GetCameraCalibrationDate() => _settings.Calibration.CalibrationDate;
        public override string GetCameraMacAddress() => _macAddress;
        public override int[] GetCameraResolution() => new int[] { (int)_imageWidth, (int)_imageHeight };
        /// <summary>
        /// Reads the sensor temperature chosen by TemperatureSelector in InitBaslerParams. Returns
        /// a fixed 35 when not connected, and that value also seeds the LUT if connecting fails
        /// midway.
        /// </summary>
        public override double GetCameraTemperature()
        {
            if (IsConnected)
                return Math.Round(_camera.Parameters[PLCamera.TemperatureAbs].GetValue(), 2);
            else
                return 35;
        }
        /// <summary>
        /// Also caches the calibration range in the base-class fields, so callers that read those
        /// fields rely on this method having been called.
        /// </summary>
        public override double[] GetTemperatureRange()
        {
            var ret = new double[] { _settings.Calibration.MinTempC, _settings.Calibration.MaxTempC };
            _cameraMinTempRangeC = ret[0];
            _cameraMaxTempRangeC = ret[1];
            return ret;
        }
        public override double GetWindowTransmissionFactor() => 1.0;
        public override void SetWindowTransmissionFactor(double transmissionFactor) { }
        public override Type GetCommsType() => typeof(TCPCommsSettings);
        public override string GetDeviceType() => "EberCamera";
        public override string GetDeviceSubType() => this._tcpCommsSettings.DeviceSubType;
        public override double GetEmissivity() => _settings.Emissivity;
        public ExposureMode GetExposureMode() => _settings.ExposureMode;
        public override string GetFirmwareVersion() => _firmwareVersion;
        public override double GetFrameRate()
        {
            if (IsConnected)
                return Math.Round(_camera.Parameters[PLCamera.AcquisitionFrameRateAbs].GetValue(), 2);
            else
                return 0;
        }

        /// <summary>
        /// Pixels below 30 counts are only scaled, without the per-pixel FacLUT factor. The result
        /// is clamped to 0..65535 before the cast to ushort.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected ushort AdjustBrightness(ushort cameraPixel, int pixelIndex)
        {
            if (cameraPixel > _maxFrameSignal)
                _maxFrameSignal = cameraPixel;
            if (cameraPixel < 30)
                return (ushort)Math.Min(cameraPixel * _scalingFactor, ushort.MaxValue);
            else
                return (ushort)Math.Min(cameraPixel * _scalingFactor * _facLUT[pixelIndex], ushort.MaxValue);
        }

        public override int GetThermocoupleStatusDALTATO() => (int)GetThermocoupleStatus();
        public ThermocoupleStatus GetThermocoupleStatus() => _thermocoupleStatus;
        private int GetDigitalInputs()
        {
            if (IsConnected)
                return Convert.ToInt32(_camera.Parameters[PLCamera.LineStatusAll].GetValue());
            return 0;
        }

        public override void SetBackgroundTemperature(double temperature) => _settings.BackgroundTemperatureC = temperature;
        public override void SetBackgroundTemperatureMode(BackgroundMode temperatureMode) => _settings.BackgroundMode = temperatureMode;
        /// <summary>
        /// Only TCP settings are accepted and any other type is ignored. Accepting them forces Use
        /// on, which makes the next ConnectToCamera rediscover the device, and takes the tag prefix
        /// from the user device name.
        /// </summary>
        public override void SetCommsSettings(CommsSettings commsSettings)
        {
            if (commsSettings is TCPCommsSettings tcpCommsSettings)
            {
                this._tcpCommsSettings = tcpCommsSettings;
                this._tcpCommsSettings.Use = true;
                this._tagIdPrefix = commsSettings.UserDeviceName;
            }
        }
        /// <summary>
        /// Values outside 0 to 1.2 are silently ignored, and the stored emissivity is kept.
        /// </summary>
        public override void SetEmissivity(double emissivity)
        {
            if (emissivity >= 0 && emissivity <= 1.2)
                _settings.Emissivity = emissivity;
        }
        /// <summary>
        /// Switching mode restarts the ten-frame signal history and returns the exposure to the
        /// calibration exposure with the default scaling.
        /// </summary>
        public void SetExposureMode(ExposureMode mode)
        {
            _settings.ExposureMode = mode;
            ResetAutoExposure();
        }

        /// <summary>
        /// The value is rounded to whole units before it is sent. _exposureTime changes only if the
        /// device accepts the value, and nothing happens while disconnected.
        /// </summary>
        public void SetExposureTime(double exposureTime)
        {
            if (IsConnected)
            {
                int exposureTimeAsInt = (int)Math.Round(exposureTime);
                if (_camera.Parameters[PLCamera.ExposureTimeRaw].TrySetValue(exposureTimeAsInt))
                {
                    _exposureTime = exposureTimeAsInt;
                    ErrorLogService.Debug(GetType(),
                        $"Exposure time changed to {exposureTimeAsInt}", nameof(SetExposureTime));
                }
            }
        }

        /// <summary>
        /// Rates below 5 are raised to 5. The rate is stored in the settings even when
        /// disconnected, and InitBaslerParams applies it on the next connect. ReadFrame's
        /// throttling relies on this floor.
        /// </summary>
        public override void SetFrameRate(double frameRate)
        {
            if (frameRate < 5)
                frameRate = 5;
            _settings.FrameRate = Math.Round(frameRate, 2);
            this._frameRate = _settings.FrameRate;
            if (IsConnected)
                _camera.Parameters[PLCamera.AcquisitionFrameRateAbs].TrySetValue(frameRate);
        }

        public double GetTargetTemperature() => _settings.MaxTargetTemperatureC;

        /// <summary>
        /// Acts only in AutoExposureManaged mode. Otherwise it just stores the target. Any
        /// exception is logged rather than thrown.
        /// </summary>
        public void SetTargetTemperature(double temperature)
        {
            try
            {
                _settings.MaxTargetTemperatureC = temperature;
                if (_settings.ExposureMode == ExposureMode.AutoExposureManaged)
                {
                    if (_cameraType == Cameras.Eber)
                    {
                        // For Eber, the LUT gives the temperatures at four fixed raw levels. The
                        // target's band then picks an exposure and scaling whose product is always
                        // 1600: 100x16, 200x8, 400x4, 800x2 or 1600x1. A hotter target gets a
                        // shorter exposure.
                        var t800 = _frameLUT.GetTemperatureC(30800);
                        var t400 = _frameLUT.GetTemperatureC(15400);
                        var t200 = _frameLUT.GetTemperatureC(7600);
                        var t100 = _frameLUT.GetTemperatureC(3800);
                        int targetEt = 100;
                        _scalingFactor = _defaultScalingFactor;

                        if (temperature >= t800)
                        {
                            targetEt = 100;
                            _scalingFactor = 16;
                        }
                        else if (temperature >= t400)
                        {
                            targetEt = 200;
                            _scalingFactor = 8;
                        }
                        else if (temperature >= t200)
                        {
                            targetEt = 400;
                            _scalingFactor = 4;
                        }
                        else if (temperature >= (t100))
                        {
                            targetEt = 800;
                            _scalingFactor = 2;
                        }
                        else
                        {
                            targetEt = 1600;
                            _scalingFactor = 1;
                        }

                        SetExposureTime(targetEt);
                    }
                    else if (_frameLUT != null)
                    {
                        // For other types, the number of 1.5x exposure steps is the log base 1.5
                        // of MaxExposureDL divided by the target's raw level, rounded and clamped
                        // to 0.._maxScaleFactor. With MaxExposureDL 4000 and a raw level of 1000,
                        // the ratio 4 gives 3.42, which rounds to 3, so the exposure is 3.375
                        // times the calibration exposure.
                        var binRaw = _frameLUT.GetRawFromTemperature((float)temperature);
                        // A raw level of zero or below would make the logarithm invalid, so the
                        // exposure is left unchanged.
                        if (binRaw > 0)
                        {
                            var powerRequired = (int)Math.Round(Math.Log((double)_settings.Calibration.MaxExposureDL / binRaw) / Math.Log(SCALE_FACTOR));
                            if (powerRequired < 0)
                                powerRequired = 0;
                            if (powerRequired > _maxScaleFactor)
                                powerRequired = _maxScaleFactor;
                            var requiredExposureTime = Math.Pow(SCALE_FACTOR, powerRequired) * _settings.Calibration.ExposureTime;
                            SetExposureTime(requiredExposureTime);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error settings manual exposure time", ex, nameof(SetTargetTemperature));
            }
        }
        private void SetThermocoupleStatus(ThermocoupleStatus status) => _thermocoupleStatus = status;
        public override void SetIPAddress(bool isDhcp, IPAddress ipAddress, IPAddress subnetMask) => SetIPAddressToCamera(isDhcp, ipAddress, subnetMask);
        public override string Tunnel(string password, string command) => "";
        #endregion

        #region Public Methods
        /// <summary>
        /// Stops the tag timer before the base class removes the tags, so no timer update runs
        /// against tags that are being removed.
        /// </summary>
        public override void DeregisterAllTags()
        {
            this.StopUpdateTagTimer();
            base.DeregisterAllTags();
        }
        #endregion

        #region Protected Methods

        #region Connection

        /// <summary>
        /// Steps must stay in this order. Camera type and settings come from the discovery info,
        /// then the device is opened, then calibration is loaded and checked, then Basler
        /// parameters are set (which fixes the image size), then the temperature LUT is built with
        /// that size, and only then is exposure set from the LUT. Any exception disconnects and
        /// marks the configuration as erroneous.
        /// </summary>
        protected override void ConnectToCamera()
        {
            try
            {
                this.UpdateTagsAfterDisconnection();
                _retractedByFaultFlag = false;
                if (_tcpCommsSettings is null)
                {
                    return;
                }
                // Rediscovery runs when the comms settings are flagged for use or no camera exists
                // yet. Otherwise only the camera temperature is refreshed.
                if (_tcpCommsSettings.Use || _camera is null)
                {
                    using var ci = EberDiscovery.Instance.GetCameraInfo(_tcpCommsSettings.DeviceIPAddress.ToString());
                    if (ci is null)
                    {
                        this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.ErrorInConfiguration;
                        return;
                    }
                    this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.NotConnected;
                    _macAddress = ci.GetValueOrDefault(CameraInfoKey.DeviceMacAddress, "");
                    // A missing model name falls back to "scA640-74gm". Models starting with "sc"
                    // are treated as Eber and all others as AlsaVio.
                    var model = ci.GetValueOrDefault(CameraInfoKey.ModelName, "scA640-74gm");
                    var userName = ci.GetValueOrDefault(CameraInfoKey.UserDefinedName, string.Empty);
                    ci.GetValueOrDefault(CameraInfoKey.SerialNumber, string.Empty);

                    this._cameraType = model.StartsWith("sc") ? Cameras.Eber: Cameras.AlsaVio;
                    // Settings are read from file only once per instance, keyed by MAC address.
                    // The default settings for the detected type serve as the fallback.
                    if (this._isDefaultSettings)                
                    {
                        _settings = Settings.FromFile(
                            SettingsPath,
                            _macAddress,
                            new Settings(_cameraType, _cameraSettings));
                        this._isDefaultSettings = false;
                        this._cameraSettings = _settings.CameraSettings;
                    }

                    // Any previous camera is disposed before a new one is opened, so two Camera
                    // objects never hold the same device.
                    _camera?.Dispose();
                    _camera = new Camera(ci);
                    _camera.ConnectionLost += OnConnectionLost;
                    if (!_camera.Open(DEFAULT_FRAME_RX_TIMEOUT, TimeoutHandling.Return))
                    {
                        this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.ErrorInConfiguration;
                        return;
                    }
                    // Automatic packet sizing is on only when no MTU override is configured.
                    _camera.Parameters[PLStream.AutoPacketSize].SetValue(_settings.OverrideMtu == 0);
                    _frameRxTimeout = _settings.OverrideTimeout == 0 ? DEFAULT_FRAME_RX_TIMEOUT : _settings.OverrideTimeout;


                    // If the local calibration cannot be loaded, or its date does not match the
                    // date stored in the instrument, the whole user-data file is read from the
                    // device and parsed. It is then saved and written to the settings file.
                    if (!_settings.TryLoadCalibration(userName, SettingsPath, _macAddress) ||
                        !ValidateCalDateFromInstrument(_settings.Calibration.CalibrationDate)
                    )
                    {
                        this.TagCreator?.UpdateTag(new TagId(TagIdPrefix, nameof(DeviceLevel1Enumerations.ConnectionStatus)), _connectionStatus.ToString());

                        // load calibration from device nvm
                        var calData = ReadCalibrationData(-1);
                        _settings.ReadCalibration(calData, _settings.ResolutionMode);

                        // save calibration, update new settings into DB and save to settings
                        _settings.SaveCalibration(userName, calData, SettingsPath, _macAddress);

                        _settings.ToFile(SettingsPath, _macAddress);
                    }
                    // The camera type is taken again from the settings after calibration. This can
                    // change it from the model-based guess made earlier, for example to
                    // Eber_klsvn.
                    _cameraType = _settings.CameraType;
                    this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connected;
                    InitBaslerParams();
                    InitTemperatureCorrection();
                    if (_settings.ExposureMode == ExposureMode.AutoExposureManaged)
                        SetTargetTemperature(_settings.MaxTargetTemperatureC);
                    else SetExposureTime(_settings.Calibration.ExposureTime);
                    // Lens undistortion is set up only for AlsaVio cameras whose calibration has
                    // the thermocouple alarm. It uses the first correction entry and the first
                    // element of the second.
                    if (this._cameraType == Cameras.AlsaVio && _settings.Calibration.HasThermocoupleAlarm)
                    {
                        this.InitLensUndistort(_settings.Calibration.LensCorrectionData[0], _settings.Calibration.LensCorrectionData[1][0],
                            DeviceCameraLevel2Enumerations.UndistortZoomModes.UndistortAndZoom);
                    }
                }
                this._cameraTemperatureC = GetCameraTemperature();

            }
            catch (Exception ex)
            {
                this.DisconnectFromCamera();
                this._connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.ErrorInConfiguration;
                ErrorLogService.Error(GetType(), "Error on connect", ex, nameof(ConnectToCamera));
            }
        }

      
        /// <summary>
        /// Check if the calibration date from the camera NVM matches the current device cal
        /// </summary>
        /// <returns></returns>
        private bool ValidateCalDateFromInstrument(DateTime calDate)
        {
            // Only AlsaVio and Eber_klsvn store a calibration date in the instrument. Other types
            // always pass.
            if (_settings.CameraType != Cameras.AlsaVio && _settings.CameraType != Cameras.Eber_klsvn)
            {
                return true;
            }

            // Only the first 1024 bytes of the user-data file are read, and searched for the ASCII
            // marker "DBK".
            var calData = ReadCalibrationData(1024);
            var calFileHeaderStartIndex = 0;
            var calFileHeaderStart = Encoding.ASCII.GetBytes("DBK");
            for (var i = 0; i < calData.Length - 4; i++)
            {
                var isHdrFound = true;
                for (var j = 0; j < calFileHeaderStart.Length; j++)
                {
                    isHdrFound &= calFileHeaderStart[j] == calData[i + j];
                }

                if (isHdrFound)
                {
                    calFileHeaderStartIndex = i;
                    break;
                }
            }

            // The index stays 0 when there is no match, so a marker at offset 0 is treated the
            // same as no marker and the check fails.
            if (calFileHeaderStartIndex < 1)
            {
                return false;
            }
            // The first two marker bytes are blanked before the buffer goes to the parser.
            calData[calFileHeaderStartIndex] = 0;
            calData[calFileHeaderStartIndex + 1] = 0;

            var nir2KParser = new NIR2KCalibrationDataParser();
            nir2KParser.ParseNir2KCalibrationData(calData);
            var instrumentCalDate = nir2KParser.CalibrationDate;
            // The comparison covers year through minute only, so calibration times that differ
            // only in seconds still match.
            return calDate.Year == instrumentCalDate.Year
                   & calDate.Month == instrumentCalDate.Month
                   & calDate.Day == instrumentCalDate.Day
                   & calDate.Hour == instrumentCalDate.Hour
                   & calDate.Minute == instrumentCalDate.Minute;
        }
        /// <summary>
        /// Eber gets Mono16, the calibration gain, fixed packet size and delay, no chunk data and a
        /// default scaling of 16. Other types get Mono12Packed, a configurable inter-packet delay,
        /// an optional MTU override, a 3 s heartbeat and the exposure-time chunk, so each frame
        /// reports its own exposure.
        /// </summary>
        private void InitBaslerParams()
        {
            if (_cameraType == Cameras.Eber)
            {
                _camera.Parameters[PLCamera.TemperatureSelector].TrySetValue(PLCamera.TemperatureSelector.Sensorboard);
                _camera.Parameters[PLCamera.PixelFormat].TrySetValue(PLCamera.PixelFormat.Mono16);
                _camera.Parameters[PLCamera.GainRaw].TrySetValue(_settings.Calibration.Gain, IntegerValueCorrection.Nearest);
                _camera.Parameters[PLCamera.GevSCPSPacketSize].TrySetValue(1500, IntegerValueCorrection.Nearest);
                _camera.Parameters[PLCamera.GevSCPD].TrySetValue(7000, IntegerValueCorrection.Nearest);
                _camera.Parameters[PLCamera.ChunkModeActive].TrySetValue(false);
                _defaultScalingFactor = 16;
            }
            else
            {
                _camera.Parameters[PLCamera.TemperatureSelector].TrySetValue(PLCamera.TemperatureSelector.Coreboard);
                _camera.Parameters[PLCamera.PixelFormat].TrySetValue(PLCamera.PixelFormat.Mono12Packed);
                _camera.Parameters[PLStream.AutoPacketSize].TrySetValue(_settings.OverrideMtu == 0);
                int mtu = _settings.OverrideInterPacketDelay == 0 ? 400 : _settings.OverrideInterPacketDelay;
                _camera.Parameters[PLCamera.GevSCPD].TrySetValue(mtu, IntegerValueCorrection.Nearest);
                _camera.Parameters[PLCamera.ChunkModeActive].TrySetValue(true);
                _camera.Parameters[PLCamera.ChunkSelector].TrySetValue(PLCamera.ChunkSelector.ExposureTime);
                _camera.Parameters[PLCamera.ChunkEnable].TrySetValue(true);
                _camera.Parameters[PLCamera.GevHeartbeatTimeout].TrySetValue(3_000);
                if (_settings.OverrideMtu != 0)
                {
                    _camera.Parameters[PLCamera.GevSCPSPacketSize].TrySetValue(_settings.OverrideMtu);
                }

                _defaultScalingFactor = 1;
            }
            // Continuous acquisition with the frame-rate limit enabled, so AcquisitionFrameRateAbs
            // controls the rate SetFrameRate adjusts.
            _camera.Parameters[PLCamera.AcquisitionMode].TrySetValue(PLCamera.AcquisitionMode.Continuous);
            _camera.Parameters[PLCamera.AcquisitionFrameRateEnable].TrySetValue(true);
            _camera.Parameters[PLCamera.AcquisitionFrameRateAbs].TrySetValue(_settings.FrameRate, FloatValueCorrection.Nearest);

            _camera.Parameters[PLCamera.GainAuto].TrySetValue(PLCamera.GainAuto.Off);
            // LineSelector must be set before LineMode, LineSource and LineFormat, because those
            // apply to the selected line. Out1 and Out2 each get the same opto-coupled user-output
            // setup.
            _camera.Parameters[PLCamera.LineSelector].TrySetValue(PLCamera.LineSelector.Out1);
            _camera.Parameters[PLCamera.LineMode].TrySetValue(PLCamera.LineMode.Output);
            _camera.Parameters[PLCamera.LineSource].TrySetValue(PLCamera.LineSource.UserOutput);
            _camera.Parameters[PLCamera.LineFormat].TrySetValue(PLCamera.LineFormat.OptoCoupled);

            _camera.Parameters[PLCamera.LineSelector].TrySetValue(PLCamera.LineSelector.Out2);
            _camera.Parameters[PLCamera.LineMode].TrySetValue(PLCamera.LineMode.Output);
            _camera.Parameters[PLCamera.LineSource].TrySetValue(PLCamera.LineSource.UserOutput);
            _camera.Parameters[PLCamera.LineFormat].TrySetValue(PLCamera.LineFormat.OptoCoupled);

            SetBaslerResolution();
            if (_settings.Calibration.IsImageReversed)
            {
                _camera.Parameters[PLCamera.ReverseX].TrySetValue(true);
                _camera.Parameters[PLCamera.ReverseY].TrySetValue(true);
            }
            // Number of 1.5x steps before the exposure passes EXPOSURE_TIME_LIMIT. A calibration
            // exposure of 100 gives 330, then 5.80 / 0.405 = 14.3, which truncates to 14. A
            // calibration exposure of zero is not guarded.
            _maxScaleFactor = (int)(Math.Log(EXPOSURE_TIME_LIMIT / _settings.Calibration.ExposureTime) / Math.Log(SCALE_FACTOR));
            _firmwareVersion = _camera.Parameters[PLCamera.DeviceFirmwareVersion].GetValue();
            // Width, height and frame rate are read back from the device, because the Nearest
            // corrections can leave values other than those requested. The frame buffers and LUT
            // depend on these values.
            _imageWidth = _camera.Parameters[PLCamera.Width].GetValue();
            _imageHeight = _camera.Parameters[PLCamera.Height].GetValue();
            _frameRate = _camera.Parameters[PLCamera.AcquisitionFrameRateAbs].GetValue();
        }
        /// <summary>
        /// Calibration offsets are divided by the binning factor so they address the same sensor
        /// area in binned pixels. For example, an X offset of 300 becomes 100 under 3x3 binning.
        /// </summary>
        private void SetBaslerResolution()
        {
            switch (_settings.ResolutionMode)
            {
                case EberResolution.Resolution656x492:
                    // With a 30 field of view, 656x492 is taken unbinned from the sensor. Any
                    // other field of view reaches the same size by 3x3 average binning.
                    if (_settings.Calibration.Fov == "30")
                    {
                        _camera.Parameters[PLCamera.BinningHorizontal].TrySetValue(1, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.BinningVertical].TrySetValue(1, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.Width].TrySetValue(656, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.Height].TrySetValue(492, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.OffsetX].TrySetValue(_settings.Calibration.XDataOffset, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.OffsetY].TrySetValue(_settings.Calibration.YDataOffset, IntegerValueCorrection.Nearest);
                    }
                    else
                    {
                        _camera.Parameters[PLCamera.BinningHorizontal].TrySetValue(3, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.BinningVertical].TrySetValue(3, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.Width].TrySetValue(656, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.Height].TrySetValue(492, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.BinningHorizontalMode].TrySetValue(PLCamera.BinningHorizontalMode.Average);
                        _camera.Parameters[PLCamera.BinningVerticalMode].TrySetValue(PLCamera.BinningVerticalMode.Average);
                        _camera.Parameters[PLCamera.OffsetX].TrySetValue(_settings.Calibration.XDataOffset / 3, IntegerValueCorrection.Nearest);
                        _camera.Parameters[PLCamera.OffsetY].TrySetValue(_settings.Calibration.YDataOffset / 3, IntegerValueCorrection.Nearest);
                    }
                    break;
                case EberResolution.Resolution984x738:
                    _camera.Parameters[PLCamera.BinningHorizontal].TrySetValue(2, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.BinningVertical].TrySetValue(2, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.Width].TrySetValue(984, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.Height].TrySetValue(738, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.BinningHorizontalMode].TrySetValue(PLCamera.BinningHorizontalMode.Average);
                    _camera.Parameters[PLCamera.BinningVerticalMode].TrySetValue(PLCamera.BinningVerticalMode.Average);
                    _camera.Parameters[PLCamera.OffsetX].TrySetValue(_settings.Calibration.XDataOffset / 2, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.OffsetY].TrySetValue(_settings.Calibration.YDataOffset / 2, IntegerValueCorrection.Nearest);
                    break;
                case EberResolution.Resolution1968x1476:
                    _camera.Parameters[PLCamera.BinningHorizontal].TrySetValue(1, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.BinningVertical].TrySetValue(1, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.Width].TrySetValue(1968, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.Height].TrySetValue(1476, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.OffsetX].TrySetValue(_settings.Calibration.XDataOffset, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.OffsetY].TrySetValue(_settings.Calibration.YDataOffset, IntegerValueCorrection.Nearest);
                    break;
                default:
                    _camera.Parameters[PLCamera.Width].TrySetValue(656, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.Height].TrySetValue(494, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.BinningHorizontal].TrySetValue(0, IntegerValueCorrection.Nearest);
                    _camera.Parameters[PLCamera.BinningVertical].TrySetValue(0, IntegerValueCorrection.Nearest);
                    break;
            }
        }
        /// <summary>
        /// The field is cleared first, so IsConnected and other callers see no camera while
        /// shutdown runs. The grabber is polled every 100 ms, stopped again after five retries, and
        /// abandoned after about 1.1 s. Errors are logged, not thrown.
        /// </summary>
        protected override void DisconnectFromCamera()
        {
            try
            {
                var camera = _camera;
                if (camera is null) return;
                _camera = null;
                camera.ConnectionLost -= OnConnectionLost;

                var retries = 0;
                camera.StreamGrabber?.Stop();
                while (camera.StreamGrabber?.IsGrabbing is true)
                {
                    if (retries > 5)
                    {
                        camera.StreamGrabber.Stop();
                    }

                    if (retries > 10)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                    retries++;
                }

                camera.Close();
                camera.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error on disconnect", ex, nameof(DisconnectFromCamera));
            }
        }

        /// <summary>
        /// LatestImages keeps only the newest frames, and the user-provided grab loop means frames
        /// arrive only when ReadFrame calls RetrieveResult.
        /// </summary>
        protected override void OnStartRunLiveStream()
        {
            _camera.StreamGrabber.Start(GrabStrategy.LatestImages, GrabLoop.ProvidedByUser);
        }

        protected override void OnStopRunLiveStream()
        {
            _camera?.StreamGrabber?.Stop();
        }

        /// <summary>
        /// Returns false on timeout, on an undersized Mono16 buffer, or on a failed grab. The
        /// scaling factor is recomputed per frame from the frame's exposure, and auto exposure runs
        /// only after a successful frame.
        /// </summary>
        protected override unsafe bool ReadFrame(ImageFrame frame)
        {
            using var result = _camera.StreamGrabber.RetrieveResult(_frameRxTimeout, TimeoutHandling.Return);
            if (result is null)
            {
                // Timeout
                return false;
            }

            // The last accepted exposure time is the fallback when the grab result has no readable
            // exposure chunk. Chunks are disabled for Eber, so Eber always uses the fallback.
            double frameET = _exposureTime;
            if (result.GrabSucceeded)
            {
                if (result.ChunkData[PLChunkData.ChunkExposureTime].IsReadable)
                {
                    frameET = result.ChunkData[PLChunkData.ChunkExposureTime].GetValue();
                }
                AdjustScalingFactor(frameET, _settings.Calibration.ExposureTime);
                var imgBuff = result.PixelData as byte[];
                var ffcData = frame.FrameData.RawValues;
                _maxFrameSignal = 0;
                if (result.PixelTypeValue == PixelType.Mono12packed)
                {
                    UnpackMono12Packed(ref imgBuff, ref ffcData);
                }
                else
                {
                    long length = _imageWidth * _imageHeight;
                    // Each Mono16 pixel needs two bytes. A buffer shorter than width x height x 2
                    // rejects the frame rather than reading past its end.
                    if (length * 2 > imgBuff.Length) return false;
                    fixed(byte* rawDataPtr = imgBuff)
                    {
                        var pixelData = (ushort*)rawDataPtr;
                        for (var i = 0; i < length; i++)
                            ffcData[i] = AdjustBrightness(pixelData[i], i);
                    }
                }
                _frameSuccessCount++;
                if (_settings.ExposureMode == ExposureMode.AutoExposure)
                    AdjustAutoExposure(frameET, _settings.Calibration.ExposureTime, _maxFrameSignal);
            }
            else
            {
                _pylonErrorCount++;
                if (_pylonErrorCount > 500)
                {
                    ErrorLogService.Error(GetType(), $"{result.ErrorDescription}. Error code: {result.ErrorCode}", nameof(ReadFrame));
                    _pylonErrorCount = 0;
                }
                // Only failures with this specific error code count toward throttling. Other
                // failures are only counted for logging.
                if (result.ErrorCode == -520093676)
                    _frameErrorCount++;
            }

            // Too many missed frames, slow camera down. This assumes network card is too slow to cope with the current frame rate
            if (_frameSuccessCount + _frameErrorCount > 30)
            {
                if (_frameErrorCount > 10)
                {
                    SetFrameRate(_settings.FrameRate - 2);
                    ErrorLogService.Error(GetType(), "Network card is too slow reduce frame rate by 2 until it is able to cope",
                        nameof(ReadFrame));
                }
                _frameErrorCount = 0;
                _frameSuccessCount = 0;
            }

            return result.GrabSucceeded;
        }


        /// <summary>
        /// The thermocouple status is refreshed from the digital inputs before the base class
        /// publishes the live tags. Emergency takes priority over deployed, and neither gives
        /// Retracted.
        /// </summary>
        protected override void UpdateLiveTags()
        {
            if (_settings.Calibration.HasThermocoupleAlarm)
            {
                var (isDeployed, isEmergency, isRabFault) = this.ReadThermocoupleStatus(this.GetDigitalInputs());
                if (isEmergency)
                    this.SetThermocoupleStatus(ThermocoupleStatus.ProtectionMode);
                else if (isDeployed)
                    this.SetThermocoupleStatus(ThermocoupleStatus.Deployed);
                else
                    this.SetThermocoupleStatus(ThermocoupleStatus.Retracted);
                _retractedByFaultFlag = isRabFault;
            }
            else
                this.SetThermocoupleStatus(ThermocoupleStatus.NoAlarmPresent);
            base.UpdateLiveTags();
        }

        public override bool GetIsRetractedByFault()
        {
            return _retractedByFaultFlag;
        }


        #endregion

        #region Protected Methods

        /// <summary>
        /// The alarm calibration flag turns on both the alarm and the retractable-thermocouple
        /// features together.
        /// </summary>
        protected override CameraFeatureFlags GetCameraFeatures()
        {
            CameraFeatureFlags features = default;
            if (_settings.Calibration.HasThermocoupleAlarm)
            {
                features |= CameraFeatureFlags.HasThermocoupleAlarm;
                features |= CameraFeatureFlags.HasRetractableThermocouple;
            }
            return features;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// For Eber, bit 1 of the input word reports deployed, bit 0 reports emergency, and fault
        /// is always false. For other types, bits 0 and 2 are combined: 5 means emergency, 1 means
        /// deployed, 4 means fault (reported as Retracted), and 0 means all false.
        /// </summary>
        private (bool isDeployed, bool isEmergency, bool isRabFault) ReadThermocoupleStatus(int inputs)
        {
            if (_cameraType == Cameras.Eber)
            {
                var isDeployed = (byte)(inputs & 1);

                return ((byte)(inputs >> 1 & 1) == 1, isDeployed == 1, false);
            }

            var isDeployedBit = ((inputs & 1) != 0);
            var isEmergencyBit = ((inputs & 4) != 0);

            var isRabFault = isEmergencyBit & !isDeployedBit;
            var isEmergencyS = isEmergencyBit & isDeployedBit;
            var isDeployedS = isDeployedBit & !isEmergencyBit;
            return (isDeployedS, isEmergencyS, isRabFault);
        }

        /// <summary>
        /// Needs the final image size from InitBaslerParams. Rebuilds the correction, copies the
        /// FacLUT, creates the frame LUT from emissivity, background and the current camera
        /// temperature, and copies it into the shared LUT buffer.
        /// </summary>
        private void InitTemperatureCorrection()
        {
            _temperatureCorrection = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(
                _cameraType,
                this.GetCalibrationLabel(1),
                this.GetCalibrationLabel(2),
                (int)_imageWidth,
                (int)_imageHeight
            );

            _temperatureCorrection.SetRawInputModifiers(1, 1, false, 0);
            _facLUT = _settings.Calibration.FacLUT;
            _frameLUT = new TemperatureLUT(
                _temperatureCorrection,
                _settings.Emissivity,
                _settings.BackgroundTemperatureC,
                _settings.BackgroundMode,
                GetCameraTemperature()
            );
            _frameLUT.CopyLut(ref _lutBuffer);
        }

        private void ResetAutoExposure()
        {
            _signalFrameCount = 0;
            _scalingFactor = _defaultScalingFactor;
            SetExposureTime(_settings.Calibration.ExposureTime);
        }
        /// <summary>
        /// The default scaling is divided by the exposure ratio, so longer exposures are scaled
        /// back to calibration-equivalent counts. With a default of 1, a calibration exposure of
        /// 100 and a frame exposure of 150, the factor is 0.667.
        /// </summary>
        private void AdjustScalingFactor(double cameraExposureTime, double calExposureTime)
        {
            var p = cameraExposureTime / calExposureTime;
            _scalingFactor = _defaultScalingFactor / p;
        }
        /// <summary>
        /// Acts once every ten frames on their average peak. Above 4000, the exposure shrinks by
        /// 1.5 unless it is already at or below calibration. Below 1900, it grows by 1.5 while the
        /// ratio is within _maxScaleFactor. For example, with calibration 100 and frame 225, a
        /// bright average sets 150.
        /// </summary>
        private void AdjustAutoExposure(double cameraExposureTime, double calExposureTime, ushort maxSignal)
        {
            _lastTenSignalLevel[_signalFrameCount % 10] = maxSignal;
            _signalFrameCount++;
            if (_signalFrameCount >= 10)
            {
                var avgSignalLevel = _lastTenSignalLevel.Average();
                ErrorLogService.Debug(GetType(), $"Average signal level: {avgSignalLevel}", nameof(AdjustAutoExposure));
                var power = cameraExposureTime / calExposureTime;
                if (avgSignalLevel > 4000 && power > 1)
                {
                    power /= SCALE_FACTOR;
                    var t = calExposureTime * power;
                    SetExposureTime(t);
                }
                else if (avgSignalLevel < 1900 && power <= _maxScaleFactor)
                {
                    power *= SCALE_FACTOR;
                    var t = calExposureTime * power;
                    SetExposureTime(t);
                }
                _signalFrameCount = 0;
            }
        }

        protected override IEnumerable<CommsSettings> Discovery()
        {
            return EberDiscovery.Instance.DiscoverDevices();
        }

        /// <summary>
        /// Each iteration takes 12 packed bytes (eight 12-bit pixels in pairs of 3 bytes) and
        /// writes 8 output pixels. It applies the same rule as AdjustBrightness: values under 30
        /// are only scaled, the rest are also multiplied by their FacLUT entry, and results
        /// saturate to 0..65535.
        /// </summary>
        private unsafe void UnpackMono12Packed(ref byte[] packed, ref ushort[] imageFrame)
        {
            fixed (byte* pMono12Packed = packed)
            fixed (ushort* pOutputU12 = imageFrame)
            fixed (float* fac = _facLUT)
            {
                var shuffled = Vector128.Create(
                    (byte)1, (byte)0, (byte)1, (byte)2,
                    (byte)4, (byte)3, (byte)4, (byte)5,
                    (byte)7, (byte)6, (byte)7, (byte)8,
                    (byte)10, (byte)9, (byte)10, (byte)11
                );
                var unpack_mask = Vector128.Create((ushort)0xff00, (ushort)0xfff0,
                    (ushort)0xff00, (ushort)0xfff0,
                    (ushort)0xff00, (ushort)0xfff0,
                    (ushort)0xff00, (ushort)0xfff0);

                var unpack_unshift0 = Vector128.Create((ushort)0x00f0, (ushort)0x0000,
                    (ushort)0x00f0, (ushort)0x0000,
                    (ushort)0x00f0, (ushort)0x0000,
                    (ushort)0x00f0, (ushort)0x0000);

                var maxU12 = Vector128.Create((ushort)0);

                var scale = Vector128.Create((float)_scalingFactor);
                var iterations = imageFrame.Length / 8;
                var y = pMono12Packed;
                var dst = pOutputU12;
                var facPtr = fac;
                for (var i = 0; i < iterations; i++, y += 12, dst += 8, facPtr += 8)
                {
                    var x = Sse2.LoadVector128(y);

                    // The shuffle places each pixel's bytes into its own 16-bit lane. The shift
                    // and masks then merge the shared nibble, and the final right shift by 4
                    // leaves the 12-bit value.
                    var shufl = Ssse3.Shuffle(x, shuffled).AsUInt16();

                    var t = Sse2.ShiftLeftLogical(shufl, 4);
                    shufl = Sse2.And(unpack_mask, shufl);
                    t = Sse2.And(t, unpack_unshift0);
                    shufl = Sse2.Or(shufl, t);
                    var outVec = Sse2.ShiftRightLogical(shufl, 4);
                    maxU12 = Sse41.Max(maxU12, outVec);

                    // The eight values are widened to two groups of four 32-bit floats. Low lanes
                    // pair with facPtr and high lanes with facPtr + 4, keeping the pixel order.
                    var upperO0 = Sse2.UnpackHigh(outVec, Vector128<ushort>.Zero).AsInt32();
                    var lowerO0 = Sse2.UnpackLow(outVec, Vector128<ushort>.Zero).AsInt32();

                    var xUi4 = Sse2.ConvertToVector128Single(upperO0);
                    var xLi4 = Sse2.ConvertToVector128Single(lowerO0);

                    var factX = Sse.LoadVector128(facPtr);
                    var factY = Sse.LoadVector128(facPtr + 4);
                    var limit = Vector128.Create(30f);
                    var bUi = Sse.CompareLessThan(xUi4, limit);
                    var bLi = Sse.CompareLessThan(xLi4, limit);
                    xUi4 = Sse.Multiply(xUi4, scale);
                    var xLi5 = Sse.Multiply(xLi4, scale);
                    var one = Vector128.Create(1f);
                    // In lanes under 30, the blend replaces the factor with 1, so only the scale
                    // is applied to them.
                    factY = Sse41.BlendVariable(factY, one, bUi);
                    factX = Sse41.BlendVariable(factX, one, bLi);

                    xUi4 = Sse.Multiply(xUi4, factY);
                    var xLi6 = Sse.Multiply(xLi5, factX);

                    upperO0 = Sse2.ConvertToVector128Int32(xUi4);
                    // Packing the low half first restores the original pixel order. The unsigned
                    // saturation caps values at 0..65535.
                    outVec = Sse41.PackUnsignedSaturate(Sse2.ConvertToVector128Int32(xLi6), upperO0);

                    Sse2.Store(dst, outVec);

                }

                // _maxFrameSignal becomes the mean of the eight per-lane maxima, which can be
                // lower than the true frame peak used on the Mono16 path.
                var maxFrameSignal = 0;
                for (var j = 0; j < 8; j++)
                {
                    maxFrameSignal += maxU12.GetElement(j);
                }

                maxFrameSignal /= 8;
                _maxFrameSignal = (ushort)maxFrameSignal;
            }
        }

        /// <summary>
        /// Does nothing when disconnected. The comms settings are updated only if every device
        /// write succeeded, and errors are logged.
        /// </summary>
        private void SetIPAddressToCamera(bool isDhcp, IPAddress ipAddress, IPAddress subnetMask)
        {
            if (IsConnected)
            {
                try
                {
                    if (isDhcp)
                        _camera.Parameters[PLCamera.GevCurrentIPConfiguration].SetValue(6); // LLA + DHCP
                    else
                    {
                        // The octets are reversed so that the little-endian BitConverter yields
                        // a.b.c.d as a<<24 | b<<16 | c<<8 | d, the word order the persistent-IP
                        // registers take.
                        var ipAdd = BitConverter.ToUInt32(ipAddress.GetAddressBytes().Reverse().ToArray(), 0);
                        var subnet = BitConverter.ToUInt32(subnetMask.GetAddressBytes().Reverse().ToArray(), 0);
                        _camera.Parameters[PLCamera.GevCurrentIPConfiguration].SetValue(5); // LLA + persistent IP
                        _camera.Parameters[PLCamera.GevPersistentIPAddress].SetValue(ipAdd);
                        _camera.Parameters[PLCamera.GevPersistentSubnetMask].SetValue(subnet);
                    }

                    _tcpCommsSettings.DeviceIPMode = isDhcp ? IPMode.DHCP : IPMode.Manual;
                    _tcpCommsSettings.DeviceIPAddress = ipAddress;
                    _tcpCommsSettings.DeviceSubnetMask = subnetMask;
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(GetType(), "Error setting IP address", ex, nameof(SetIPAddressToCamera));
                }
            }
        }

        /// <summary>
        /// Reads the camera's user-data file in chunks through the Pylon file-access parameters. A
        /// positive maxReadSize replaces the device's file size. Returns an empty array if the
        /// camera is not open or any step fails.
        /// </summary>
        private byte[] ReadCalibrationData(int maxReadSize = -1)
        {
            try
            {
                if (_camera != null && _camera.IsOpen)
                {
                    var rawParam = (IRawParameter)_camera.Parameters["Device"];
                    _camera.Parameters[PLCamera.FileSelector].SetValue(PLCamera.FileSelector.UserData);
                    _camera.Parameters[PLCamera.FileOpenMode].SetValue(PLCamera.FileOpenMode.Read);
                    _camera.Parameters[PLCamera.FileOperationSelector].SetValue(PLCamera.FileOperationSelector.Open);
                    _camera.Parameters[PLCamera.FileOperationExecute].Execute();
                    _camera.Parameters[PLCamera.FileOperationSelector].SetValue(PLCamera.FileOperationSelector.Read);
                    _camera.Parameters[PLCamera.FileAccessOffset].SetValue(0);
                    // Chunk size is the largest FileAccessLength the device allows. With a
                    // 1000-byte file and 256-byte chunks, offsets 0, 256 and 512 are read whole
                    // and the last 232 bytes are read at offset 768.
                    var readLength = (int)_camera.Parameters[PLCamera.FileAccessLength].GetMaximum();
                    var fileSize = _camera.Parameters[PLCamera.FileSize].GetValue();
                    if (maxReadSize > 0)
                    {
                        fileSize = maxReadSize;
                    }
                    _camera.Parameters[PLCamera.FileAccessLength].SetValue(readLength);
                    var calibrationData = new byte[fileSize];
                    var partOfData = new byte[readLength];
                    long offset = 0;
                    var step = 0;
                    var retry = 0;

                    while (offset < fileSize)
                    {
                        _camera.Parameters[PLCamera.FileAccessOffset].SetValue(offset);

                        if (offset + readLength <= fileSize)
                        {
                            // A failed chunk read is retried after 100 ms at the same offset. The
                            // sixth failure rethrows, which ends the read in an empty result.
                            try
                            {
                                _camera.Parameters[PLCamera.FileOperationExecute].Execute();
                                rawParam.ReadRaw(FILE_ACCESS_BUFFER_ADDRESS, ref partOfData, 0, readLength);
                                step++;
                            }
                            catch
                            {
                                retry++;
                                if (retry > 5)
                                {
                                    throw;
                                }
                                Thread.Sleep(100);
                                continue;
                            }
                        }
                        else
                        {
                            // The final partial chunk is read with a shortened access length.
                            // Trailing bytes equal to 7 are then stripped from both arrays, so the
                            // returned data can be shorter than the file size.
                            Array.Resize(ref partOfData, (int)(fileSize - offset));
                            _camera.Parameters[PLCamera.FileAccessLength].SetValue(fileSize - offset);
                            _camera.Parameters[PLCamera.FileOperationExecute].Execute();
                            rawParam.ReadRaw(FILE_ACCESS_BUFFER_ADDRESS, ref partOfData, 0, partOfData.Length);
                            var padCount = 0;
                            for (var i = partOfData.Length - 1; i > 0; i--)
                            {
                                if (partOfData[i] != 7)
                                {
                                    break;
                                }
                                padCount++;
                            }
                            if (padCount > 0)
                            {
                                Array.Resize(ref calibrationData, calibrationData.Length - padCount);
                                Array.Resize(ref partOfData, partOfData.Length - padCount);
                            }

                        }
                        Array.Copy(partOfData, 0, calibrationData, offset, partOfData.Length);
                        offset += readLength;
                    }
                    // The file is closed only on the success path. A failure goes straight to the
                    // catch without closing it.
                    _camera.Parameters[PLCamera.FileOperationSelector].SetValue(PLCamera.FileOperationSelector.Close);
                    _camera.Parameters[PLCamera.FileOperationExecute].Execute();
                    return calibrationData;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Calibration load error", ex, nameof(ReadCalibrationData));
            }
            return new byte[] { };
        }

        #endregion
        #endregion
    }
}
