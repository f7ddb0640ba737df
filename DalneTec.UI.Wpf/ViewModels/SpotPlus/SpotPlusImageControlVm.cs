/*
 * View model for one spot thermometer view that shows a camera image. It subscribes to the tag
 * store, and OnNext matches each tag against the device's tag ids to update temperature, alarm,
 * mode, emissivity, LED and connection properties. Temperatures are converted to Celsius using the
 * unit the device reports. InitDevice finds the device named in the view configuration and builds
 * a SpotPlusCameraStream whose events feed SpotImage and the last-image time. The IsConnected and
 * IsDeviceEnabled setters start, stop or restart that stream, or rebuild it. Rotation and the last
 * save folder are loaded from display settings at construction and are saved or removed in
 * Dispose.
 */
using DalneTec.Common.Settings;
using DalneTec.Common;
using DalneTec.UI.Wpf.SpotImageStreaming;
using DalneTec.UI.Wpf.Converters;
using DalneTec.Tags;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.DisplaySettings;
using Microsoft.Win32;
using Prism.Commands;
using System.Windows.Media;
using DalneTec.Common.Imaging;
using DalneTec.Common.Enumerations;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.UI.Wpf.Resources;
using CommonServiceLocator;

#pragma warning disable 67

namespace DalneTec.UI.Wpf.ViewModels.SpotPlus
{
    public class SpotPlusImageControlVm : MessageViewModel, ISlowObserver<Tag>, IConfigurableView
    {
        private SpotPlusCameraStream _camStream;
        private SpotThermometerBase _spotDevice;

        public ImageSource SpotImage { get; private set; }

        /// <summary>
        /// No equality check, so every ambient tag update raises a change even when the value
        /// repeats.
        /// </summary>
        public double SpotAmbientC
        {
            get { return _spotAmbientC; }
            set
            {
                _spotAmbientC = value;
                this.RaisePropertyChanged("SpotAmbientC");
            }
        }

        /// <summary>
        /// Also raises SpotTemperatureString, because that text is derived from the stored Celsius
        /// value.
        /// </summary>
        public double SpotTemperatureC
        {
            get { return _spotTemperatureC; }
            set
            {
                _spotTemperatureC = value;
                this.RaisePropertyChanged("SpotTemperatureC");
                this.RaisePropertyChanged("SpotTemperatureString");
            }
        }

        /// <summary>
        /// IsSignalOutput and IsMode1OutputActivated are computed from this flag, so both are
        /// re-raised when it changes.
        /// </summary>
        public bool IsDualDetector
        {
            get { return _dualDetector; }
            set
            {
                if (value == _dualDetector)
                    return;

                _dualDetector = value;
                this.RaisePropertyChanged("IsDualDetector");
                this.RaisePropertyChanged(nameof(IsSignalOutput));
                this.RaisePropertyChanged(nameof(IsMode1OutputActivated));
            }
        }

        public bool IsMode1Activated
        {
            get { return _mode1Activated; }
            set
            {
                if (value == _mode1Activated)
                    return;

                _mode1Activated = value;
                this.RaisePropertyChanged(nameof(IsMode1OutputActivated));
                this.RaisePropertyChanged(nameof(IsMode2OutputActivated));
            }
        }

        /// <summary>
        /// True when mode 1 is selected or the signal output applies. For example, with a dual
        /// detector and no emissivity output, IsSignalOutput is true, so both mode outputs read
        /// true whatever the mode.
        /// </summary>
        public bool IsMode1OutputActivated
        {
            get => _mode1Activated | IsSignalOutput;
        }

        public bool IsMode2OutputActivated
        {
            get => !_mode1Activated | IsSignalOutput;
        }

        /// <summary>
        /// True only for a dual-detector device that is not in emissivity output mode.
        /// </summary>
        public bool IsSignalOutput
        {
            get => _dualDetector & !_isEmissOutput;
        }


        public bool IsEmissOutput
        {
            get => _isEmissOutput;
            set
            {
                if (value == _isEmissOutput)
                    return;

                _isEmissOutput = value;
                this.RaisePropertyChanged(nameof(IsEmissOutput));
                this.RaisePropertyChanged(nameof(IsSignalOutput));
            }
        }


        public string SpotTemperatureString
        {
            get
            {
                // A negative Celsius value shows a placeholder with the unit from the display
                // settings. Otherwise the converter formats the value with one decimal ("F1") and
                // no range limit. For example, -1.0 yields "--.-°" followed by the unit text.
                return _spotTemperatureC < 0.0
                    ? $"--.-°{ru.DisplaySettings.TemperatureUnits}"

                    : MetricToDisplayUnitConverter.ConvertMetric(_spotTemperatureC, true,
                        DisplayDataType.Temperature, double.MinValue, double.MaxValue, "F1", false);
            }
        }

        public bool IsTargetAlarm
        {
            get { return _isTargetAlarm; }
            set
            {
                if (value == _isTargetAlarm)
                    return;

                _isTargetAlarm = value;
                this.RaisePropertyChanged("IsTargetAlarm");
            }
        }

        public bool IsAmbientAlarm
        {
            get { return _isAmbientAlarm; }
            set
            {
                if (value == _isAmbientAlarm)
                    return;

                _isAmbientAlarm = value;
                this.RaisePropertyChanged("IsAmbientAlarm");
            }
        }

        /// <summary>
        /// A changed emissivity 1 also selects mode 1, and a changed emissivity 2 (below) selects
        /// mode 2. The most recently changed emissivity therefore decides the active mode, along
        /// with the Mode tag.
        /// </summary>
        public double Emiss1DisplayValue
        {
            get { return _emiss1Disp; }
            set
            {
                if (_emiss1Disp != value)
                {
                    _emiss1Disp = value;
                    IsMode1Activated = true;

                    this.RaisePropertyChanged(nameof(Emiss1DisplayValue));
                }
            }
        }

        public double Emiss2DisplayValue
        {
            get { return _emiss2Disp; }
            set
            {
                if (_emiss2Disp != value)
                {
                    _emiss2Disp = value;
                    IsMode1Activated = false;
                    this.RaisePropertyChanged(nameof(Emiss2DisplayValue));
                }
            }
        }

       

        public bool ShowFullMenu
        {
            get { return _showFullMenu; }
            set
            {
                _showFullMenu = value;
                this.RaisePropertyChanged("ShowFullMenu");
            }
        }

        /// <summary>
        /// Sends the new state to the device before notifying, so _spotDevice must already have
        /// been set by InitDevice. The equality check keeps a tag echo of the same state from being
        /// sent back to the device.
        /// </summary>
        public bool LedState
        {
            get { return _ledState; }
            set
            {
                if (_ledState == value)
                    return;

                _ledState = value;
                _spotDevice.SetLEDState(value);
                this.RaisePropertyChanged("LedState");
            }
        }

        public bool IsSignalAlarm
        {
            get { return _signalAlarm; }
            set
            {
                if (_signalAlarm == value)
                    return;

                _signalAlarm = value;
                this.RaisePropertyChanged("IsSignalAlarm");
            }
        }

        /// <summary>
        /// Kept in _viewSettings so the rotation is persisted with the view. For example, at index
        /// 3 an increment stores 4, the modulo turns it into 0, and ImageRotateAngle becomes 0.
        /// </summary>
        private int ImageRotateStep
        {
            get { return _viewSettings.RotationIndex; }
            set
            {
                _viewSettings.RotationIndex = value;
                _viewSettings.RotationIndex = _viewSettings.RotationIndex % 4;
                this.RaisePropertyChanged("ImageRotateAngle");
            }
        }

        public int SignalPc
        {
            get { return _signalPc; }
            set
            {
                _signalPc = value;
                this.RaisePropertyChanged("SignalPc");
            }
        }

        /// <summary>
        /// A real change starts or stops the stream. A repeated true acts as a watchdog: if no
        /// image has arrived for over 10 seconds, the stream is restarted on a thread-pool task so
        /// the setter does not block. _lastImage starts at MinValue, so a repeated true before any
        /// image always triggers a restart.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (value != _isConnected)
                {
                    _isConnected = value;
                    RaisePropertyChanged(nameof(IsConnected));
                    RaisePropertyChanged(nameof(IsConnectionError));
                    RaisePropertyChanged(nameof(IsControlEnabled));

                    if (_isConnected)
                    {
                        _camStream?.StartStream();
                    }
                    else
                    {
                        _camStream?.StopStream(false);
                    }
                }
                else if (value)
                {
                    if (DateTime.Now.Subtract(_lastImage).TotalSeconds > 10)
                    {
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            _camStream?.StopStream(true);
                            _camStream.StartStream();
                        });
                    }
                }

            }
        }

        /// <summary>
        /// Enabling rebuilds the device and stream through InitDevice. Disabling sets IsConnected
        /// to false, which stops the stream. InitDevice assigns this property itself, and the
        /// equality check stops that from recursing.
        /// </summary>
        public bool IsDeviceEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value != _isEnabled)
                {
                    _isEnabled = value;
                    RaisePropertyChanged(nameof(IsDeviceEnabled));
                    RaisePropertyChanged(nameof(IsControlEnabled));
                    if (_isEnabled)
                        InitDevice();
                    else
                        IsConnected = false;
                }
            }
        }

        /// <summary>
        /// Both flags are derived from IsConnected and IsDeviceEnabled, and both setters raise
        /// them.
        /// </summary>
        public bool IsConnectionError => !IsConnected & IsDeviceEnabled;

        public bool IsControlEnabled => IsConnected & IsDeviceEnabled;

        public int ImageRotateAngle
        {
            get { return 90 * _viewSettings.RotationIndex; }
        }

        public ICommand RotateImageCommand { get; private set; }

        public ICommand SaveImageCommand { get; private set; }

        public string DeviceName { get => ViewConfiguration.DeviceName; }

        /// <summary>
        /// Empty when no device is set or the device is not a Device.
        /// </summary>
        public string IPAddress => (_spotDevice as Device)?.DeviceConfiguration.IPAddress.ToString() ?? "";

        /// <summary>
        /// Hides the base class property. Every use in this class, including DeviceName, reads this
        /// one, and the constructor sets only this one.
        /// </summary>
        public new ViewConfiguration ViewConfiguration { get; set; }

        /// <summary>
        /// Rotating and saving are both unavailable in basic application mode.
        /// </summary>
        public bool IsRotateEnabled => !ru.ApplicationSettings.IsBasicMode;

        public bool IsSaveImageEnabled => !ru.ApplicationSettings.IsBasicMode;

        //Temperature values
        private TemperatureUnits _spotTempUnits = TemperatureUnits.C;
        private double _spotAmbientC;
        private double _spotTemperatureC;
        private bool _dualDetector;
        private bool _mode1Activated;
        private bool _isEmissOutput;
        private bool _isTargetAlarm;
        private bool _isAmbientAlarm;
        private SpotPlusControlSettings _viewSettings;

        public double _emiss1Disp;

        public double _emiss2Disp;

        private bool _showFullMenu;

        private bool _ledState;

        private bool _signalAlarm;

        private int _signalPc;

        private IDisposable _tagUnSub;
        private bool _isConnected;
        private bool _isEnabled;
        /// <summary>
        /// Set by OnClosed, and decides in Dispose whether the view's settings are removed or
        /// saved.
        /// </summary>
        private bool _closed;

        /// <summary>
        /// Updated on each received image and read by the IsConnected watchdog.
        /// </summary>
        private DateTime _lastImage = DateTime.MinValue;

        /// <summary>
        /// Passes false, so no settings source, tag subscription, commands or device are set up.
        /// Only the enabled flag is set.
        /// </summary>
        public SpotPlusImageControlVm() : base(false)
        {
            _isEnabled = true;
        }

        /// <summary>
        /// The tag subscription is made before the device is resolved. Until InitDevice sets
        /// _spotDevice, OnNext returns at once. ru is taken from the service locator, replacing the
        /// value set by the base constructor.
        /// </summary>
        public SpotPlusImageControlVm(ViewConfiguration viewConfig)
        {
            
            var tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _tagUnSub = tagStore.Subscribe((IObserver<Tag>)this);

            ru = ServiceLocator.Current.GetInstance<SettingsBase>();

            ViewConfiguration = viewConfig;

            RotateImageCommand = new DelegateCommand(DoRotateStep);
            SaveImageCommand = new DelegateCommand(DoImageSave);

            // Restores this view's rotation and save folder from the control setting stored under
            // its ViewId.
            _viewSettings = SpotPlusControlSettings.FromString(ru.DisplaySettings.GetControlSetting(viewConfig.ViewId).Value);

            InitDevice();
        }

        /// <summary>
        /// Disposes any previous stream and detaches its handlers, so a rebuild leaves one stream
        /// feeding this view model. If the named device is not a spot thermometer, the method
        /// returns without creating a stream.
        /// </summary>
        private void InitDevice()
        {
            if (_camStream != null)
            {
                _camStream.Dispose();
                _camStream.StreamImageChanged -= _camStream_StreamImageChanged;
                _camStream.NewImageReceived -= _camStream_NewImageReceived;
            }
            

            var device = ServiceLocator.Current.GetInstance<DeviceService>().GetDevice(ViewConfiguration.DeviceName);

            if (!(device is SpotThermometerBase spotDevice))
                return;

            _spotDevice = spotDevice;


            // Units can only be queried while connected. A string other than C or F leaves the
            // current unit, Celsius by default.
            if (_spotDevice.IsConnected)
            {
                var temperatureUnits = _spotDevice.GetTemperatureUnits();
                if (temperatureUnits.ToUpper() == "C")
                    _spotTempUnits = TemperatureUnits.C;

                if (temperatureUnits.ToUpper() == "F")
                    _spotTempUnits = TemperatureUnits.F;
            }

            _camStream = new SpotPlusCameraStream(_spotDevice);
            _camStream.StreamImageChanged += _camStream_StreamImageChanged;
            _camStream.NewImageReceived += _camStream_NewImageReceived;

            // The stream must exist before IsConnected is set, so the setter can start it when the
            // value changes to true.
            IsConnected = _spotDevice.IsConnected;
            IsDeviceEnabled = _spotDevice.DeviceConfiguration.IsEnabled;

            RaisePropertyChanged(nameof(IPAddress));

        }

        private void _camStream_NewImageReceived()
        {
            _lastImage = DateTime.Now;
        }

        private void DoRotateStep()
        {
            ImageRotateStep++;
        }

        /// <summary>
        /// Needs a stream and a latest JPEG, and quietly does nothing without either. The image is
        /// composed with the current readings and flags. A null bitmap is treated as a failure and
        /// reaches the catch, which logs the error and shows a message box. Cancelling the dialog
        /// saves nothing.
        /// </summary>
        private void DoImageSave()
        {
            if (_camStream == null)
                return;

            var latestJpeg = _camStream.GetLatestJpg();

            if (latestJpeg == null)
                return;

            try
            {
                var imgHelper = new SpotPlusImageHelper();

                var bmp = imgHelper.GenerateSpotPlusCompositeImage(latestJpeg,
                    DateTime.Now,
                    SpotTemperatureC,
                    SignalPc,
                    Emiss1DisplayValue,
                    Emiss2DisplayValue,
                    IsSignalOutput,
                    IsEmissOutput);
                
                if (bmp == null)
                    throw new Exception("Failed to generate image");

                
                var sfd = new SaveFileDialog();
                sfd.Filter = "Portable Network Graphics (*.png)|*.png";
                sfd.InitialDirectory = _viewSettings.LastImageSavePath;

                if (sfd.ShowDialog() == true)
                {
                    // The folder is stored in _viewSettings and persisted when Dispose saves the
                    // settings.
                    _viewSettings.LastImageSavePath = Path.GetDirectoryName(sfd.FileName);
                    bmp.Save(sfd.FileName, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Failed to save image", "DoImageSave");
                MessageBox.Show($"{StringResources.Error_While_Saving}{Environment.NewLine}({e.Message})");
            }
        }

        private void _camStream_StreamImageChanged()
        {
            // SpotImage has a private setter with no notification, so the change is raised here.
            SpotImage = _camStream.StreamImage;
            RaisePropertyChanged(nameof(SpotImage));
        }

        /// <summary>
        /// Releases the stream, then saves the view settings, or removes them if OnClosed ran, and
        /// finally ends the tag subscription.
        /// </summary>
        public override void Dispose()
        {
            if (_camStream != null)
            {
                _camStream.Dispose();
                _camStream.StreamImageChanged -= _camStream_StreamImageChanged;
                _camStream.NewImageReceived -= _camStream_NewImageReceived;
            }



            if (_closed)
            {
                ru.DisplaySettings.RemoveControlSetting(ViewConfiguration.ViewId);
            }
            else
            {
                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(ViewConfiguration.ViewId, _viewSettings.ToXMLString()));
                // Assigning the property to itself runs the DisplaySettings setter with the
                // updated object.
                ru.DisplaySettings = ru.DisplaySettings;
            }


            _tagUnSub.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Completion and errors from the tag stream are ignored, and the subscription stays in
        /// place until Dispose.
        /// </summary>
        public void OnCompleted()
        {

        }

        public void OnError(Exception error)
        {

        }

        /// <summary>
        /// First stage: at most one branch handles the tag. Tags that are not among the device's
        /// ids fall through to the last branch, which acts only on this device's IsConnected and
        /// IsDeviceEnabled tags, matched by name. The dual-detector stage below then runs for every
        /// tag, even one already handled.
        /// </summary>
        public void OnNext(Tag value)
        {
            if (_spotDevice == null)
                return;

            var tagIds = _spotDevice.TagIds;
            if (tagIds == null)
                return;

            if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.AmbientTemperature])
            {
                var ambientTemp = value.GetValue<TimedDouble>();
                // Converts from the unit the device currently reports into Celsius, so the
                // displayed values stay in Celsius internally.
                SpotAmbientC = TemperatureConverter.ConvertValue(ambientTemp.Value, _spotTempUnits, TemperatureUnits.C, false);
                IsAmbientAlarm = ambientTemp.AlarmStatus != Common.Enumerations.AlarmStatus.Normal;
            }
            else if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.CorF])
            {
                var units = value.GetValue<string>();
                // Any value other than exactly "C" is treated as Fahrenheit.
                _spotTempUnits =
                    units == "C" ? TemperatureUnits.C : TemperatureUnits.F;
            }
            else if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.Temperature])
            {
                var target = value.GetValue<TimedDouble>();
                SpotTemperatureC = TemperatureConverter.ConvertValue(target.Value, _spotTempUnits, TemperatureUnits.C, false);
                IsTargetAlarm = target.AlarmStatus != Common.Enumerations.AlarmStatus.Normal;
            }
            else if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.Mode])
            {
                var val = value.GetValue<short>();
                var modeFeatures = SpotModeParser.Parse(val);

                IsDualDetector = modeFeatures.DualDetector;
                IsEmissOutput = modeFeatures.ProvidesEmissOut;

                // Detector and output flags are always updated from the parser. A mode value of 0
                // selects mode 1 and 1 selects mode 2, while any other value leaves the mode
                // unchanged.
                if (val == 0)
                    IsMode1Activated = true;
                else if (val == 1)
                    IsMode1Activated = false;
            }
            else if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.Emissivity1])
            {
                // In emissivity output the Emissivity1Out/2Out tags supply the displayed values. Otherwise the
                // Emissivity1/2 tags do.
                if (IsEmissOutput)
                    return;

                var em = value.GetValue<double>();
                Emiss1DisplayValue = em;
            }
            else if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.Emissivity1Out])
            {
                if (!IsEmissOutput)
                    return;

                var em = value.GetValue<double>();
                Emiss1DisplayValue = em;
            }
            else if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.LEDState])
            {
                var state = value.GetValue<bool>();
                LedState = state;
            }
            else
            {
                if (value.Id.DeviceName != _spotDevice.DeviceConfiguration.DeviceName)
                    return;

                if (value.Id.TagName == nameof(IsConnected))
                {
                    var val = value.GetValue<bool>();
                    IsConnected = val;
                }
                else if (value.Id.TagName == nameof(IsDeviceEnabled))
                {
                    var val = value.GetValue<bool>();
                    IsDeviceEnabled = val;
                }
            }

            // The signal, second emissivity and low-signal tags are only meaningful for a dual
            // detector.
            if (!IsDualDetector)
                return;

            if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.SignalPercentage])
            {
                var pc = value.GetValue<short>();
                SignalPc = pc;
            }
            else if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.Emissivity2])
            {
                if (IsEmissOutput)
                    return;

                var em = value.GetValue<double>();
                Emiss2DisplayValue = em;
            }
            else if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.Emissivity2Out])
            {
                if (!IsEmissOutput)
                    return;

                var em = value.GetValue<double>();
                Emiss2DisplayValue = em;
            }
            else if (value.Id == tagIds[SpotThermometerEnumerations.SpotRegisterParam.LowSignal])
            {
                var pcAlarm = value.GetValue<bool>();
                IsSignalAlarm = pcAlarm;
            }
        }

        /// <summary>
        /// Assigning 0 leaves the index at 0 and resets the angle to 0.
        /// </summary>
        public void ResetRotation()
        {
            ImageRotateStep = 0;
        }

        public void UpdateControlSetting()
        {
            // Returns when ru was never assigned, as with the parameterless constructor.
            if (ru == null)
                return;

            // Unlike Dispose, this does not reassign DisplaySettings afterwards.
            ru.DisplaySettings.UpdateControlSetting(
            new SimpleConfiguration(ViewConfiguration.ViewId, _viewSettings.ToXMLString()));
        }


        /// <summary>
        /// Must be called before Dispose for the stored settings to be removed rather than saved.
        /// </summary>
        public void OnClosed()
        {
            _closed = true;
        }
    }
}
