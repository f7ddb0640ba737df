using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Net.Sockets;
using System.Net;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using static DalneTec.Devices.Api.Level1.DeviceLevel1Enumerations;

using Timer = System.Timers.Timer;
using System.Collections;

namespace DalneTec.Devices.CameraSimulator.Api
{
    [Export(typeof(Device))]
    [DeviceMetaData(DeviceType = "CameraSimulator")]
    public class CameraSimulator : CameraBase
    {
        private CameraSimulatorClient _simClient;
        private int _lastFrame; // frame tracker

        #region public properties

        public override IEnumerable<SupportedDevice> SupportedDevices
        {
            get
            {
                var listSupportedDevices = new List<SupportedDevice>
                {
                    new SupportedDevice(DeviceLevel1Enumerations.DeviceCategory.CcvCamera, "CameraSimulator",
                        Cameras.CameraSimulator.ToString(), Cameras.CameraSimulator.ToFriendlyString())
                };


                return listSupportedDevices;
            }
        }

        #endregion

        #region protected methods

        // new API docs state that output class must be the derived FrameData class:
        protected override bool ReadFrame(ImageFrame frame)
        {
            if (!_isStreaming) return false;

            int vw = _simClient.StreamInfo.FrameWidth;
            int vh = _simClient.StreamInfo.FrameHeight;

            var frameData = frame.FrameData;
            if (frameData == null || frameData.Length != (vw *vh))
            {
                _imageWidth = vw; _imageHeight = vh;
                return false;
            }

            if (_lastFrame == _simClient.FrameCount) return false;
            _lastFrame = _simClient.FrameCount;

            var rawData = frameData.RawValues;

            if (!_simClient.GetCurrentFrame(ref rawData)) return false;

            _cameraTemperatureC = (double)_simClient.StreamInfo.CameraAmbient;
            _emissivity = _simClient.StreamInfo.Emissivity;
            _cameraMinTempRangeC = _simClient.StreamInfo.CameraMinTemp;
            _cameraMaxTempRangeC = _simClient.StreamInfo.CameraMaxTemp;

            return true;
        }

        #endregion

        #region private methods


        /// <summary>
        /// Instantiates the temperature corrections and the lutProcesser. 
        /// </summary>
        private void InitTemperatureCorrection()
        {
            _imageWidth = _simClient.StreamInfo.FrameWidth;
            _imageHeight = _simClient.StreamInfo.FrameHeight;

            _temperatureCorrection = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(GetCameraType(),
                GetCalibrationLabel(1),
                GetCalibrationLabel(2),
                (int)_imageWidth,
                (int)_imageHeight);


            if (this._temperatureCorrection != null)
            {
                _frameLUT = new TemperatureLUT(this._temperatureCorrection,
                    GetEmissivity(),
                    GetBackgroundTemperature(),
                    GetBackgroundTemperatureMode(),
                    GetCameraTemperature());
                _frameLUT.CopyLut(ref _lutBuffer);
            }

        }
        #endregion

        #region Camera
        /// <summary>
        /// The type of this device e.g. CLR, OUSB, LP
        /// </summary>
        public override string GetDeviceType()
        {
            return "CameraSimulator";
        }

        public override string GetDeviceSubType()
        {
            return GetDeviceType(); // subtype==type...
        }

        /// <summary>
        /// Sends a tunnel command to the device
        /// </summary>
        /// <param name="password">password to be used for tunnel command</param>
        /// <param name="command">the tunnel command to be sent</param>
        /// <returns></returns>
        public override string Tunnel(string password, string command)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the firmware version of the device
        /// </summary>
        public override string GetFirmwareVersion()
        {
            return CameraSimulatorBlob.DeviceFirmwareString;
        }

        /// <summary>
        /// Sets the comms settings
        /// </summary>
        public override void SetCommsSettings(CommsSettings commsSettings)
        {
            try
            {
                if (commsSettings != null &&
                    (commsSettings as TCPCommsSettings).DeviceIPAddress != null &&
                    (commsSettings as TCPCommsSettings).DevicePort > -1)
                {
                    _tcpCommsSettings = commsSettings as TCPCommsSettings;
                    _tcpCommsSettings.Use = true;
                    _tagIdPrefix = commsSettings.UserDeviceName;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error settings Comms settings", ex, "SetCommsSettings");
            }
        }

        /// <summary>
        /// Returns in TCPCommsSettings all the connection should be of same interface
        /// </summary>
        public override Type GetCommsType()
        {
            return typeof(TCPCommsSettings);
        }

        #region Connect / Disconnect Code

        private void SimClient_ConnectionStateChanged(CameraSimulatorClient.ConnectionStates newState)
        {
            switch (newState)
            {
                case CameraSimulatorClient.ConnectionStates.Connecting:
                    _connectionStatus = ConnectionStatus.Connecting;
                    break;

                case CameraSimulatorClient.ConnectionStates.Disconnected:
                    Disconnect();
                    break;

                case CameraSimulatorClient.ConnectionStates.Connected:
                    _connectionStatus = ConnectionStatus.Connected;
                    InitTemperatureCorrection();

                    // the 1st data from the device should be a blob - after that start streaming regular frame data.
                    StartStreaming();


                    break;
            }
        }

        public override void DeregisterAllTags()
        {
            StopUpdateTagTimer();

            base.DeregisterAllTags();
        }

        protected override void ConnectToCamera()
        {

            try
            {
                if (_simClient == null)
                {
                    _simClient = new CameraSimulatorClient();
                    _simClient.ConnectionStateChanged += new CameraSimulatorClient.ConnectionChangedDelegate(SimClient_ConnectionStateChanged);
                }

                if (_tcpCommsSettings != null && _tcpCommsSettings.Use)
                {
                    var deviceEndPoint = new IPEndPoint(_tcpCommsSettings.DeviceIPAddress, _tcpCommsSettings.DevicePort);
                    if (_tcpCommsSettings.IsDeviceEnable && _simClient.ConnectionState == CameraSimulatorClient.ConnectionStates.Disconnected)
                    {
                        this._simClient.Connect(deviceEndPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error connecting to device", ex, "ConnectToCamera");
            }
        }
        protected override void DisconnectFromCamera()
        {
            try
            {
                if (_simClient != null)
                {
                    _simClient.Disconnect();
                    _simClient.ConnectionStateChanged -= new CameraSimulatorClient.ConnectionChangedDelegate(SimClient_ConnectionStateChanged);
                    this._simClient.Dispose();
                    _simClient = null;
                }                   
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error disconnecting from device", ex, "DisconnectFromCamera");
            }
        }

        protected override IEnumerable<CommsSettings> Discovery()
        {
            return new List<CommsSettings>();
        }
        #endregion

        #region State Getter/Setters

        /// <summary>
        /// Returns the type of camera that is attached to the device
        /// </summary>
        /// <returns>the camera type</returns>
        public override Cameras GetCameraType()
        {
            try
            {
                if (_simClient != null && Enum.TryParse(_simClient.StreamInfo.CameraType, out Cameras camType))
                {
                    return camType;
                }
            }
            catch (Exception)
            {

            }
            return Cameras.CameraSimulator;
        }

        /// <summary>
        /// Gets the frame rate from the device
        /// </summary>
        /// <returns>Integer frame rate</returns>
        public override double GetFrameRate()
        {
            if (IsConnected)
            {
                return _frameRate = _simClient.StreamInfo.FrameRate;
            }
            return 0;
        }

        /// <summary>
        /// Sets the frame rate of the of the camera
        /// </summary>
        /// <param name="frameRate">number of frames</param>
        public override void SetFrameRate(double frameRate)
        {
        }

        /// <summary>
        /// Gets the emissivity setting from the camera
        /// </summary>
        /// <returns>the emissivity value as a ratio </returns>
        public override double GetEmissivity()
        {
            if (IsConnected)
            {
                return _simClient.StreamInfo.Emissivity;
            }
            return 0;
        }

        /// <summary>
        /// Sets the emissivity setting of the camera.
        /// </summary>
        /// <param name="emissivity">the emissivity height as a ratio between 0 and 1</param>
        public override void SetEmissivity(double emissivity)
        {
        }

        /// <summary>
        /// Returns the camera settings for the appropriate temperature compensation.
        /// </summary>
        /// <returns></returns>
        public override BackgroundMode GetBackgroundTemperatureMode()
        {
            return BackgroundMode.UseAmbientAsBackground;
        }

        public override void SetBackgroundTemperatureMode(BackgroundMode temperatureMode)
        {
        }

        /// <summary>
        /// Gets the background temperature of the camera setting.
        /// </summary>
        /// <returns></returns>
        public override double GetBackgroundTemperature()
        {
            return 0;
        }

        /// <summary>
        /// Sets the background temperature of the camera setting.
        /// </summary>
        /// <param name="temperature"></param>
        public override void SetBackgroundTemperature(double temperature)
        {
        }

        /// <summary>
        /// Gets the camera temperature from the device
        /// </summary>
        /// <returns></returns>
        public override double GetCameraTemperature()
        {
            if (IsConnected)
            {
                return _simClient.StreamInfo.CameraAmbient;
            }
            return 0;
        }

        public override DateTime GetCameraCalibrationDate()
        {
            return DateTime.Now.AddYears(1);
        }

        public override double[] GetTemperatureRange()
        {
            if (IsConnected)
            {
                double[] ranges = new double[] {
                    _simClient.StreamInfo.CameraMinTemp,
                    _simClient.StreamInfo.CameraMaxTemp
                };
                _cameraMinTempRangeC = ranges[0];
                _cameraMaxTempRangeC = ranges[1];
                return ranges;
            }

            _cameraMinTempRangeC = 200;
            _cameraMaxTempRangeC = 1200;
            return new double[] { 200, 1200 };
        }

        public override FrameDataType FrameDataType
        {
            get
            {
                if (IsConnected)
                {
                    return (FrameDataType)_simClient.StreamInfo.FrameDataType;
                }

                return FrameDataType.Blackbody_LBC7plus; //default
            }
        }
        /// <summary>
        /// Gets the resolution of the device in pixels - couldn't find a way to get this from device, this is hard coding what needs to change later on
        /// </summary>
        public override int[] GetCameraResolution()
        {
            if (IsConnected)
            {
                return new int[] { _simClient.StreamInfo.FrameWidth, _simClient.StreamInfo.FrameHeight };
            }

            return new int[] { 384, 288 };
        }

        /// <summary>
        /// Gets the cameras MAC Address
        /// </summary>
        public override string GetCameraMacAddress()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the name of the calibration label, 1 or 2
        /// </summary>
        /// <returns></returns>
        public override string GetCalibrationLabel(int calibrationLabelNum)
        {
            if (calibrationLabelNum == 2 || string.IsNullOrEmpty(_simClient.StreamInfo.CalLabel1))
            {
                return _simClient.StreamInfo.CalLabel2;
            }
            else
            {
                return _simClient.StreamInfo.CalLabel1;
            }
        }

        public override double GetWindowTransmissionFactor()
        {
            if (IsConnected)
            {
                return ((double)_simClient.StreamInfo.WindowsTransmission) / 1000; // stored*1000
            }
            return 1;
        }

        public override void SetWindowTransmissionFactor(double transmissionFactor)
        {
        }

        /// <summary>
        /// Saves the loaded device's settings
        /// </summary>
        public override void SaveSettings()
        {
        }

        public override string TagIdPrefix
        {
            get { return _tagIdPrefix; }
        }

        public override void SetIPAddress(bool isDhcp, IPAddress ipAddress, IPAddress subnetMask)
        {
        }

        protected override CameraFeatureFlags GetCameraFeatures()
        {
            return CameraFeatureFlags.None ;
        }

        #endregion
        #endregion
    }
}
