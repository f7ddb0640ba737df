/*
 * Edits three alarm configurations of a camera. The frame and ambient alarms each have a parameter
 * and four thresholds; the rate-of-change (ROC) alarm has a falling and a rising threshold, plus a
 * separate time period and parameter. Loading turns each device configuration into a string and
 * assigns it to the matching string property, whose setter parses it into the configuration object
 * that later edits write into. The threshold setters keep each set strictly ordered and drop any
 * value that would break the order. Save sends all of it to the device, copies the frame and
 * ambient configs into the camera settings, waits 100 ms and reads everything back.
 */
using DalneTec.Common;
using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api.Level2;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalneTec.Devices.Camera.UI.ViewModels
{
    public class AlarmsTabViewModel : BindableBase
    {
        /// <summary>
        /// Parsed frame alarm config. The parameter and threshold setters write into it, and
        /// WriteDeviceSettings serializes it; it stays null until a configuration string parses.
        /// </summary>
        private AlarmConfiguration _frameAlarmConfig;
        private string _frameAlarmConfiguration = string.Empty;
        private AlarmParameter _frameAlarmParameter;
        private double _highAlarmThreshold;
        private double _highWarningThreshold;
        private double _lowWarningThreshold;
        private double _lowAlarmThreshold;


        private AlarmConfiguration _ambientAlarmConfig;
        private string _ambientAlarmConfiguration = string.Empty;
        private AlarmParameter _ambientAlarmParameter;
        private double _ambienthighAlarmThreshold;
        private double _ambienthighWarningThreshold;
        private double _ambientlowWarningThreshold;
        private double _ambientlowAlarmThreshold;


        private RocAlarmConfiguration _rocAlarmConfig;
        private string _rocAlarmConfigurationInfo = string.Empty;
        private TimeSpan _rocTimePeriod;
        private AlarmParameter _rocAlarmParameter;
        /// <summary>
        /// Starts at -20 while the rising threshold starts at 0, so the falling-below-rising order
        /// already holds before any configuration is loaded.
        /// </summary>
        private double _rocFallingAlarmThreshold = -20.0;
        private double _rocRisingAlarmThreshold;

        private CameraBase _device;

        private bool _isSDSView = false;

        public AlarmsTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
        }

        public CameraBase Device
        {
            get => _device;
            set
            {
                // Assigning a device loads its alarm settings at once; assigning null keeps the
                // shown values, because ReadDeviceSettings returns early.
                _device = value;
                ReadDeviceSettings();
            }
        }

        public ICommand SaveCommand { get; private set; }

        public ICommand ReloadCommand { get; private set; }

        public string FrameAlarmConfiguration
        {
            get { return _frameAlarmConfiguration; }
            set
            {
                // The string is always stored. The config and thresholds change only when the
                // string is non-empty and the parse returns a config; a null result leaves the
                // previous config and thresholds in place.
                _frameAlarmConfiguration = value;
                if (!string.IsNullOrEmpty(_frameAlarmConfiguration))
                {
                    _frameAlarmConfig = AlarmConfiguration.GetAlarmConfigurationFromString(_frameAlarmConfiguration);
                    if (_frameAlarmConfig != null)
                    {
                        // Goes through the property setter, which raises the change and also
                        // writes the value back into the newly parsed config.
                        FrameAlarmParameter = _frameAlarmConfig.Parameter;
                        // Each threshold setter checks against the current values of the others,
                        // so loaded values are written to the fields directly and then raised,
                        // keeping the whole loaded set regardless of the old ordering.
                        _highAlarmThreshold = _frameAlarmConfig.HighAlarmThreshold;
                        _highWarningThreshold = _frameAlarmConfig.HighWarningThreshold;
                        _lowWarningThreshold = _frameAlarmConfig.LowWarningThreshold;
                        _lowAlarmThreshold = _frameAlarmConfig.LowAlarmThreshold;
                        RaisePropertyChanged(nameof(HighAlarmThreshold));
                        RaisePropertyChanged(nameof(HighWarningThreshold));
                        RaisePropertyChanged(nameof(LowWarningThreshold));
                        RaisePropertyChanged(nameof(LowAlarmThreshold));
                    }
                }
            }
        }

        public AlarmParameter FrameAlarmParameter
        {
            get { return _frameAlarmParameter; }
            set
            {
                _frameAlarmParameter = value;
                RaisePropertyChanged(nameof(FrameAlarmParameter));
                _frameAlarmConfig.Parameter = _frameAlarmParameter;
            }
        }

        /// <summary>
        /// Kept only if strictly above the other three thresholds. For example, with low alarm 10,
        /// low warning 20 and high warning 80, setting 80 is dropped, while 85 is stored and copied
        /// into the frame config. A rejected value raises nothing.
        /// </summary>
        public double HighAlarmThreshold
        {
            get { return _highAlarmThreshold; }
            set
            {
                if (value > HighWarningThreshold && value > LowWarningThreshold && value > LowAlarmThreshold)
                {
                    _highAlarmThreshold = value;
                    RaisePropertyChanged(nameof(HighAlarmThreshold));
                    _frameAlarmConfig.HighAlarmThreshold = _highAlarmThreshold;
                }
            }
        }

        /// <summary>
        /// Must lie strictly between LowWarningThreshold and HighAlarmThreshold. The check against
        /// LowAlarmThreshold follows from those two whenever the set is already ordered.
        /// </summary>
        public double HighWarningThreshold
        {
            get { return _highWarningThreshold; }
            set
            {
                if (value < HighAlarmThreshold && value > LowWarningThreshold && value > LowAlarmThreshold)
                {
                    _highWarningThreshold = value;
                    RaisePropertyChanged(nameof(HighWarningThreshold));
                    _frameAlarmConfig.HighWarningThreshold = _highWarningThreshold;
                }
            }
        }

        /// <summary>
        /// Must lie strictly between LowAlarmThreshold and HighWarningThreshold, so with those at
        /// 10 and 80, setting 10 or 80 is rejected.
        /// </summary>
        public double LowWarningThreshold
        {
            get { return _lowWarningThreshold; }
            set
            {
                if (value < HighAlarmThreshold && value < HighWarningThreshold && value > LowAlarmThreshold)
                {
                    _lowWarningThreshold = value;
                    RaisePropertyChanged(nameof(LowWarningThreshold));
                    _frameAlarmConfig.LowWarningThreshold = _lowWarningThreshold;
                }
            }
        }

        /// <summary>
        /// Kept only below all three others. Together the four setters hold LowAlarm &lt;
        /// LowWarning &lt; HighWarning &lt; HighAlarm for any value a user enters.
        /// </summary>
        public double LowAlarmThreshold
        {
            get { return _lowAlarmThreshold; }
            set
            {
                if (value < HighAlarmThreshold && value < HighWarningThreshold && value < LowWarningThreshold)
                {
                    _lowAlarmThreshold = value;
                    RaisePropertyChanged(nameof(LowAlarmThreshold));
                    _frameAlarmConfig.LowAlarmThreshold = _lowAlarmThreshold;
                }
            }
        }

        public string AmbientAlarmConfiguration
        {
            get { return _ambientAlarmConfiguration; }
            set
            {
                // Same parse-and-load path as FrameAlarmConfiguration, for the ambient config. The
                // threshold fields are set directly before raising, so the guarded setters cannot
                // reject a loaded set.
                _ambientAlarmConfiguration = value;
                if (!string.IsNullOrEmpty(_ambientAlarmConfiguration))
                {
                    _ambientAlarmConfig = AlarmConfiguration.GetAlarmConfigurationFromString(_ambientAlarmConfiguration);
                    if (_ambientAlarmConfig != null)
                    {
                        AmbientAlarmParameter = _ambientAlarmConfig.Parameter;
                        _ambienthighAlarmThreshold = _ambientAlarmConfig.HighAlarmThreshold;
                        _ambienthighWarningThreshold = _ambientAlarmConfig.HighWarningThreshold;
                        _ambientlowWarningThreshold = _ambientAlarmConfig.LowWarningThreshold;
                        _ambientlowAlarmThreshold = _ambientAlarmConfig.LowAlarmThreshold;
                        RaisePropertyChanged(nameof(AmbientHighAlarmThreshold));
                        RaisePropertyChanged(nameof(AmbientHighWarningThreshold));
                        RaisePropertyChanged(nameof(AmbientLowWarningThreshold));
                        RaisePropertyChanged(nameof(AmbientLowAlarmThreshold));
                    }
                }
            }
        }

        public AlarmParameter AmbientAlarmParameter
        {
            get { return _ambientAlarmParameter; }
            set
            {
                _ambientAlarmParameter = value;
                RaisePropertyChanged(nameof(AmbientAlarmParameter));
                _ambientAlarmConfig.Parameter = _ambientAlarmParameter;
            }
        }

        /// <summary>
        /// The ambient thresholds follow the same strict order as the frame thresholds and write
        /// accepted values into the ambient config.
        /// </summary>
        public double AmbientHighAlarmThreshold
        {
            get { return _ambienthighAlarmThreshold; }
            set
            {
                if (value > AmbientHighWarningThreshold && value > AmbientLowWarningThreshold && value > AmbientLowAlarmThreshold)
                {
                    _ambienthighAlarmThreshold = value;
                    RaisePropertyChanged(nameof(AmbientHighAlarmThreshold));
                    _ambientAlarmConfig.HighAlarmThreshold = _ambienthighAlarmThreshold;
                }
            }
        }

        public double AmbientHighWarningThreshold
        {
            get { return _ambienthighWarningThreshold; }
            set
            {
                if (value < AmbientHighAlarmThreshold && value > AmbientLowWarningThreshold && value > AmbientLowAlarmThreshold)
                {
                    _ambienthighWarningThreshold = value;
                    RaisePropertyChanged(nameof(AmbientHighWarningThreshold));
                    _ambientAlarmConfig.HighWarningThreshold = _ambienthighWarningThreshold;
                }
            }
        }

        public double AmbientLowWarningThreshold
        {
            get { return _ambientlowWarningThreshold; }
            set
            {
                if (value < AmbientHighAlarmThreshold && value < AmbientHighWarningThreshold && value > AmbientLowAlarmThreshold)
                {
                    _ambientlowWarningThreshold = value;
                    RaisePropertyChanged(nameof(AmbientLowWarningThreshold));
                    _ambientAlarmConfig.LowWarningThreshold = _ambientlowWarningThreshold;
                }
            }
        }

        public double AmbientLowAlarmThreshold
        {
            get { return _ambientlowAlarmThreshold; }
            set
            {
                if (value < AmbientHighAlarmThreshold && value < AmbientHighWarningThreshold && value < AmbientLowWarningThreshold)
                {
                    _ambientlowAlarmThreshold = value;
                    RaisePropertyChanged(nameof(AmbientLowAlarmThreshold));
                    _ambientAlarmConfig.LowAlarmThreshold = _ambientlowAlarmThreshold;
                }
            }
        }

        public string RocAlarmConfigurationInfo
        {
            get { return _rocAlarmConfigurationInfo; }
            set
            {
                // Only the rising and falling thresholds are loaded from the parsed config. The
                // time period and parameter come from their own device calls in
                // ReadDeviceSettings.
                _rocAlarmConfigurationInfo = value;
                if (!string.IsNullOrEmpty(_rocAlarmConfigurationInfo))
                {
                    _rocAlarmConfig = RocAlarmConfiguration.GetAlarmConfigurationFromString(_rocAlarmConfigurationInfo);
                    if (_rocAlarmConfig != null)
                    {
                        // The loaded pair is written to the fields directly and then raised, so
                        // a pair that crosses the current values keeps both sides.
                        _rocRisingAlarmThreshold = _rocAlarmConfig.RisingAlarmThreshold;
                        _rocFallingAlarmThreshold = _rocAlarmConfig.FallingAlarmThreshold;
                        RaisePropertyChanged(nameof(RocRisingAlarmThreshold));
                        RaisePropertyChanged(nameof(RocFallingAlarmThreshold));
                    }
                }
            }
        }

        /// <summary>
        /// Kept apart from the ROC config object and sent to the device with its own call on save,
        /// as is RocAlarmParameter.
        /// </summary>
        public TimeSpan RocTimePeriod
        {
            get { return _rocTimePeriod; }
            set
            {
                _rocTimePeriod = value;
                RaisePropertyChanged(nameof(RocTimePeriod));

            }
        }

        public AlarmParameter RocAlarmParameter
        {
            get { return _rocAlarmParameter; }
            set
            {
                _rocAlarmParameter = value;
                RaisePropertyChanged(nameof(RocAlarmParameter));
            }
        }

        /// <summary>
        /// Accepted only below the rising threshold. With rising at 5, setting 5 is dropped, while
        /// 4 is stored and copied into the ROC config.
        /// </summary>
        public double RocFallingAlarmThreshold
        {
            get { return _rocFallingAlarmThreshold; }
            set
            {
                if (value < RocRisingAlarmThreshold)
                {
                    _rocFallingAlarmThreshold = value;
                    RaisePropertyChanged(nameof(RocFallingAlarmThreshold));
                    _rocAlarmConfig.FallingAlarmThreshold = _rocFallingAlarmThreshold;
                }
            }
        }

        /// <summary>
        /// Accepted only above the falling threshold, so with falling at its starting -20, any
        /// value above -20 is taken.
        /// </summary>
        public double RocRisingAlarmThreshold
        {
            get { return _rocRisingAlarmThreshold; }
            set
            {
                if (value > RocFallingAlarmThreshold)
                {
                    _rocRisingAlarmThreshold = value;
                    RaisePropertyChanged(nameof(RocRisingAlarmThreshold));
                    _rocAlarmConfig.RisingAlarmThreshold = _rocRisingAlarmThreshold;
                }
            }
        }

        public bool IsSDSView
        {
            get => _isSDSView;
            set
            {
                _isSDSView = value;
                RaisePropertyChanged(nameof(IsSDSView));
            }
        }

        #region Private

        /// <summary>
        /// Each device config is turned into its string form and assigned to a string property
        /// whose setter does the parsing. The frame, ambient and ROC configs are read in that
        /// order, followed by the ROC period and parameter.
        /// </summary>
        private void ReadDeviceSettings()
        {
            if (_device == null)
                return;

            FrameAlarmConfiguration = _device.GetFrameAlarmConfiguration().ToString();
            AmbientAlarmConfiguration = _device.GetAmbientAlarmConfiguration().ToString();
            RocAlarmConfigurationInfo = _device.GetFrameRocAlarmConfiguration().ToString();
            RocTimePeriod = _device.GetFrameRocTimePeriod();
            RocAlarmParameter = _device.GetFrameRocParameter();

        }

        private void OnReload()
        {
            ReadDeviceSettings();
        }

        /// <summary>
        /// Runs on the calling thread and blocks it for 100 ms before the read-back.
        /// </summary>
        private void OnSave()
        {
            WriteDeviceSettings();
            Task.Delay(100).Wait();
            // Read back the settings
            ReadDeviceSettings();
        }

        private void WriteDeviceSettings()
        {
            if (_device == null)
                return;
            
            // Each edited config goes through its string form and is parsed again. The parsed
            // objects, not the fields, are sent to the device and stored in the camera settings.
            var alarmConfig = AlarmConfiguration.GetAlarmConfigurationFromString(_frameAlarmConfig.ToString());
            var ambientAlarmConfig = AlarmConfiguration.GetAlarmConfigurationFromString(_ambientAlarmConfig.ToString());
            var rocAlarmConfig = RocAlarmConfiguration.GetAlarmConfigurationFromString(_rocAlarmConfig.ToString());
            _device.SetFrameAlarmConfiguration(alarmConfig);
            _device.SetAmbientAlarmConfiguration(ambientAlarmConfig);
            _device.SetFrameRocAlarmConfiguration(rocAlarmConfig);
            _device.SetFrameRocTimePeriod(RocTimePeriod);
            _device.SetFrameRocParameter(RocAlarmParameter);
            _device.SaveSettings();

            //Updating the camera settings object upon writing to device with device's configuration new values.
            _device.CameraSettings.FrameAlarmConfiguration = alarmConfig;
            // Only the frame and ambient configs are copied into the camera settings; the ROC
            // settings are not.
            _device.CameraSettings.AmbientAlarmConfiguration = ambientAlarmConfig;

            //Updating the camera's configuration in the settings file upon writing to device with device's configuration new values
            var settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();
            // Assigning the property to itself runs its setter with the value it already holds; no
            // value is changed here.
            settings.DeviceSettings = settings.DeviceSettings;
            _device.UpdateTag(CameraUISettings.AlarmsTab);
        }

        #endregion
    }
}
