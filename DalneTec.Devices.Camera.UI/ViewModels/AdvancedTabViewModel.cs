/*
 * Presents a camera's frame integration settings and a raw tunnel command for editing. Filter
 * temperatures are converted between the device's Celsius values and the user's display unit.
 * Assigning Device reads the settings at once, Reload reads them again, and Save writes the edited
 * values, waits 100 ms and reads them back so the view shows what the device now reports. While
 * both filters are on, their setters keep the two limits apart, which is why loading switches the
 * filters off before setting the limits. The tunnel command sends the typed command and password
 * to the device and shows its reply.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api.Level2;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalneTec.Devices.Camera.UI.ViewModels
{
    public class AdvancedTabViewModel : BindableBase
    {
        private DalneTec.Common.Settings.DisplaySettings _displaySettings;

        private CameraBase _device;
        private Cameras _cameraType;

        private string _tunnelCommandText;
        private string _tunnelPasswordText;
        private string _tunnelResponseText;

        private bool _isImageIntegrationEnabled = false;
        private int _integrationFrames;


        /// <summary>
        /// Choices offered for IntegrationFrames, each a power of two from 2 to 32.
        /// </summary>
        private int[] _integrationFramesList = new int[] { 2, 4, 8, 16, 32 };


        private bool _isFilterAbove;
        private int _filterAbove;

        private bool _isFilterBelow;
        private int _filterBelow;

        public AdvancedTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
            SendTunnelCommand = new DelegateCommand(OnTunnel);

            // The display settings come from the service locator, so it must be set up before this
            // view model is built. The unit is read again on every load and save, so a unit change
            // applies from the next one.
            _displaySettings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings;
        }

        public CameraBase Device
        {
            get => _device;
            // Reads the device's settings as soon as a device is assigned. Assigning null leaves
            // the shown values as they were, because ReadDeviceSettings returns early.
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
        }

        public ICommand SaveCommand { get; private set; }

        public ICommand ReloadCommand { get; private set; }

        public ICommand SendTunnelCommand { get; private set; }

        public Cameras CameraType
        {
            get { return _cameraType; }
            set
            {
                _cameraType = value;
                RaisePropertyChanged(nameof(CameraType));
            }
        }

        /// <summary>
        /// Read from the display settings on every get and never raised, so the view sees a unit
        /// change only when it reads the property again.
        /// </summary>
        public string Units
        {
            get { return _displaySettings.TemperatureUnits.ToString(); }
        }

        public string TunnelCommandText
        {
            get { return _tunnelCommandText; }
            set
            {
                _tunnelCommandText = value;
                RaisePropertyChanged(nameof(TunnelCommandText));
            }
        }

        public string TunnelPasswordText
        {
            get { return _tunnelPasswordText; }
            set
            {
                _tunnelPasswordText = value;
                RaisePropertyChanged(nameof(TunnelPasswordText));
            }
        }

        public string TunnelResponseText
        {
            get { return _tunnelResponseText; }
            set
            {
                _tunnelResponseText = value;
                RaisePropertyChanged(nameof(TunnelResponseText));
            }
        }


        public bool IsImageIntegrationEnabled
        {
            get => _isImageIntegrationEnabled;
            set
            {
                _isImageIntegrationEnabled = value;
                RaisePropertyChanged(nameof(IsImageIntegrationEnabled));
            }
        }

        public int IntegrationFrames
        {
            get => _integrationFrames;
            set
            {
                _integrationFrames = value;
                RaisePropertyChanged(nameof(IntegrationFrames));
            }
        }

        public int[] IntegrationFramesList
        {
            get => _integrationFramesList;
            set
            {
                _integrationFramesList = value;
                RaisePropertyChanged(nameof(IntegrationFramesList));
            }
        }

        public bool IsFilterAbove
        {
            get => _isFilterAbove;
            set
            {
                _isFilterAbove = value;
                RaisePropertyChanged(nameof(IsFilterAbove));
            }
        }

        /// <summary>
        /// While the below filter is on, a value is kept only if it is strictly greater than
        /// FilterBelow, and a rejected value raises nothing. For example, with FilterBelow at 20,
        /// setting 20 is ignored and 21 is kept. With the below filter off, any value is taken.
        /// </summary>
        public int FilterAbove
        {
            get => _filterAbove;
            set
            {
                if (_isFilterBelow)
                {
                    if (value > _filterBelow)
                    {
                        _filterAbove = value;
                        RaisePropertyChanged(nameof(FilterAbove));
                    }
                }
                else
                {
                    _filterAbove = value;
                    RaisePropertyChanged(nameof(FilterAbove));
                }
            }
        }

        public bool IsFilterBelow
        {
            get => _isFilterBelow;
            set
            {
                _isFilterBelow = value;
                RaisePropertyChanged(nameof(IsFilterBelow));
            }
        }

        /// <summary>
        /// Mirror of FilterAbove: while the above filter is on, only a value strictly less than
        /// FilterAbove is kept. With FilterAbove at 80, setting 80 is ignored and 79 is taken.
        /// </summary>
        public int FilterBelow
        {
            get => _filterBelow;
            set
            {
                if (_isFilterAbove)
                {
                    if (value < _filterAbove)
                    {
                        _filterBelow = value;
                        RaisePropertyChanged(nameof(FilterBelow));
                    }
                }
                else
                {
                    _filterBelow = value;
                    RaisePropertyChanged(nameof(FilterBelow));
                }
            }
        }

        #region Private

        private void OnReload()
        {
            ReadDeviceSettings();
        }

        /// <summary>
        /// Blocks the calling thread for 100 ms between the write and the read-back.
        /// </summary>
        private void OnSave()
        {
            WriteDeviceSettings();
            Task.Delay(100).Wait();
            // Read back the settings
            ReadDeviceSettings();
        }

        private void OnTunnel()
        {
            // Does nothing without a device or when the command is blank or whitespace. The
            // password is passed as it stands, even when empty or null.
            if (_device != null && !string.IsNullOrWhiteSpace(_tunnelCommandText))
                TunnelResponseText = _device.Tunnel(_tunnelPasswordText, _tunnelCommandText);
        }

        private void ReadDeviceSettings()
        {
            if (_device == null)
                return;

            var unit = _displaySettings.TemperatureUnits;

            //Type
            CameraType = _device.GetCameraType();

            // Image integration
            FrameIntegration frameIntegration = _device.GetFrameIntegrationSettings();

            IsImageIntegrationEnabled = frameIntegration.IsImageIntegrationEnabled;
            IntegrationFrames = frameIntegration.IntegratedFrames;
            // Both filters are switched off first so the guarded FilterAbove and FilterBelow
            // setters accept the loaded limits, whatever the old ones were. The device's own flags
            // are restored only after both limits are in place.
            IsFilterAbove = false;
            IsFilterBelow = false;
            // The device holds limits in Celsius. They are converted to the display unit and
            // rounded with Math.Round's default half-to-even rule, so 36.5 becomes 36 and 37.5
            // becomes 38.
            FilterAbove = (int)Math.Round(TemperatureConverter.ConvertValue(frameIntegration.FilterAbove, TemperatureUnits.C, unit, false));
            FilterBelow = (int)Math.Round(TemperatureConverter.ConvertValue(frameIntegration.FilterBelow, TemperatureUnits.C, unit, false));
            IsFilterAbove = frameIntegration.IsFilterAbove;
            IsFilterBelow = frameIntegration.IsFilterBelow;

        }

        private void WriteDeviceSettings()
        {
            if (_device == null)
                return;


            var unit = _displaySettings.TemperatureUnits;


            // Image integration
            var integrationSettings = new FrameIntegration(_isImageIntegrationEnabled,
                _integrationFrames, _isFilterAbove, (int)Math.Round(TemperatureConverter.ConvertValue(_filterAbove, unit, TemperatureUnits.C, false)), _isFilterBelow,
                (int)Math.Round(TemperatureConverter.ConvertValue(_filterBelow, unit, TemperatureUnits.C, false)));
            // The filter limits in these settings were converted from the display unit back to
            // Celsius and rounded to whole degrees, the reverse of ReadDeviceSettings.
            _device.SetFrameIntegrationSettings(integrationSettings);

            _device.SaveSettings();
        }

        #endregion
    }
}
