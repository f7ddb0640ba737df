/*
 * Drives a family of thermal cameras over a TCP text-command link. Each getter or setter either
 * returns cached fields and stored settings, or sends a short mnemonic command through
 * SendCommand, parses the reply, and often branches on the camera model. ConnectToCamera builds a
 * fresh DeviceTcp, and InitializeCamera then reads the version, calibration, labels, MAC address,
 * lens coefficients and LWIR profiles before it builds the temperature correction and lookup
 * table. While streaming, several getters skip the camera and return fields that
 * UpdateMellorTextValues fills from frame text. Settings start as defaults and are replaced from a
 * file, keyed by the MAC address, on the first successful connect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.Delegates;
using DalneTec.Common.EncryptionDecryption;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.InternalData;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.Tags;
using static DalneTec.Devices.Api.Level1.DeviceLevel1Enumerations;
using DeviceCategory = DalneTec.Devices.Api.Level1.DeviceLevel1Enumerations.DeviceCategory;

namespace DalneTec.Devices.Danu.Api
{
    [Export(typeof(Device))]
    [DeviceMetaData(DeviceType = "DanuCamera")]
    public partial class DanuCamera : CameraBase
    {
        /// <summary>
        /// Runs before any connection, so camera type and image size come from a default
        /// ModelVersion. InitializeCamera overwrites them after the VER reply has been read.
        /// </summary>
        public DanuCamera()
        {
            _modelVersion = new ModelVersion();
            _calibration = new DanuCalibrationDataParser(_modelVersion.CameraType);

            _settings = new Settings(_cameraSettings);

            _imageWidth = _modelVersion.Width;
            _imageHeight = _modelVersion.Height;
        }

        /// <summary>
        /// A new list is built on every access, one entry per supported model, each with its enum
        /// name and friendly name.
        /// </summary>
        public override IEnumerable<SupportedDevice> SupportedDevices => new List<SupportedDevice>
        {
            new SupportedDevice(DeviceCategory.Camera, nameof(DanuCamera), Cameras.Moliere.ToString(), Cameras.Moliere.ToFriendlyString()),
            new SupportedDevice(DeviceCategory.Camera, nameof(DanuCamera), Cameras.Mellor.ToString(), Cameras.Mellor.ToFriendlyString()),
            new SupportedDevice(DeviceCategory.Camera, nameof(DanuCamera), Cameras.Doyle.ToString(), Cameras.Doyle.ToFriendlyString()),
            new SupportedDevice(DeviceCategory.Camera, nameof(DanuCamera), Cameras.Richardson.ToString(), Cameras.Richardson.ToFriendlyString()),
            new SupportedDevice(DeviceCategory.Camera, nameof(DanuCamera), Cameras.Kirchoff.ToString(), Cameras.Kirchoff.ToFriendlyString()),
            new SupportedDevice(DeviceCategory.Camera, nameof(DanuCamera), Cameras.Hertz.ToString(), Cameras.Hertz.ToFriendlyString()),
            new SupportedDevice(DeviceCategory.Camera, nameof(DanuCamera), Cameras.Newton.ToString(), Cameras.Newton.ToFriendlyString())
        };

        public override string TagIdPrefix => _tagIdPrefix;

        public override FrameDataType FrameDataType
        {
            get
            {
                // Doyle and Moliere deliver LWIR frames and every other model delivers linear
                // temperature frames. InitializeCamera copies this value into DeviceTcp, so it is
                // only correct once VER has set the model.
                if (_modelVersion.CameraType == Cameras.Doyle || _modelVersion.CameraType == Cameras.Moliere)
                    return FrameDataType.LWIR;
                return FrameDataType.TemperatureLinear;
            }
        }

        public override void RegisterAllTags()
        {
            base.RegisterAllTags();
            // _detAlarmTagId is only assigned in SetCommsSettings, so that method must run before
            // tags are registered.
            TagCreator.AddTag(_detAlarmTagId, "Internal detector alarm", 0, 0, 4, TagAccess.Read, null, TagStatus.DataTag, false, false);
        }

        public override double GetBackgroundTemperature()
        {
            // Reads the locally stored setting in deci-Kelvin, not the camera;
            // GetCameraBasedBackgroundTemperature is the path that queries the device.
            return TemperatureConverter.ConvertDeciKelvinToCelsius(_settings.BackgroundTemperaturedK);
        }

        /// <summary>
        /// Only Mellor and Kirchoff are queried. The RTB reply is an integer in deci-Kelvin and is
        /// returned in Celsius, rounded to two decimals. A failed send or a non-integer reply falls
        /// through to 0, and every other model always returns 0.
        /// </summary>
        public override double GetCameraBasedBackgroundTemperature()
        {
            double bkgrndTemp = 0;

            switch (_modelVersion.CameraType)
            {
                case Cameras.Mellor:
                case Cameras.Kirchoff:
                {
                    if (SendCommand("RTB", out var response))
                    {
                        if (int.TryParse(response, NumberStyles.Any, CultureInfo.InvariantCulture,
                            out var bkgndTempDk))
                        {
                            // Only the background temperature changes here; the other three raw
                            // modifiers are passed back unchanged. The null-conditional skips this
                            // before InitTemperatureCorrection has created the correction.
                            _temperatureCorrection?.SetRawInputModifiers(_temperatureCorrection.RawEmissivity,
                                _temperatureCorrection.RawWindowCorrection,
                                _temperatureCorrection.RawIsBackgroundCorrected,
                                bkgndTempDk);

                            return Math.Round(TemperatureConverter.ConvertDeciKelvinToCelsius(bkgndTempDk, false),
                                2);
                        }

                    }

                    break;
                }
                case Cameras.Doyle:
                case Cameras.Hertz:
                case Cameras.Moliere:
                case Cameras.Richardson:
                case Cameras.Newton:
                default:
                {
                      bkgrndTemp = 0;
                    break;
                }
            }

            return bkgrndTemp;
        }

        public override BackgroundMode GetBackgroundTemperatureMode()
        {
            return _settings.BackgroundMode;
        }

        /// <summary>
        /// Only Mellor and Kirchoff send RIB. A nonzero reply marks the raw correction as
        /// background-corrected, and the integer is cast straight to BackgroundMode, so the
        /// camera's numbering must match the enum's. A failed send, a non-integer reply or any
        /// other model gives BackgroundOff.
        /// </summary>
        public override BackgroundMode GetCameraBasedBackgroundMode()
        {
            string response;
            var camType = _modelVersion.CameraType;
            switch (camType)
            {
                case Cameras.Mellor:
                case Cameras.Kirchoff:
                    {
                        if (SendCommand("RIB", out response) && int.TryParse(response, out var isBackgroundCorrected))
                        {
                            _temperatureCorrection?.SetRawInputModifiers(_temperatureCorrection.RawEmissivity,
                                _temperatureCorrection.RawWindowCorrection,
                                isBackgroundCorrected != 0,
                                _temperatureCorrection.RawBackgroundTemperaturedK);
                            return (BackgroundMode)isBackgroundCorrected;
                        }

                        break;
                    }
                case Cameras.Doyle:
                case Cameras.Hertz:
                case Cameras.Moliere:
                case Cameras.Richardson:
                case Cameras.Newton:
                default:
                    {
                        return BackgroundMode.BackgroundOff;
                    }
            }

            return BackgroundMode.BackgroundOff;
        }

        /// <summary>
        /// Labels come from the RCL replies parsed during InitializeCamera. Only 1 and 2 are valid,
        /// and any other number gives an empty string.
        /// </summary>
        public override string GetCalibrationLabel(int calNum)
        {
            switch (calNum)
            {
                case 1:
                    return _calibration.CalibrationLabel1;
                case 2:
                    return _calibration.CalibrationLabel2;
                default:
                    return string.Empty;
            }
        }

        public override DateTime GetCameraCalibrationDate()
        {
            return _modelVersion.CalibrationDate;
        }

        public override string GetCameraMacAddress()
        {
            return _macAddress;
        }

        /// <summary>
        /// Returned as {width, height} after an int cast, using the size read from VER at connect,
        /// or the default model's size before that.
        /// </summary>
        public override int[] GetCameraResolution()
        {
            return new[] { (int)_imageWidth, (int)_imageHeight };
        }

        /// <summary>
        /// Gets the internal camera temperature, this method skips the camera calls if the camera
        /// is in streaming mode and instead returns the latest frames Camera Temperature
        /// </summary>
        public override double GetCameraTemperature()
        {
            // Kirchoff, Richardson and Newton answer RTT with two comma-separated fields, and the
            // camera temperature is the second. Other models answer RTS with a single value. Both
            // are divided by 1000 and rounded, so a value of 31250 gives 31.25. While streaming,
            // or if the send or parse fails, the last cached value is returned unchanged.
            if (_modelVersion.CameraType == Cameras.Kirchoff ||
                _modelVersion.CameraType == Cameras.Richardson ||
                _modelVersion.CameraType == Cameras.Newton)
            {
                if (!_isStreaming && SendCommand("RTT", out var response))
                {
                    var parts = response.Split(',');
                    if (parts.Length == 2 && double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var cameraTempDeciC))
                    {
                        _cameraTemperatureC = Math.Round(cameraTempDeciC / 1000.0, 2);
                    }
                }
            }
            else
            {
                if (!_isStreaming && SendCommand("RTS", out var response))
                {
                    if (double.TryParse(response, NumberStyles.Any, CultureInfo.InvariantCulture, out var cameraTempDeciC))
                    {
                        _cameraTemperatureC = Math.Round(cameraTempDeciC / 1000.0, 2);
                    }
                }
            }

            return _cameraTemperatureC;
        }

        public override double[] GetTemperatureRange()
        {
            // Besides returning the calibration limits, this caches them in the min and max range
            // fields as a side effect.
            var calRange = new[] { _calibration.MinTempC, _calibration.MaxTempC };

            _cameraMinTempRangeC = calRange[0];
            _cameraMaxTempRangeC = calRange[1];

            return calRange;
        }

        public override Cameras GetCameraType()
        {
            return _modelVersion.CameraType;
        }

        public override double GetWindowTransmissionFactor()
        {
            var trans = 1.0;

            // A failed send leaves trans at 1.0, and a reply that does not parse also returns 1.
            if (SendCommand("RIW", out var response))        //Read Input Window correction factor
            {
                if (!double.TryParse(response, NumberStyles.Any, CultureInfo.InvariantCulture, out trans))
                    return 1;
                // For these four models a reply with a decimal point is already a fraction, while
                // a whole number is in thousandths, so both "950" and "0.95" give 0.95. Every
                // other model is always read as thousandths.
                if (_modelVersion.CameraType == Cameras.Richardson ||
                    _modelVersion.CameraType == Cameras.Kirchoff ||
                    _modelVersion.CameraType == Cameras.Hertz ||
                    _modelVersion.CameraType == Cameras.Newton)
                {
                    if (response.Contains('.'))
                        trans = trans / 1.000;
                    else
                        trans = trans / 1000.000;
                }
                else
                    trans = trans / 1000.000;
            }
            return trans;
        }

        public override void SetWindowTransmissionFactor(double transmissionFactor)
        {
            // Requests for Richardson, Kirchoff and Hertz are dropped without any command being
            // sent.
            if (_modelVersion.CameraType == Cameras.Richardson ||
                _modelVersion.CameraType == Cameras.Kirchoff ||
                _modelVersion.CameraType == Cameras.Hertz)
                return;
            // Values outside 0..1 are ignored silently. The int cast truncates, so 0.9555 is sent
            // as 955.
            if (transmissionFactor >= 0 &&
                transmissionFactor <= 1)
            {
                // Create EIW Command passing the window transmission in thousandths
                var command = DeviceTcp.BuildCommand(new[] { "EIW", ((int)(transmissionFactor * 1000)).ToString() });
                SendCommand(command, out _);
            }
        }

        public override Type GetCommsType()
        {
            return typeof(TCPCommsSettings);
        }

        public override string GetDeviceType()
        {
            return nameof(DanuCamera);
        }

        public override string GetDeviceSubType()
        {
            // A configured subtype wins. InitializeCamera fills an empty one with the model name,
            // so after a connect both paths normally agree.
            if (!string.IsNullOrEmpty(_tcpCommsSettings.DeviceSubType))
                return _tcpCommsSettings.DeviceSubType;
            return _modelVersion.CameraType.ToString();
        }

        public override double GetEmissivity()
        {
            return _settings.Emissivity;
        }

        /// <summary>
        /// Only Mellor and Kirchoff send RIE, whose reply is in thousandths, so "950" gives 0.95.
        /// The value is also pushed into the raw correction's emissivity. Other models, and a
        /// failed send, give 1.
        /// </summary>
        public override double GetCameraBasedEmissivity()
        {
            var emi = 1.0;

            switch (_modelVersion.CameraType)
            {
                case Cameras.Mellor:
                case Cameras.Kirchoff:
                    {
                        if (SendCommand("RIE", out var response))        //Read Input Emissivity
                        {
                            emi = Convert.ToDouble(response, CultureInfo.InvariantCulture) / 1000.0;
                            _temperatureCorrection?.SetRawInputModifiers(emi,
                                _temperatureCorrection.RawWindowCorrection,
                                _temperatureCorrection.RawIsBackgroundCorrected,
                                _temperatureCorrection.RawBackgroundTemperaturedK);
                            return emi;
                        }

                        break;
                    }
                case Cameras.Doyle:
                case Cameras.Hertz:
                case Cameras.Moliere:
                case Cameras.Richardson:
                case Cameras.Newton:
                default:
                    {
                        return 1;
                    }
            }

            return emi;
        }

        public override string GetFirmwareVersion()
        {
            return _modelVersion.Firmware;
        }

        /// <summary>
        /// Gets the frame rate (Hz) of the device, this method is sped up as it will not query the camera
        /// if the camera is already streaming, instead it will just return the latest frame rate
        /// </summary>
        public override double GetFrameRate()
        {
            // RYP returns the frame period in milliseconds, and 1000 divided by it is the rate, so
            // "40" gives 25.0 Hz and "33" gives 30.3 Hz. While streaming, or on a failed send, the
            // cached _frameRate is returned instead.
            if (!_isStreaming)
            {
                if (SendCommand("RYP", out var response))        //Read  Your Period
                    return Math.Round(1000.0 / Convert.ToInt32(response),1);  //Convert to a frame rate (HZ)
            }

            return Math.Round(_frameRate,1);
        }

        /// <summary>
        /// Gets the Focus Position. As with GetFrameRate, this method is sped up as it will not query the camera
        /// if the camera is already streaming, instead it will just return the latest position
        /// </summary>
        public int GetFocusPosition()
        {
            // While streaming, or when the RFP send fails, returns the _focusPos cached from frame
            // text.
            if (!_isStreaming)
            {
                if (SendCommand("RFP", out var response))        //Read Focus Position
                    return Convert.ToInt32(response);  
            }

            return _focusPos;

        }

        /// <summary>
        /// Focus setting exposed to the DALTATO
        /// </summary>
        protected override void SetFocusTypeDALTATO(int focusValue)
        {
            // Only Far and Near values trigger a single step; any other value does nothing.
            // Exceptions from the focus command are swallowed, so the caller never sees a failure.
            try
            {
                switch (focusValue)
                {
                    case (int)FocusDALTATO.Far:
                        AdjustFocus(DeviceCameraLevel2Enumerations.AdjustFocusType.FarStep);
                        break;
                    case (int)FocusDALTATO.Near:
                        AdjustFocus(DeviceCameraLevel2Enumerations.AdjustFocusType.NearStep);
                        break;
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// The Adjust Focus method has been altered slightly to match, also for step motors must send 'stepsPerSecond'.
        /// We are using 100 SPS, i.e. the command is again 'Distance,Steps to Step, Steps Per Second'
        /// </summary>
        public void AdjustFocus(DeviceCameraLevel2Enumerations.AdjustFocusType focusType, uint position = 0)
        {

            // Needs a live connection and a position of at most 30000. The limit also applies to
            // step moves, which only ever pass the default 0.
            if (IsConnected && position <= 30000)
            {
                if (focusType == DeviceCameraLevel2Enumerations.AdjustFocusType.AbsPosition)
                {
                    // Absolute moves send EFP with the requested position.
                    SendCommand(DeviceTcp.BuildCommand(new[] { "EFP", $"{position}" }), out _);
                }
                else if (focusType == DeviceCameraLevel2Enumerations.AdjustFocusType.NearStep ||
                         focusType == DeviceCameraLevel2Enumerations.AdjustFocusType.FarStep)
                {
                    // Step moves send DFM with the enum's numeric value as the direction and a
                    // fixed 100 as the steps per second. Any other focus type sends nothing.
                    SendCommand(DeviceTcp.BuildCommand(new[] { "DFM", $"{(int)focusType}", "100" }), out _);
                }

            }
        }

        public override string GetNUCStateDALTATO()
        {
            return GetNucState().ToString();
        }

        private DeviceCameraLevel2Enumerations.NucState GetNucState()
        {
            // These four models report Automatic without asking the camera.
            if (_modelVersion.CameraType == Cameras.Richardson ||
                _modelVersion.CameraType == Cameras.Kirchoff ||
                _modelVersion.CameraType == Cameras.Hertz ||
                _modelVersion.CameraType == Cameras.Newton)
            {
                return DeviceCameraLevel2Enumerations.NucState.Automatic;
            }

            // The first comma field of the RNA reply is the mode, cast directly to NucState. A
            // failed send gives Manual.
            if (SendCommand("RNA", out var response))
                return (DeviceCameraLevel2Enumerations.NucState)Convert.ToInt32(response.Split(',')[0]);

            return DeviceCameraLevel2Enumerations.NucState.Manual;
        }

        public override void SetNUCStateDALTATO(string nucState)
        {
            // If the string does not parse, state keeps the enum's zero value, which is still
            // applied below. Every call is written to the error log.
            Enum.TryParse(nucState, out DeviceCameraLevel2Enumerations.NucState state);
            ErrorLogService.Error(GetType(), $"IR: Testing: Set NUC state from tap(DanuCamera), State{state}");
            SetNucState(state);
        }

        private void SetNucState(DeviceCameraLevel2Enumerations.NucState state)
        {
            var camType = _modelVersion.CameraType;
            switch (camType)
            {
                // Kirchoff and Hertz accept no NUC state change, so nothing is sent.
                case Cameras.Kirchoff:
                    //Action not supported
                    break;
                case Cameras.Richardson:
                case Cameras.Newton:
                    // Richardson and Newton get fixed ENA strings: Manual sends 1,0,0,0 and
                    // Inhibit sends 0,0,0,0. Any other state sends nothing.
                    if (state == DeviceCameraLevel2Enumerations.NucState.Manual)
                        SendCommand("ENA,1,0,0,0", out _);

                    else if (state == DeviceCameraLevel2Enumerations.NucState.Inhibit)
                        SendCommand("ENA,0,0,0,0", out _);

                    break;
                case Cameras.Hertz:
                    //Action not supported
                    break;
                default:
                    {
                        // Other models do a read-modify-write. The four-field RNA reply is read,
                        // and only field 0 is replaced by the numeric state. A reply of 0,60,10,5
                        // with a state value of 1 becomes ENA with 1,60,10,5. Replies with fewer
                        // than four fields send nothing.
                        if (SendCommand("RNA", out var response))
                        {
                            var parameters = response.Split(',');
                            if (parameters.Length > 3)
                            {
                                //Maintain the values for the automatic seconds and frames but update the actual NUC state
                                var command = DeviceTcp.BuildCommand(new[]{ "ENA",((int)state).ToString(), parameters[1], parameters[2], parameters[3]});
                                SendCommand(command, out _);
                            }
                        }

                        break;
                    }
            }
        }

        public override int GetAutomaticTimeNucDALTATO()
        {
            return GetAutomaticTimeNuc();
        }

        private int GetAutomaticTimeNuc()
        {
            // These four models have no timed NUC, so 0 is returned without a query.
            if (_modelVersion.CameraType == Cameras.Richardson ||
                _modelVersion.CameraType == Cameras.Kirchoff ||
                _modelVersion.CameraType == Cameras.Hertz ||
                _modelVersion.CameraType == Cameras.Newton)
            {
                return 0;
            }

            // The automatic NUC time is the second comma field of the RNA reply, and a failed send
            // gives 0.
            if (SendCommand("RNA", out var response))
                return Convert.ToInt32(response.Split(',')[1]);

            return 0;
        }

        public override void SetAutomaticTimeNucDALTATO(int automaticTimeNuc)
        {
            SetAutomaticTimeNuc(automaticTimeNuc);
        }

        private void SetAutomaticTimeNuc(int time)
        {
            // These four models ignore the call entirely.
            if (_modelVersion.CameraType == Cameras.Richardson ||
                _modelVersion.CameraType == Cameras.Kirchoff ||
                _modelVersion.CameraType == Cameras.Hertz ||
                _modelVersion.CameraType == Cameras.Newton)
            {
                return;
            }
            // The same read-modify-write as SetNucState, but field 1 is replaced and fields 0, 2
            // and 3 are kept. A reply of 1,60,10,5 with time 120 becomes ENA with 1,120,10,5.
            if (SendCommand("RNA", out var response))
            {
                var parameters = response.Split(',');
                if (parameters.Length > 3)
                {
                    //Maintain the values for the automatic mode and frames but update the automatic time nuc
                    var command = DeviceTcp.BuildCommand(new[] { "ENA", parameters[0], time.ToString(), parameters[2], parameters[3] });
                    SendCommand(command, out _);
                }
            }
        }

        /// <summary>
        /// Get the available profiles in the camera and save in class
        /// </summary>
        private void LWIRReadStoredProfiles()
        {
            // Only LWIR-capable models keep a profile list. On a failed send the previous list, or
            // null, is left in place.
            if (!DalneTec.Devices.Api.Level2.CameraFeaturesExt.HasFeature(_cameraFeatures, CameraFeatureFlags.LWIR))
            {
                return;
            }

            if (!SendCommand("RIP", out var response))        //Read In Profiles
                return;

            // Each comma field of the RIP reply becomes one trimmed profile entry, in reply order.
            // That order defines the profile indexes used by the Get and Set methods.
            var numProfiles = response.Split(',');
            _lwirProfiles = new string[numProfiles.Length];
            for (var i = 0; i < numProfiles.Length; i++)
            {
                _lwirProfiles[i] = $"{numProfiles[i].Trim()}";
            }
        }

        private int LWIRReadActiveProfileNumber()
        {
            // Returns 0 for models without LWIR. It returns -1 if the profile list was never
            // loaded, if RAP fails, or if no entry matches.
            if (!DalneTec.Devices.Api.Level2.CameraFeaturesExt.HasFeature(_cameraFeatures, CameraFeatureFlags.LWIR))
            {
                return 0;
            }

            if (_lwirProfiles == null)
                return -1;

            if (!SendCommand("RAP", out var response))        //Read Active Profile
                return -1;

            response = response.Trim();

            // Matching uses EndsWith on the trimmed reply, and the first hit wins. With profiles
            // "A1" and "B12", a reply of "2" returns index 1.
            for (var i = 0; i < _lwirProfiles.Length; i++)
            {
                if (_lwirProfiles[i].EndsWith(response))
                {
                    return i;
                }

            }

            return -1;
        }

        public override void SetActiveOnCameraProfile(int profileNumber)
        {
            // Does nothing for non-LWIR models, for a negative index, for an unloaded list, or for
            // an index past the end of the list.
            if (!DalneTec.Devices.Api.Level2.CameraFeaturesExt.HasFeature(_cameraFeatures, CameraFeatureFlags.LWIR))
            {
                return;
            }

            if (profileNumber < 0) return;

            if (_lwirProfiles == null)
                return;

            if (profileNumber < _lwirProfiles.Length)
                LWIRSetActiveProfileNumber(profileNumber);
        }

        public override int GetActiveOnCameraProfile()
        {
            if (!DalneTec.Devices.Api.Level2.CameraFeaturesExt.HasFeature(_cameraFeatures, CameraFeatureFlags.LWIR))
            {
                return 0;
            }

            // This is the index read once during InitializeCamera, and it stays -1 if that read
            // failed or never ran.
            return _lwirActiveProfile;
        }

        public override string[] GetOnCameraProfilesNames()
        {
            if (!DalneTec.Devices.Api.Level2.CameraFeaturesExt.HasFeature(_cameraFeatures, CameraFeatureFlags.LWIR))
            {
                // Non-LWIR models get null, while an LWIR model whose list was never read gets an
                // empty array. A copy is returned, so callers cannot alter _lwirProfiles.
                return null;
            }

            if (_lwirProfiles == null)
            return new string[0];

            var profileNames = new string[_lwirProfiles.Length];
            for (var i = 0; i < profileNames.Length; i++)
            {
                profileNames[i] = _lwirProfiles[i];
            }

            return profileNames;
        }

        protected override void NucNowDALTATO(bool nucNow)
        {
            NucNow(nucNow);
        }

        protected override void NucInhibitDALTATO(bool nucInhibit)
        {
            // Clearing the inhibit flag restores Manual, not the mode that was active before.
            if (nucInhibit)
            {
                SetNucState(DeviceCameraLevel2Enumerations.NucState.Inhibit);
            }
            else
            {
                SetNucState(DeviceCameraLevel2Enumerations.NucState.Manual);
            }
        }

        private void NucNow(bool nucNow)
        {
            SendCommand("DN1,10", out _);        //Do NUC-1 next frame for 10 frames
        }

        public override string GetBarrelDistortionDALTATO()
        {
            return GetBarrelDistortion().ToString();
        }

        /// <summary>
        /// Only Mellor queries RDC, and its integer reply is cast straight to BarrelDistortion.
        /// Every other model, and a failed send, report BarrelNeg11.
        /// </summary>
        private BarrelDistortion GetBarrelDistortion()
        {
            if (_modelVersion.CameraType == Cameras.Mellor)
            {
                if (SendCommand("RDC", out var response))       //Return Distortion Correction Status
                    return (BarrelDistortion)Convert.ToInt32(response);
            }

            return BarrelDistortion.BarrelNeg11;
        }

        public override void SetBarrelDistortionDALTATO(string barrelDistortion)
        {
            BarrelDistortion distortion = BarrelDistortion.BarrelNeg11;
            // The parsed value is sent for any model, although only Mellor reads it back.
            Enum.TryParse(barrelDistortion, out distortion);
            SetBarrelDistortion(distortion);
        }

        private void SetBarrelDistortion(BarrelDistortion distortion)
        {
            // Sends EDC with the enum's numeric value.
            SendCommand(DeviceTcp.BuildCommand(new[] { "EDC", ((int)distortion).ToString() }), out _);
        }

        public override int GetThermocoupleStatusDALTATO()
        {
            return (int)GetThermocoupleStatus();
        }

        private ThermocoupleStatus GetThermocoupleStatus()
        {
            // The RST reply is cast straight to ThermocoupleStatus. While streaming, or on a
            // failed send, the status cached from frame text is returned.
            if (!_isStreaming && SendCommand("RST", out var response))   //Read Sensor Temperature Status
                return (ThermocoupleStatus)Convert.ToInt32(response);

            return _thermocoupleStatus;
        }

        public override double GetThermocoupleTemperatureDALTATO()
        {
            return GetThermocoupleTemperature();
        }

        private double GetThermocoupleTemperature()
        {
            // Kirchoff has a dedicated RTC command returning a single value.
            if (_modelVersion.CameraType == Cameras.Kirchoff)
            {
                if (!_isStreaming && SendCommand("RTC", out var response))       //Return Thermocouple
                    return Math.Round(Convert.ToDouble(response, CultureInfo.InvariantCulture), 2);
            }
            else
            {
                // Other models take the first field of RTT. A reply of 412.56,31250 gives 412.56
                // here, while GetCameraTemperature reads 31.25 from the same reply.
                if (!_isStreaming && SendCommand("RTT", out var response))      //Return Target Temperatures
                    return Math.Round(Convert.ToDouble(response.Split(',')[0], CultureInfo.InvariantCulture), 2);
            }
            return Math.Round(_thermocoupleTemperatureC, 2);
        }

        public override void SaveSettings()
        {
            // The file is keyed by the MAC address, which is only known after InitializeCamera has
            // read REC.
            _settings.ToFile(SettingsPath, _macAddress);
        }

        public override void SetBackgroundTemperature(double temperature)
        {
            // Only the local settings change, stored in deci-Kelvin; nothing is sent to the
            // camera.
            var bkgndTempDk = TemperatureConverter.ConvertCelsiusToDeciKelvin(temperature);
            _settings.BackgroundTemperaturedK = bkgndTempDk;
        }

        public override void SetBackgroundTemperatureMode(BackgroundMode temperatureMode)
        {
            _settings.BackgroundMode = temperatureMode;
        }

        public override void SetCommsSettings(CommsSettings commsSettings)
        {
            // Non-TCP settings are ignored.
            if (commsSettings is TCPCommsSettings tcpCommsSettings)
            {
                _tcpCommsSettings = tcpCommsSettings;
                // Use is forced on, because ConnectToCamera refuses to connect when it is false.
                _tcpCommsSettings.Use = true;

                // The user device name becomes the tag prefix, and the alarm tag id is rebuilt
                // from it. RegisterAllTags and DeregisterAllTags depend on that id.
                _tagIdPrefix = commsSettings.UserDeviceName;
                _detAlarmTagId = new TagId(TagIdPrefix, DETECTOR_ALARM_TAG);
            }
        }

        public override void SetEmissivity(double emissivity)
        {
            // Accepts 0 to 1.2 inclusive and silently ignores anything outside that range. Only
            // the stored setting changes.
            if (emissivity >= 0 && emissivity <= 1.2)
                _settings.Emissivity = emissivity;
        }

        public override void SetFrameRate(double frameRate)
        {
            // Create the required command passing the frame rate
            var command = DeviceTcp.BuildCommand(new[] { "YFP", ((int) Math.Round(1000.0 / frameRate, 0)).ToString() });
            SendCommand(command, out _);
        }

        public override string GetSubnetMask()
        {
            var command = DeviceTcp.BuildCommand(new[] { "REM" });
            if (SendCommand(command, out var response))
            {
                // The trimmed REM reply is returned only if it parses as an IP address. Otherwise
                // it is logged and the base class value is used. A failed send falls back to the
                // base value without logging.
                response = response?.Trim();
                if (IPAddress.TryParse(response, out _))
                    return response;
                ErrorLogService.Error(GetType(), "Invalid subnet mask format received from device: " + response);
            }
            return base.GetSubnetMask();
        }

        public override void SetIPAddress(bool isDhcp, IPAddress ipAddress, IPAddress subnetMask)
        {
            // The new address and mask are stored locally first, because SetIPAddressToCamera
            // reads them from _tcpCommsSettings.
            _tcpCommsSettings.DeviceIPAddress = ipAddress;
            _tcpCommsSettings.DeviceSubnetMask = subnetMask;
            // Runs on the thread pool, so this returns before any command reaches the camera.
            Task.Run(() => { SetIPAddressToCamera(); });
        }

        /// <summary>
        /// Ability to send unknown commands to Danu through the LOS channel, which is password protected
        /// </summary>
        public override string Tunnel(string password, string command)
        {
            // The password is hashed with the first stored byte array, and the result must equal
            // the second one byte for byte.
            byte[] snippet1 = InternalData.GetDataForId(8001247393849000916);
            byte[] snippet2 = InternalData.GetDataForId(4489556471627030133);

            var hashedPassword = Cryptology.GenerateHash(password, snippet1);
            // A length mismatch or any differing byte returns an empty string before anything is
            // sent.
            if (hashedPassword.Length != snippet2.Length)
            {
                return string.Empty;
            }

            for (var i = 0; i < hashedPassword.Length; i++)
            {
                if (snippet2[i] != hashedPassword[i])
                {
                    return string.Empty;
                }
            }

            // After the check the command is sent verbatim. A failed send also returns empty, so
            // callers cannot tell it apart from a rejected password.
            if (SendCommand(command, out var response))
                return response;

            return string.Empty;
        }

        public override void DeregisterAllTags()
        {
            // The update timer is stopped before the alarm tag is removed, and the Danu-specific
            // tag goes before the base tags.
            StopUpdateTagTimer();
            TagCreator.RemoveTag(_detAlarmTagId);
            base.DeregisterAllTags();
        }

        protected override void UpdateLiveTags()
        {
            base.UpdateLiveTags();
            // Publishes whatever alarm state UpdateConfigurationTags or UpdateMellorTextValues
            // last computed, as its integer value.
            TagCreator.UpdateTag(_detAlarmTagId, (int)_detectorAlarmStatus);
        }

        protected override void ConnectToCamera()
        {
            try
            {
                // A missing settings object or Use set to false both end in Error without any
                // socket being opened.
                if (_tcpCommsSettings != null)
                {
                    _connectionStatus = ConnectionStatus.Waiting;
                    if (_tcpCommsSettings.Use)
                    {
                        // Tags are reset before the new link is attempted, so stale values from an
                        // earlier session are not shown while waiting.
                        UpdateTagsAfterDisconnection();
                        var endPoint = new IPEndPoint(_tcpCommsSettings.DeviceIPAddress, _tcpCommsSettings.DevicePort);

                        // Any earlier link is detached first. Unsubscribing before disconnecting
                        // keeps the old socket's loss event from reaching OnConnectionLost.
                        if (_deviceTcp != null)
                        {
                            _deviceTcp.ConnectionLost -= OnConnectionLost;
                            _deviceTcp.DisconnectFromDevice();
                            _deviceTcp = null;
                        }

                        _deviceTcp = new DeviceTcp();

                        // On success the order matters. ConnectionLost is hooked, InitializeCamera
                        // reads the model and MAC address, and only then is the status set to
                        // Connected. Settings are loaded from the MAC-keyed file once, the first
                        // time _isDefaultSettings is true, with fresh defaults as the fallback.
                        if (_deviceTcp.ConnectToDevice(endPoint))
                        {
                            _deviceTcp.ConnectionLost += OnConnectionLost;
                            InitializeCamera();
                            _connectionStatus = ConnectionStatus.Connected;
                            if (_isDefaultSettings)
                            {
                                _settings = Settings.FromFile(SettingsPath, _macAddress, new Settings(_cameraSettings));
                                _isDefaultSettings = false;
                                _cameraSettings = _settings.CameraSettings;
                            }
                        }
                        else
                        {
                            // A failed connect leaves _deviceTcp null, so every SendCommand
                            // returns false until the next attempt.
                            _deviceTcp = null;
                            _connectionStatus = ConnectionStatus.Error;
                        }
                    }
                    else
                    {
                        _connectionStatus = ConnectionStatus.Error;
                    }
                }
                else
                {
                    _connectionStatus = ConnectionStatus.Error;
                    ErrorLogService.Error(GetType(), "Error on connect");
                }
            }
            catch (Exception ex)
            {
                // Any exception from connecting or initialization ends here and leaves the status
                // at Error.
                _connectionStatus = ConnectionStatus.Error;
                ErrorLogService.Error(GetType(), "Error connecting to camera", ex);
            }
        }

        protected override void DisconnectFromCamera()
        {
            try
            {
                if (_deviceTcp != null)
                {
                    // Mirrors the teardown in ConnectToCamera: unhook, disconnect, then null the
                    // link so SendCommand stops using it.
                    _deviceTcp.ConnectionLost -= OnConnectionLost;
                    _deviceTcp.DisconnectFromDevice();
                    _deviceTcp = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error disconnecting from camera", ex);
            }
        }

        protected override IEnumerable<CommsSettings> Discovery()
        {
            return DanuDiscovery.Instance.DiscoverDevices();
        }

        protected override void UpdateConfigurationTags()
        {
            base.UpdateConfigurationTags();

            // Only a connected Mellor reads RDS and RDT, and it calls _deviceTcp directly. Both
            // replies must parse with the invariant culture, or the alarm status keeps its
            // previous value.
            if (_connectionStatus == ConnectionStatus.Connected &&
                _modelVersion.CameraType == Cameras.Mellor)
            {
                _deviceTcp.SendCommand("RDS", out var detSetPointResponse); //Read the Detector Temperature Set Point
                _deviceTcp.SendCommand("RDT", out var detTempResponse); //Read the Detector Temperature
                if (double.TryParse(detSetPointResponse, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var detSetPoint) &&
                    double.TryParse(detTempResponse, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var detTemp))
                    _detectorAlarmStatus = GetDetectorAlarmState(detSetPoint, detTemp);
            }
        }

        private void UpdateMellorTextValues(MellorText mellorText)
        {
            // Caches the frame-text values that the streaming-aware getters return.
            _cameraTemperatureC = mellorText.CameraTemperature;
            _thermocoupleTemperatureC = mellorText.ThermocoupleTemperature;
            _thermocoupleStatus = mellorText.ThermocoupleStatus;
            _frameRate = mellorText.FrameRate;
            _focusPos = mellorText.FocusPosition;
            // Without a current frame the alarm state is not recomputed.
            if (_currentFrame == null)
                return;

            // Only these three models take the alarm from frame text; Mellor gets it from
            // UpdateConfigurationTags.
            if (_modelVersion.CameraType == Cameras.Richardson ||
                _modelVersion.CameraType == Cameras.Kirchoff ||
                _modelVersion.CameraType == Cameras.Newton)
            {
                _detectorAlarmStatus = GetDetectorAlarmState(mellorText.DetectorSetPoint, mellorText.DetectorTemperature);
            }
        }

        private AlarmStatus GetDetectorAlarmState(double setPoint, double detectorTemp)
        {
            // Lower bounds are checked before upper ones, and the outer band before the inner.
            // With a set point of 30: 29.4 gives Black, 29.97 gives Blue, 30.01 gives OK, 30.03
            // gives Red and 30.6 gives White.
            if (_modelVersion.CameraType == Cameras.Richardson ||
                _modelVersion.CameraType == Cameras.Kirchoff ||
                _modelVersion.CameraType == Cameras.Newton)
            {
                if (detectorTemp <= setPoint - 0.5)
                {
                    return AlarmStatus.Black;
                }

                if (detectorTemp <= setPoint - 0.02)
                {
                    return AlarmStatus.Blue;
                }

                if (detectorTemp >= setPoint + 0.5)
                {
                    return AlarmStatus.White;
                }

                if (detectorTemp >= setPoint + 0.02)
                {
                    return AlarmStatus.Red;
                }
            }

            // Mellor uses wider bands of 20 and 50 in its own units. With a set point of 1000: 960
            // gives Blue, 940 gives Black, 1030 gives Red and 1060 gives White.
            if (_modelVersion.CameraType == Cameras.Mellor)
            {
                if (detectorTemp <= (setPoint - 50))
                {
                    return AlarmStatus.Black;
                }

                if (detectorTemp <= setPoint - 20)
                {
                    return AlarmStatus.Blue;
                }

                if (detectorTemp >= (setPoint + 50))
                {
                    return AlarmStatus.White;
                }

                if (detectorTemp >= setPoint + 20)
                {
                    return AlarmStatus.Red;
                }
            }
            // Every other model, and any value inside the inner band, is OK.
            return AlarmStatus.OK;
        }

        private void SetIPAddressToCamera()
        {
            // Runs only while connected. The commands go in a fixed order: mask, then port, then
            // address, then the display reset.
            if (_connectionStatus == ConnectionStatus.Connected)
            {
                //Set Subnet Mask
                var listOfCommands = new List<string>();
                listOfCommands.Add("EEM");
                listOfCommands.AddRange(_tcpCommsSettings.DeviceSubnetMask.ToString().Split('.'));
                SendCommand(DeviceTcp.BuildCommand(listOfCommands.ToArray()), out _);
                //Set Port
                if (_modelVersion.CameraType != Cameras.Richardson &&
                    _modelVersion.CameraType != Cameras.Kirchoff &&
                    _modelVersion.CameraType != Cameras.Hertz &&
                    _modelVersion.CameraType != Cameras.Newton)
                {
                    // The port is only written for models outside these four.
                    SendCommand(DeviceTcp.BuildCommand(new[] { "EEP", _tcpCommsSettings.DevicePort.ToString() }), out _);
                }
                //Set IPaddress
                listOfCommands = new List<string>();
                listOfCommands.Add("EEA");
                listOfCommands.AddRange(_tcpCommsSettings.DeviceIPAddress.ToString().Split('.'));
                SendCommand(DeviceTcp.BuildCommand(listOfCommands.ToArray()), out _);

                ResetDevice();

                // Afterwards the status is Error whether the commands succeeded or not.
                // Connected-only paths, such as this method and UpdateConfigurationTags, then stay
                // idle until the next ConnectToCamera.
                _connectionStatus = ConnectionStatus.Error;
            }
        }

        private bool ResetDevice()
        {
            string[] disp4Device =
            {
                "DCR", //Display Camera Resolution
                "4", //width
                "1", //height
                "7" //Resolution
            };
            //Changing the display is required to reset the the new IP address.
            return SendCommand(DeviceTcp.BuildCommand(disp4Device), out _);
        }

        private void InitializeCamera()
        {
            // VER runs first because the model type drives every later branch, the calibration
            // parser and the feature flags. On failure the default model's values stay in place.
            if (SendCommand("VER", out var response))
            {
                _modelVersion.ReadVersion(response);
            }

            // The size is reapplied from the version info so the frame size follows the model that
            // was just read.
            _imageWidth = _modelVersion.Width;
            _imageHeight = _modelVersion.Height;


            // Only Mellor reads a separate calibration date.
            if (_modelVersion.CameraType == Cameras.Mellor && SendCommand("RCD", out response))       //Read Calibration Date
            {
                _modelVersion.ReadCalDate(response);
            }

            // The parser is rebuilt for the model now known, replacing the one made in the
            // constructor.
            _calibration = new DanuCalibrationDataParser(_modelVersion.CameraType);
            _cameraFeatures = GetCameraFeatures();
            // LWIR models load the profile list before reading the active index, because the index
            // is found by matching against that list. The profile check timer is restarted from
            // this point.
            if (DalneTec.Devices.Api.Level2.CameraFeaturesExt.HasFeature(GetCameraFeatures(), CameraFeatureFlags.LWIR))
            {
                LWIRReadStoredProfiles();
                _lwirActiveProfile = LWIRReadActiveProfileNumber();
                _LWIRCheckProfileTimer.Restart();
            }

            // Has to follow the VER read, because FrameDataType depends on the model.
            _deviceTcp.FrameDataType = FrameDataType;

            // The short-circuit means RCL,2 is not sent if RCL,1 fails. Calibration is only parsed
            // when both replies arrived.
            if (SendCommand("RCL,1", out var calResponse1) &&       //Read Calibration 1
                SendCommand("RCL,2", out var calResponse2))         //Read Calibration 2
            {
                _calibration.ReadCalibration(calResponse1, calResponse2);
            }

            if (SendCommand("RLT,1", out response))       //Read User Lens Label
            {
                _cameraLabel = response;
            }

            // The whole REC reply is stored as the MAC address, which SaveSettings and the
            // settings load in ConnectToCamera use as their key.
            if (SendCommand("REC", out response))        //Retrieve Ethernet Configuration
            {
                _macAddress = response;
            }

            if (_modelVersion.CameraType == Cameras.Kirchoff ||
                _modelVersion.CameraType == Cameras.Hertz ||
                _modelVersion.CameraType == Cameras.Newton ||
                _modelVersion.CameraType == Cameras.Richardson)
            {
                // These four models read lens coefficients, and the undistortion uses the average
                // of the two focal terms, so 800 and 810 pass 805.
                if (SendCommand("RLC", out response))        //Read Lens Coefficients
                {
                    var camParameters = new DistortionCoefficients(response);
                    InitLensUndistort(camParameters.LensCorrectCoeff, ((camParameters.DistortionFx + camParameters.DistortionFy) / 2));
                }

            }

            // Two bytes per pixel, so 640 by 480 gives 614400 bytes.
            _imageByteSize = (int)(_imageWidth * _imageHeight * 2);

            if (string.IsNullOrEmpty(_tcpCommsSettings.DeviceSubType))
            {
                _tcpCommsSettings.DeviceSubType = _modelVersion.CameraType.ToString();
            }

            // Comes last because it needs the calibration labels, the image size, and a live link
            // to read emissivity and background values.
            InitTemperatureCorrection();
        }

        private bool SendCommand(string command, out string response)
        {
            // Every caller goes through this guard, so before a connection or after a failed one
            // commands return false with an empty response instead of throwing.
            if (_deviceTcp == null)
            {
                response = "";
                return false;
            }

            return _deviceTcp.SendCommand(command, out response);
        }

        private void InitTemperatureCorrection()
        {
            _temperatureCorrection = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(_modelVersion.CameraType, GetCalibrationLabel(1),
                    GetCalibrationLabel(2), (int)_imageWidth, (int)_imageHeight);

            // The camera's emissivity and background settings are read back here. The window
            // correction is fixed at 1.0, and the background mode counts as corrected when it is
            // nonzero.
            _temperatureCorrection.SetRawInputModifiers(GetCameraBasedEmissivity(),
                1.0,
                (uint)GetCameraBasedBackgroundMode() != 0,
                GetCameraBasedBackgroundTemperature());

            // The lookup table is built with fixed arguments rather than the stored user settings
            // and copied into _lutBuffer.
            _frameLUT = new TemperatureLUT(_temperatureCorrection, 1, 0, BackgroundMode.BackgroundOff, 25.0);
            _frameLUT.CopyLut(ref _lutBuffer);
        }

        protected override CameraFeatureFlags GetCameraFeatures()
        {
            // Flags accumulate from zero. Mellor gets focus and gain, Richardson, Newton and Hertz
            // get LWIR, Kirchoff gets all three, and Moliere, Doyle and unknown models get none.
            // The result depends on the model read from VER.
            CameraFeatureFlags features = 0;
            switch (_modelVersion.CameraType)
            {
                case Cameras.Mellor:
                    features |= CameraFeatureFlags.DALTATOFocus | CameraFeatureFlags.DALTATOGainMode;
                    break;

                case Cameras.Richardson:
                case Cameras.Newton:
                case Cameras.Hertz:
                    features |= CameraFeatureFlags.LWIR;
                    break;

                case Cameras.Kirchoff:
                    features |= CameraFeatureFlags.LWIR | CameraFeatureFlags.DALTATOFocus | CameraFeatureFlags.DALTATOGainMode;
                    break;
                case Cameras.Moliere:
                default:
                    break;
            }

            return features;
        }

        #region Private
        /// <summary>
        /// Starts as defaults wrapping _cameraSettings, and is replaced from the MAC-keyed file on
        /// the first successful connect.
        /// </summary>
        private Settings _settings;
        private DanuCalibrationDataParser _calibration;
        /// <summary>
        /// Holds the model, size, firmware and calibration date. It is filled by VER and RCD during
        /// InitializeCamera.
        /// </summary>
        private ModelVersion _modelVersion;
        private string _cameraLabel;
        /// <summary>
        /// Only updated from frame text; GetFocusPosition returns it while streaming.
        /// </summary>
        private int _focusPos;
        private const int ARC_INPUT_COUNT = 8;
        private const int ARC_OUTPUT_COUNT = 16;
        private const int LWIR_PROFILE_CHECK_INTERVAL_MS = 7000;
        /// <summary>
        /// Recomputed from the detector set point and temperature, and published as an integer by
        /// UpdateLiveTags.
        /// </summary>
        private AlarmStatus _detectorAlarmStatus = AlarmStatus.OK;
        private const string DETECTOR_ALARM_TAG = "DetectorAlarm";
        /// <summary>
        /// Null whenever no link is open, and replaced on each ConnectToCamera. SendCommand checks
        /// it before use.
        /// </summary>
        internal DeviceTcp _deviceTcp;
        /// <summary>
        /// Width times height times two, set in InitializeCamera.
        /// </summary>
        private int _imageByteSize;
        /// <summary>
        /// Null until RIP succeeds. This separates a list that was never read from an empty one.
        /// </summary>
        private string[] _lwirProfiles;
        /// <summary>
        /// -1 until LWIRReadActiveProfileNumber finds a match during InitializeCamera.
        /// </summary>
        private int _lwirActiveProfile = -1;
        /// <summary>
        /// Restarted each time an LWIR model finishes reading its profiles in InitializeCamera.
        /// </summary>
        private Stopwatch _LWIRCheckProfileTimer = new Stopwatch();
        /// <summary>
        /// Built in SetCommsSettings from the device name prefix and DETECTOR_ALARM_TAG.
        /// </summary>
        private TagId _detAlarmTagId;
        #endregion
    }
}
