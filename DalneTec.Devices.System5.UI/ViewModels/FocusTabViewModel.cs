/*
 * Shows and edits the LED state, LED flash rate and focus of a System5 device, plus a
 * field-of-view value derived from the instrument type. Assigning Device reads all values from the
 * device, SaveCommand writes them back, waits for the instrument and reads them again, and
 * ReloadCommand only reads. FocusDuplicate holds the focus last read from the device, so comparing
 * it with Focus tells whether a focus change is pending.
 */
using System;
using System.Threading;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.System5.Api;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class FocusTabViewModel : BindableBase
    {
        public IDialogService ExceptionWindowDialog { get; set; }

        private Api.System5 _device;

        /// <summary>
        /// The read in this setter has no try block, so a device error here reaches the code that
        /// assigned Device instead of the exception dialog.
        /// </summary>
        internal Api.System5 Device
        {
            get => _device;
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
        }

        private bool _isLEDState;

        public bool IsLEDState
        {
            get => _isLEDState;
            set
            {
                _isLEDState = value;
                RaisePropertyChanged(nameof(IsLEDState));
            }
        }

        private short _ledFlashRate;

        public short LEDFlashRate
        {
            get => _ledFlashRate;
            set
            {
                _ledFlashRate = value;
                RaisePropertyChanged(nameof(LEDFlashRate));
            }
        }

        private short _focus;

        public short Focus
        {
            get => _focus;
            set
            {
                _focus = value;
                RaisePropertyChanged(nameof(Focus));
            }
        }

        /// <summary>
        /// Set together with Focus on every read; the focus write and the longer save delay happen
        /// only when the two differ.
        /// </summary>
        private short _focusDuplicate;

        public short FocusDuplicate
        {
            get => _focusDuplicate;
            set
            {
                _focusDuplicate = value;
                RaisePropertyChanged(nameof(FocusDuplicate));
            }
        }

        private string _instrumentType;

        /// <summary>
        /// UpdateFOV runs before the change notification, so Fov is already updated when listeners
        /// of InstrumentType react.
        /// </summary>
        public string InstrumentType
        {
            get => _instrumentType;
            set
            {
                _instrumentType = value;
                UpdateFOV();
                RaisePropertyChanged(nameof(InstrumentType));
            }
        }

        private int _fov;

        public int Fov
        {
            get => _fov;
            set
            {
                _fov = value;
                RaisePropertyChanged(nameof(Fov));
            }
        }

        public FocusTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
        }

        public System.Windows.Input.ICommand SaveCommand { get; private set; }

        public System.Windows.Input.ICommand ReloadCommand { get; private set; }

        /// <summary>
        /// Maps the instrument type name to a field of view of 200, 100 or 50; for example
        /// "Marathon_MM5" gives 100. A name that fails to parse leaves the enum's default value,
        /// and a type in none of the three groups leaves Fov at whatever it held before.
        /// </summary>
        private void UpdateFOV()
        {
            SpotInstruments instrumentType;
            Enum.TryParse(InstrumentType, out instrumentType);

            if ((instrumentType == SpotInstruments.Marathon_MM3) || (instrumentType == SpotInstruments.Marathon_MMxHT) ||
                (instrumentType == SpotInstruments.Marathon_MM3J) || (instrumentType == SpotInstruments.Marathon_MM4LX) ||
                (instrumentType == SpotInstruments.WT3) || (instrumentType == SpotInstruments.Marathon_MM4Jgraph))
            {
                Fov = 200;
            } else if ((instrumentType == SpotInstruments.LT3) || (instrumentType == SpotInstruments.Marathon_MM5LX) ||
            (instrumentType == SpotInstruments.WT3LS) || (instrumentType == SpotInstruments.Marathon_MM5))
            {
                Fov = 100;
            } else if ((instrumentType == SpotInstruments.UX20Series) || (instrumentType == SpotInstruments.MicrocalIrM) ||
            (instrumentType == SpotInstruments.MicrocalIrScanM))
            {
                Fov = 50;
            }
        }

        /// <summary>
        /// Writes, waits and reads back on the calling thread; with a changed focus the wait is
        /// 2000 plus 100 ms, otherwise 100 ms. Any failure in the write, wait or read is logged and
        /// shown in the exception dialog.
        /// </summary>
        private void OnSave()
        {
            try
            {
                WriteDeviceSettings();

                // Focus triggers a autoshutter close & open when changed, so sleep
                if (Focus != FocusDuplicate)
                    Thread.Sleep(2000);
                Thread.Sleep(100);

                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable write device settings", ex, "OnSave");
                var error = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(error);
            }
        }

        private void OnReload()
        {
            try
            {
                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable read device settings", ex, "OnReload");
                var error = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(error);
            }
        }

        private void ReadDeviceSettings()
        {
            if (_device == null)
                return;

            IsLEDState = _device.GetLEDState();
            LEDFlashRate = _device.GetLEDFlashRate();
            InstrumentType = _device.GetInstrumentType();
            // Both values come from one device read, so right after loading there is no pending
            // focus change.
            Focus = FocusDuplicate = _device.GetFocus();
        }

        private void WriteDeviceSettings()
        {
            if (_device == null)
                return;

            _device.SetLEDFlashRate(LEDFlashRate);
            _device.SetLEDState(IsLEDState);

            // An unchanged focus is not sent, which avoids the shutter cycle noted in OnSave.
            if (Focus != FocusDuplicate)
                _device.SetFocus(Focus);
        }
    }
}
