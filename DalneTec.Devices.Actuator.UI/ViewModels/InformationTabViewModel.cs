/*
 * Backs the information tab of the actuator settings view. It reads the firmware version, scan
 * temperature range, limit positions, temperature units and name from an Actuator into bindable
 * properties. Assigning Device reads these values at once. Reload re-reads them, Save writes a
 * changed name and then reads back, and Factory Reset calls the device's reset. Command failures
 * are logged through ErrorLogService and shown in an exception window through
 * ExceptionWindowDialog, which the owning view must set before any command runs.
 */
using DalneTec.Common;
using DalneTec.Devices.Actuator.Api;
using DalneTec.DALTATO.Common;
using IDialogService = DalneTec.DALTATO.Common.IDialogService;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading;
using System.Windows.Input;

namespace DalneTec.Devices.Actuator.UI.ViewModels
{
    public class InformationTabViewModel : BindableBase
    {
		#region Fields
		
		/// <summary>
		/// Shared by every command; while it is null, reads, writes and resets all return without
		/// doing anything.
		/// </summary>
		private DalneTec.Devices.Actuator.Api.Actuator _device;
		private string _firmwareVersion;
		private double _minTemp;
		private double _maxTemp;
		private string _tempUnits;
		private double _startLimit;
		private double _endLimit;
        private string _deviceName;
        /// <summary>
        /// Holds the name the user edits, while DeviceName keeps the name last read from the
        /// device, so that a save can compare the two.
        /// </summary>
        private string _newDeviceName;

        #endregion Fields

        #region Constructors
        public InformationTabViewModel()
        {
            ReloadCommand = new DelegateCommand(OnReadDeviceSettings);
            SaveCommand = new DelegateCommand(OnSaveSettings);
            FactoryResetCommand = new DelegateCommand(OnFactoryReset);
        }
        #endregion Constructors

        #region Properties

        public ICommand ReloadCommand { get; set; }
        public ICommand SaveCommand { get; set; }
		public ICommand FactoryResetCommand { get; set; }
		public IDialogService ExceptionWindowDialog { get; set; }

		/// <summary>
		/// Setting this re-reads every displayed value immediately; that read is not wrapped in a
		/// try block here, so device errors reach whoever assigns the property.
		/// </summary>
		internal Api.Actuator Device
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

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { _firmwareVersion = value; RaisePropertyChanged(nameof(FirmwareVersion)); }
        }

        public double MinTemp
        {
            get { return _minTemp; }
            set { _minTemp = value; RaisePropertyChanged(nameof(MinTemp)); }
        }

        public double MaxTemp
        {
            get { return _maxTemp; }
            set { _maxTemp = value; RaisePropertyChanged(nameof(MaxTemp)); }
        }

        public string TempUnits
        {
            get { return _tempUnits; }
            set { _tempUnits = value; RaisePropertyChanged(nameof(TempUnits)); }
        }

        public double StartLimit
        {
            get { return _startLimit; }
            set { _startLimit = value; RaisePropertyChanged(nameof(StartLimit)); }
        }

        public double EndLimit
        {
            get { return _endLimit; }
            set { _endLimit = value; RaisePropertyChanged(nameof(EndLimit)); }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; RaisePropertyChanged(nameof(DeviceName)); }
        }

        public string NewDeviceName
        {
            get { return _newDeviceName; }
            set { _newDeviceName = value; RaisePropertyChanged(nameof(NewDeviceName)); }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Does not re-read afterwards, so the shown values stay as they were until Reload runs or
        /// Device is assigned again.
        /// </summary>
        private void OnFactoryReset()
		{
			if (_device == null) return;
			try
			{
				_device.FactoryReset();
			}
			catch (Exception ex)
			{
				ErrorLogService.Error(
									  GetType(),
									  "Unable reset device",
									  ex,
									  nameof(OnFactoryReset));

				var exceptionViewModel = new ExceptionWindowViewModel(ex);
				ExceptionWindowDialog.ShowDialog(exceptionViewModel);
			}
		}
		private void OnReadDeviceSettings()
        {
            try
            {
                ReadDeviceSettings();
            }
            catch(Exception ex)
            {
                ErrorLogService.Error(
                                      GetType(),
                                      "Unable read device settings",
                                      ex,
                                      nameof(OnReadDeviceSettings));
                
                var exceptionViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionViewModel);
            }
        }

        private void OnSaveSettings()
        {
            try
            {
                WriteDeviceSettings();
                // Waits 100 ms on the calling thread and then reads back, so the fields show what
                // the device reports after the write rather than what was typed.
                Thread.Sleep(100);
                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(
                                      GetType(),
                                      "Unable write device settings",
                                      ex,
                                      nameof(OnSaveSettings));

                var exceptionViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionViewModel);
            }
        }


        private void ReadDeviceSettings()
        {
            if (_device == null) return;

            FirmwareVersion = _device.GetFirmwareVersion();
			MinTemp = _device.GetScanMinTemp();
			MaxTemp = _device.GetScanMaxTemp();
			StartLimit = _device.GetLimitStartPosition();
			EndLimit = _device.GetLimitEndPosition();
			TempUnits = _device.GetTemperatureUnits();
            // Both names get the same value, so a save right after a read changes nothing unless
            // NewDeviceName has been edited.
            DeviceName = NewDeviceName = _device.GetName();
        }

        private void WriteDeviceSettings()
        {
            if (_device == null) return;

            // Example: a read sets both names to "Pump A"; the user types "Pump B", so the names
            // differ and the new one is not blank, and SetName runs. A blank or whitespace entry
            // is ignored and the name is kept.
            if(DeviceName != NewDeviceName && !string.IsNullOrWhiteSpace(NewDeviceName))
            {
                _device.SetName(NewDeviceName);
            }
        }

        #endregion Methods
    }
}
