/*
 * Shows read-only camera information: identity, connection, firmware, calibration, temperature
 * range and camera temperature in the display unit, MAC address, frame rate and frame processing
 * times. Assigning Device or running Reload reads all of it once. The first such read with a
 * device also starts a background thread that refreshes the frame rate and processing times every
 * second. Dispose ends that loop by clearing a flag the thread checks on each pass, and the loop's
 * property changes are raised on that background thread.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api.Level2;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading;
using System.Windows.Input;

namespace DalneTec.Devices.Camera.UI.ViewModels
{
    public class InformationTabViewModel : BindableBase, IDisposable
    {

        #region Private Fields
        private DalneTec.Common.Settings.DisplaySettings _displaySettings;
        /// <summary>
        /// Checked at the top of every polling pass; only Dispose clears it.
        /// </summary>
        private bool _runframeRateThread = true;
        private Thread _frameRateThread;
        private bool _disposed = false;
        private string _connectionStatus;
        private string _deviceName = string.Empty;
        private Cameras _cameraType = Cameras.Unknown;
        private string _firmwareVersion = string.Empty;
        private string _calibrationDate = string.Empty;
        private string _calibrationLabel1 = string.Empty;
        private string _calibrationLabel2 = string.Empty;
        private double _temperatureRangeMin;
        private double _temperatureRangeMax;
        private double _cameraTemperature;
        private double _capturedFrameRate;
        private float _frameProcessingTime;
        private Common.Imaging.FrameData.FrameStatisticsStruct _frameProcStats;
        private string _macAddress = string.Empty;
        private CameraBase _device;
        private string _temperatureUnit = string.Empty;
        #endregion

        public InformationTabViewModel()
        {
            ReloadCommand = new DelegateCommand(OnReload);

            _displaySettings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings;

            // Created here but started only by the first ReadDeviceSettings call that finds a
            // device, so no polling runs before a device is assigned. ReadFrameRate takes an
            // object, so this uses the parameterized thread start, and Start() with no argument
            // passes null.
            _frameRateThread = new Thread(ReadFrameRate);
        }

        public CameraBase Device
        {
            get => _device;
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
        }

        public ICommand ReloadCommand { get; private set; }

        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                _connectionStatus = value;
                RaisePropertyChanged(nameof(ConnectionStatus));
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                RaisePropertyChanged(nameof(DeviceName));
            }
        }

        public Common.Enumerations.Cameras CameraType
        {
            get { return _cameraType; }
            set
            {
                _cameraType = value;
                RaisePropertyChanged(nameof(CameraType));
            }
        }

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                _firmwareVersion = value;
                RaisePropertyChanged(nameof(FirmwareVersion));
            }
        }

        public string CalibrationDate
        {
            get { return _calibrationDate; }
            set
            {
                _calibrationDate = value;
                RaisePropertyChanged(nameof(CalibrationDate));
            }
        }

        public string CalibrationLabel1
        {
            get { return _calibrationLabel1; }
            set
            {
                _calibrationLabel1 = value;
                RaisePropertyChanged(nameof(CalibrationLabel1));
            }
        }

        public string CalibrationLabel2
        {
            get { return _calibrationLabel2; }
            set
            {
                _calibrationLabel2 = value;
                RaisePropertyChanged(nameof(CalibrationLabel2));
            }
        }

        public double TemperatureRangeMin
        {
            get { return _temperatureRangeMin; }
            set
            {
                _temperatureRangeMin = value;
                RaisePropertyChanged(nameof(TemperatureRangeMin));
            }
        }

        public double TemperatureRangeMax
        {
            get { return _temperatureRangeMax; }
            set
            {
                _temperatureRangeMax = value;
                RaisePropertyChanged(nameof(TemperatureRangeMax));
            }
        }

        public double CameraTemperature
        {
            get { return _cameraTemperature; }
            set
            {
                _cameraTemperature = value;
                RaisePropertyChanged(nameof(CameraTemperature));
            }
        }

        public double CapturedFrameRate
        {
            get { return _capturedFrameRate; }
            set
            {
                _capturedFrameRate = value;
                RaisePropertyChanged(nameof(CapturedFrameRate));
            }
        }

        public float ProcessingTime
        {
            get { return _frameProcessingTime; }
            set
            {
                _frameProcessingTime = value;
                RaisePropertyChanged(nameof(ProcessingTime));
            }
        }

        /// <summary>
        /// Built on each get from ProcessingTime and the last stats struct, and never set, so
        /// ReadDeviceSettings and the polling loop raise its change by hand. A ProcessingTime of
        /// 12.3456 shows as 12.346ms. The three bracketed times use N0 with no decimals, and the
        /// rest use N3.
        /// </summary>
        public string ProcessingTimeDetails
        {
            get
            {
                return $"{ProcessingTime:N3}ms" +
                    $"  ([{_frameProcStats.RXWaitTime:N0}/{_frameProcStats.ReadFrameTime:N0}/{_frameProcStats.InterframeDelayTime:N0}], {_frameProcStats.LensCorrectTime:N3}, {_frameProcStats.FrameIntegrateTime:N3}, {_frameProcStats.FrameCalculateTime:N3}, {_frameProcStats.RoiCalculateTime:N3}, {_frameProcStats.RocTime:N3})";
            }
        }

        public string MacAddress
        {
            get => _macAddress;
            // Upper-cases the value unless it is null, empty or whitespace; those are stored as
            // given.
            set
            {
                _macAddress = value;
                if (!string.IsNullOrWhiteSpace(_macAddress))
                {
                    _macAddress = _macAddress.ToUpper();
                }
                RaisePropertyChanged(nameof(MacAddress));
            }
        }

        public string TemperatureUnit
        {
            get => _temperatureUnit;
            set
            {
                _temperatureUnit = value;
                RaisePropertyChanged(nameof(TemperatureUnit));
            }
        }

        /// <summary>
        /// Clearing the flag lets the thread leave its loop after the current pass and its
        /// one-second sleep; Dispose does not wait for it. The _disposed flag makes a second call
        /// do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_frameRateThread != null)
                {
                    _runframeRateThread = false;
                    _frameRateThread = null;
                }
            }
        }

        #region Private

        private void ReadDeviceSettings()
        {
            if (_device == null)
                return;

            CameraType = _device.GetCameraType();
            ConnectionStatus = _device.GetConnectionStatus().ToString();
            FirmwareVersion = _device.GetFirmwareVersion();
            CalibrationDate = _device.GetCameraCalibrationDate().ToString();
            CalibrationLabel1 = _device.GetCalibrationLabel(1);
            CalibrationLabel2 = _device.GetCalibrationLabel(2);

            var unit = _displaySettings.TemperatureUnits;
            // Kelvin has no degree sign; Celsius, for example, is shown as "° C".
            TemperatureUnit = unit == TemperatureUnits.K ? unit.ToString() : "° " + unit.ToString();

            // The device reports the range and the camera temperature in Celsius. Element 0 of the
            // range is taken as the minimum and element 1 as the maximum, and each is converted to
            // the display unit.
            TemperatureRangeMin = TemperatureConverter.ConvertValue(_device.GetTemperatureRange()[0], TemperatureUnits.C, unit, false);
            TemperatureRangeMax = TemperatureConverter.ConvertValue(_device.GetTemperatureRange()[1], TemperatureUnits.C, unit, false);
            CameraTemperature = TemperatureConverter.ConvertValue(_device.GetCameraTemperature(), TemperatureUnits.C, unit, false);
            CapturedFrameRate = _device.GetCapturedFrameRate();
            // With no current image frame, the null-conditional yields null and GetValueOrDefault
            // gives a default stats struct.
            _frameProcStats = (_device.GetImageFrame()?.FrameData.ProcessingStats).GetValueOrDefault();
            ProcessingTime = _frameProcStats.TotalProcessTime;
            RaisePropertyChanged(nameof(ProcessingTimeDetails));

            MacAddress = _device.GetCameraMacAddress();

            // Only an unstarted thread is started, so later reloads and device changes reuse the
            // running loop. The loop reads _device on every pass, so it follows a newly assigned
            // device.
            if (_frameRateThread.ThreadState == ThreadState.Unstarted)
            {
                _frameRateThread.Start();
            }
        }

        private void OnReload()
        {
            ReadDeviceSettings();
        }


        /// <summary>
        /// Any exception in a pass is swallowed, so a failed read leaves the last shown values and
        /// the loop tries again a second later.
        /// </summary>
        private void ReadFrameRate(object state)
        {
            while (_runframeRateThread)
            {
                try
                {
                    CapturedFrameRate = _device.GetCapturedFrameRate();
                    _frameProcStats = (_device.GetImageFrame()?.FrameData.ProcessingStats).GetValueOrDefault();
                    ProcessingTime = _frameProcStats.TotalProcessTime;
                    RaisePropertyChanged(nameof(ProcessingTimeDetails));
                }
                catch (Exception) { }
                Thread.Sleep(1000); //Update every 1 second
            }
        }
        #endregion
    }
}
