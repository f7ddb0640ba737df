/*
 * Drives a device calibration window. Assigning Device reads the device's mode, units, LED state
 * and focus, then starts a background thread. That thread polls detector temperatures and
 * correction factors every 500 ms until a cancel action clears its flag. The window's step
 * commands all go through ProcessCalibrationAction, which sends most actions straight to the
 * device but queues lab and field calibration on pool threads that raise running flags while they
 * work. After each action the calibration status is read back from the device. Command failures
 * are logged and shown through ExceptionWindowDialog, while polling failures are swallowed and
 * retried on the next pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api.Level2;
using DalneTec.Devices.System5.Api;
using DalneTec.Devices.System5.UI.Resources;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Commands;
using Prism.Mvvm;
using DalneTec.UI.Wpf.Enums;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    internal class CalibrationWindowViewModel : BindableBase
    {
        /// <summary>
        /// Loop condition for ReadTemperatures. It is set true whenever a device is assigned and
        /// cleared only by a CancelCalibration action.
        /// </summary>
        private bool _runTempThread = true;
        /// <summary>
        /// The polling thread started by ReadDeviceSettings. After cancel the reference is dropped,
        /// and the loop ends on its own once it next checks the flag.
        /// </summary>
        private Thread _temperatureThread;

        private Api.System5 _device;
        /// <summary>
        /// Assigning a device queries it at once and starts a new polling thread, so the device
        /// must be ready to answer before it is set.
        /// </summary>
        internal Api.System5 Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
        }


        /// <summary>
        /// Every command handler shows caught exceptions through this dialog, so it must be
        /// assigned before any command can fail.
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        #region Commands

        public ICommand NextCommand { get; private set; }
        public ICommand BackCommand { get; private set; }
        public ICommand ApplyCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }
        public ICommand FocusCommand { get; private set; }
        public ICommand ToggleLedCommand { get; private set; }
        public ICommand LoadImageCommand { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the calibration kind chosen for the window; nothing in this class reads it.
        /// </summary>
        private CalibrationEnum _calibrationType;
        public CalibrationEnum CalibrationType
        {
            get
            {
                return _calibrationType;
            }
            set
            {
                _calibrationType = value;
                RaisePropertyChanged(nameof(CalibrationType));
            }
        }

        /// <summary>
        /// Refreshed from the device at the end of every ProcessCalibrationAction call.
        /// </summary>
        private string _calibrationStatus;
        public string CalibrationStatus
        {
            get
            {
                return _calibrationStatus;
            }
            set
            {
                _calibrationStatus = value;
                RaisePropertyChanged(nameof(CalibrationStatus));
            }
        }

        /// <summary>
        /// Starts true and is cleared only when a lab calibration returns a non-blank value list.
        /// </summary>
        private bool _isMValuesUnavailable = true;
        public bool IsMValuesUnavailable
        {
            get
            {
                return _isMValuesUnavailable;
            }
            set
            {
                _isMValuesUnavailable = value;
                RaisePropertyChanged(nameof(IsMValuesUnavailable));
            }
        }

        private bool _isLabCalibrationRunning;
        public bool IsLabCalibrationRunning
        {
            get
            {
                return _isLabCalibrationRunning;
            }
            set
            {
                _isLabCalibrationRunning = value;
                RaisePropertyChanged(nameof(IsLabCalibrationRunning));
            }
        }

        private bool _isFieldCalibrationRunning;
        public bool IsFieldCalibrationRunning
        {
            get
            {
                return _isFieldCalibrationRunning;
            }
            set
            {
                _isFieldCalibrationRunning = value;
                RaisePropertyChanged(nameof(IsFieldCalibrationRunning));
            }
        }

        /// <summary>
        /// ReadMValues replaces this collection whole rather than editing it, so the setter's
        /// change notification is what updates the view.
        /// </summary>
        private ObservableCollection<String> _calibrationMValuesCollection = new ObservableCollection<String>();
        public ObservableCollection<String> CalibrationMValuesCollection
        {
            get
            {
                return _calibrationMValuesCollection;
            }
            set
            {
                _calibrationMValuesCollection = value;
                RaisePropertyChanged(nameof(CalibrationMValuesCollection));
            }
        }

        /// <summary>
        /// Sent to the device by OnNext just before each Next step.
        /// </summary>
        private double _referenceTemperature;
        public double ReferenceTemperature
        {
            get
            {
                return _referenceTemperature;
            }
            set
            {
                _referenceTemperature = value;
                RaisePropertyChanged(nameof(ReferenceTemperature));
            }
        }

        private string _units;
        public string Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
                RaisePropertyChanged(nameof(Units));
            }
        }

        /// <summary>
        /// Written from the polling thread roughly twice a second while it runs.
        /// </summary>
        private double _detector1Temp;
        public double Detector1Temp
        {
            get
            {
                return _detector1Temp;
            }
            set
            {
                _detector1Temp = value;
                RaisePropertyChanged(nameof(Detector1Temp));
            }
        }

        private double _detector2Temp;
        public double Detector2Temp
        {
            get
            {
                return _detector2Temp;
            }
            set
            {
                _detector2Temp = value;
                RaisePropertyChanged(nameof(Detector2Temp));
            }
        }

        /// <summary>
        /// Derived from the device mode when the device is assigned: mode 3 or above gives true,
        /// and mode 2 gives false.
        /// </summary>
        private bool _isMultiDetectorDevice;
        public bool IsMultiDetectorDevice
        {
            get
            {
                return _isMultiDetectorDevice;
            }
            set
            {
                _isMultiDetectorDevice = value;
                RaisePropertyChanged(nameof(IsMultiDetectorDevice));
            }
        }
        
        private double _correctionFactor1;
        public double CorrectionFactor1
        {
            get
            {
                return _correctionFactor1;
            }
            set
            {
                _correctionFactor1 = value;
                RaisePropertyChanged(nameof(CorrectionFactor1));
            }
        }

        private double _correctionFactor2;
        public double CorrectionFactor2
        {
            get
            {
                return _correctionFactor2;
            }
            set
            {
                _correctionFactor2 = value;
                RaisePropertyChanged(nameof(CorrectionFactor2));
            }
        }

        private bool _isLEDState;
        public bool IsLEDState
        {
            get
            {
                return _isLEDState;
            }
            set
            {
                _isLEDState = value;
                RaisePropertyChanged(nameof(IsLEDState));
            }
        }

        private bool _isImageLoading;
        public bool IsImageLoading
        {
            get
            {
                return _isImageLoading;
            }
            set
            {
                _isImageLoading = value;
                RaisePropertyChanged(nameof(IsImageLoading));
            }
        }

        private string _imageFilePath;
        public string ImageFilePath
        {
            get
            {
                return _imageFilePath;
            }
            set
            {
                _imageFilePath = value;
                RaisePropertyChanged(nameof(ImageFilePath));
            }
        }

        /// <summary>
        /// Refreshed by the polling loop together with both correction factors.
        /// </summary>
        private bool _isCorrectionFactorValid;
        public bool IsCorrectionFactorValid
        {
            get
            {
                return _isCorrectionFactorValid;
            }
            set
            {
                _isCorrectionFactorValid = value;
                RaisePropertyChanged(nameof(IsCorrectionFactorValid));
            }
        }
        
        /// <summary>
        /// Read from the device on assignment; FocusCommand sends the current value back.
        /// </summary>
        private short _focus;
        public short Focus
        {
            get
            {
                return _focus;
            }
            set
            {
                _focus = value;
                RaisePropertyChanged(nameof(Focus));
            }
        }

        #endregion

        /// <summary>
        /// Wires each command to its handler. Every handler that can fail catches its own
        /// exception, so a command failure never reaches the view.
        /// </summary>
        public CalibrationWindowViewModel()
        {
            ApplyCommand = new DelegateCommand(OnApply);
            ExitCommand = new DelegateCommand(OnExit);
            BackCommand = new DelegateCommand(OnBack);
            NextCommand = new DelegateCommand(OnNext);
            FocusCommand = new DelegateCommand(OnFocus);
            ToggleLedCommand = new DelegateCommand(OnToggleLed);
        }

        /// <summary>
        /// Passes the image request straight to the device; this requires Device to be assigned
        /// first.
        /// </summary>
        public async Task<Stream> RequestJPEGAsync()
        {
            return await _device.RequestJPEGAsync();
        }

        /// <summary>
        /// Called only from the Device setter, so the device fields are read before the polling
        /// thread can use them.
        /// </summary>
        private void ReadDeviceSettings()
        {
            IsMultiDetectorDevice = _device.GetEnMode() > 2;
            Units = _device.GetTemperatureUnits();
            IsLEDState = _device.GetLEDState();
            Focus = _device.GetFocus();

            // Reset so that a device assigned after a cancel gets a running loop again.
            _runTempThread = true;
            //Start the temperature reading thread.
            _temperatureThread = new Thread(ReadTemperatures);
            _temperatureThread.Start();
        }

        /// <summary>
        /// Applying the calibration sends the End action. The Exit and Back handlers below follow
        /// the same pattern with CancelCalibration and Back.
        /// </summary>
        private void OnApply()
        {
            try
            {
                ProcessCalibrationAction(System5CalibrationActions.End);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to apply correction", ex, nameof(OnApply));
                var eVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(eVm);
            }
        }

        private void OnExit()
        {
            try
            {
                // Cancelling also stops temperature polling; see ProcessCalibrationAction.
                ProcessCalibrationAction(System5CalibrationActions.CancelCalibration);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to exit calibration", ex, nameof(OnExit));
                var eVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(eVm);
            }
        }

        private void OnBack()
        {
            try
            {
                ProcessCalibrationAction(System5CalibrationActions.Back);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to go back in calibration", ex, nameof(OnBack));
                var eVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(eVm);
            }
        }

        private void OnNext()
        {
            try
            {
                // The reference temperature goes to the device before the Next action, so that
                // step uses the value just entered. If this call throws, Next is never sent.
                Device.SetReferenceTemperature(ReferenceTemperature);

                ProcessCalibrationAction(System5CalibrationActions.Next);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to go next in calibration", ex, nameof(OnNext));
                var eVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(eVm);
            }
        }

        private void OnFocus()
        {
            try
            {
                _device.SetFocus(Focus);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to focus device", ex, nameof(OnFocus));
                var eVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(eVm);
            }
        }

        private void OnToggleLed()
        {
            try
            {
                // The bound flag is flipped first, and its new value is what the device receives.
                IsLEDState = !IsLEDState;
                _device.SetLEDState(IsLEDState);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to toggle LED state", ex, nameof(OnToggleLed));
                var eVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(eVm);
            }
        }

        /// <summary>
        /// Runs on its own thread, so every property set here raises change notifications off the
        /// UI thread.
        /// </summary>
        private void ReadTemperatures(object state)
        {
            while (_runTempThread)
            {
                try
                {
                    Api.DeviceData.LiveReadings livereadings = _device.GetLiveReadings();
                    // With no live readings, the temperatures keep their last values but the
                    // correction factors are still refreshed.
                    if (livereadings != null)
                    {
                        Detector1Temp = livereadings.D1Temperature.Value;
                        Detector2Temp = livereadings.D2Temperature.Value;
                    }

                    CorrectionFactor1 = _device.GetCorrectionFactor1();
                    CorrectionFactor2 = _device.GetCorrectionFactor2();
                    IsCorrectionFactorValid = Device.IsCorrectionFactorValid();
                }
                catch (Exception)
                {
                }
                // Reached after both success and failure, so a device that keeps failing is
                // retried no more than twice a second.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Lab and field calibration are queued and this method returns before they finish, so the
        /// status read at the end may predate their result. Every other action runs synchronously
        /// on the caller's thread.
        /// </summary>
        internal void ProcessCalibrationAction(System5CalibrationActions calibrationAction)
        {
            if (calibrationAction == System5CalibrationActions.LabCalibration)
                ThreadPool.QueueUserWorkItem(ReadMValues);
            else if (calibrationAction == System5CalibrationActions.FieldCalibration)
                ThreadPool.QueueUserWorkItem(DoFieldCalibration);
            else
                Device.CalibrationAction((short)calibrationAction);

            // Only a cancel stops polling. Back, Next and End leave the thread running.
            if (calibrationAction == System5CalibrationActions.CancelCalibration)
            {
                _runTempThread = false;
                _temperatureThread = null;
            }

            // Read after every action, including the queued ones, which may still be running.
            CalibrationStatus = _device.GetCalibrationStatus();
        }

        /// <summary>
        /// The running flag brackets the device call so the view can show progress. If the call
        /// throws, the error is logged on this pool thread and the flag is cleared.
        /// </summary>
        private void DoFieldCalibration(object state)
        {
            IsFieldCalibrationRunning = true;
            try
            {
                Device.CalibrationAction((short)System5CalibrationActions.FieldCalibration);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to run field calibration", ex, nameof(DoFieldCalibration));
            }
            finally
            {
                IsFieldCalibrationRunning = false;
            }
        }

        /// <summary>
        /// Runs a lab calibration on a pool thread and then reads the comma-separated values it
        /// produces. For example, "20.5,30,40" becomes three entries. A blank or whitespace result
        /// leaves the previous list and IsMValuesUnavailable unchanged. Errors are only logged, and
        /// the running flag is cleared in every case.
        /// </summary>
        private void ReadMValues(object state)
        {
            IsLabCalibrationRunning = true;
            try
            {
                Device.CalibrationAction((short)System5CalibrationActions.LabCalibration);
                String str = Device.GetLabCalibrationTemperatures();
                if (!String.IsNullOrWhiteSpace(str))
                {
                    // No trimming is done, so spaces after commas stay in the entries.
                    CalibrationMValuesCollection = new ObservableCollection<String>(str.Split(',').ToList());
                    IsMValuesUnavailable = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to run lab calibration", ex, nameof(ReadMValues));
            }
            finally
            {
                IsLabCalibrationRunning = false;
            }
        }

    }
}
