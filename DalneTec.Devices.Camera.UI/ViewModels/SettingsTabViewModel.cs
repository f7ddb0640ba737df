/*
 * Mirrors a camera's settings into bindable properties for a settings tab. Values are read from
 * the device when `Device` is assigned or Reload runs. Save writes them back on a worker thread,
 * waits for the camera to drop and regain its connection, then reads everything again. Background
 * temperature is held in the display unit from the shared settings and converted to and from
 * Celsius only when talking to the device. The camera type and feature flags decide which optional
 * fields (window transmission, barrel distortion, on-camera profiles, NUC) are read and written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using Prism.Mvvm;
using Application = System.Windows.Application;
using StringResources = DalneTec.UI.Wpf.Resources.StringResources;

namespace DalneTec.Devices.Camera.UI.ViewModels
{
    public class SettingsTabViewModel : BindableBase
    {
        /// <summary>
        /// Taken from the shared `SettingsBase` once, in the constructor; its `TemperatureUnits`
        /// sets the unit of `BackgroundTemperature` for both reading and writing.
        /// </summary>
        private DisplaySettings _displaySettings;
        private double _frameRate;
        private double _emissivity;
        private double _backgroundTemperature;
        private int _NUCTime;
        private bool _isResetDevice;
        private double _windowTransmissionFactor;

        private CameraBase _device;

        /// <summary>
        /// Holds `L_300` until a device is read; `ShowFrameRateList` and
        /// `HasWindowTransmissionFactor` are computed from this value.
        /// </summary>
        private Cameras _cameraType = Cameras.L_300;
        private bool _supportsNucSettings;

        private string _backgroundTemperatureMode = String.Empty;
        private string _NUCState = String.Empty;
        /// <summary>
        /// One of the `SupportedFrameRates` entries, or null when the device rate matches none of
        /// them.
        /// </summary>
        private Tuple<double, string> _frameRatePair;
        private string _barrelDistortion = String.Empty;
        private bool _lensCorrectionAvailable;
        private LensCorrection _lensCorrectionMode;
        private bool _isSaving;

        /// <summary>
        /// The commands and lists are created before any device is known, so bindings see an empty
        /// frame-rate list rather than null.
        /// </summary>
        public SettingsTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
            _displaySettings = ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings;
            SupportedFrameRates = new List<Tuple<double, string>>();
            UpdateEnumLists();
        }

        /// <summary>
        /// Every assignment triggers a full read; assigning null leaves all current property values
        /// untouched because the read returns early.
        /// </summary>
        internal CameraBase Device
        {
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
            get
            {
                return _device;
            }
        }
        public System.Windows.Input.ICommand SaveCommand { get; private set; }
        public System.Windows.Input.ICommand ReloadCommand { get; private set; }
        public System.Windows.Input.ICommand NucNowCommand { get; private set; }

        public bool SupportsNucSettings
        {
            get
            {
                return _supportsNucSettings;
            }
            set
            {
                _supportsNucSettings = value;
                RaisePropertyChanged("SupportsNucSettings");
            }
        }

        public Cameras CameraType
        {
            get
            {
                return _cameraType;
            }
            set
            {
                _cameraType = value;
                RaisePropertyChanged("CameraType");
            }
        }

        public double FrameRate
        {
            get
            {
                return _frameRate;
            }
            set
            {
                _frameRate = value;
                RaisePropertyChanged("FrameRate");
            }
        }

        public Tuple<double, string> FrameRatePair
        {
            get
            {
                return _frameRatePair;
            }
            set
            {
                _frameRatePair = value;
                RaisePropertyChanged("FrameRatePair");
            }
        }

        /// <summary>
        /// Has no backing field of its own, so its change notification is raised by hand inside the
        /// Vendor branch of `ReadDeviceSettings`.
        /// </summary>
        public bool ShowFrameRateList
        {
            get
            {
                return (_cameraType == Cameras.Vendor);
            }
        }
        public List<Tuple<double, string>> SupportedFrameRates { get; private set; }

        public List<String> LWIRProfilesList { get; private set; }

        /// <summary>
        /// These two auto-properties raise no notification themselves; `ReadDeviceSettings` raises
        /// it for them after filling the profile list.
        /// </summary>
        public int LWIRSelectedProfileIndex { get; set; }
        
        public bool IsProfileSelectAvailable { get; set; }

        public double Emissivity
        {
            get
            {
                return _emissivity;
            }
            set
            {
                _emissivity = value;
                RaisePropertyChanged("Emissivity");
            }
        }

        public double WindowTransmissionFactor
        {
            get
            {
                return _windowTransmissionFactor;
            }
            set
            {
                _windowTransmissionFactor = value;
                RaisePropertyChanged("WindowTransmissionFactor");
            }
        }

        /// <summary>
        /// Holds the name of a `BackgroundMode` value; `WriteDeviceSettings` parses it back and
        /// skips setting the mode when the text does not parse.
        /// </summary>
        public string BackgroundTemperatureMode
        {
            get
            {
                return _backgroundTemperatureMode;
            }
            set
            {
                _backgroundTemperatureMode = value;
                RaisePropertyChanged("BackgroundTemperatureMode");
            }
        }

        /// <summary>
        /// Expressed in the display unit, not Celsius.
        /// </summary>
        public double BackgroundTemperature
        {
            get
            {
                return _backgroundTemperature;
            }
            set
            {
                _backgroundTemperature = value;
                RaisePropertyChanged("BackgroundTemperature");
            }
        }

        public string NUCState
        {
            get
            {
                return _NUCState;
            }
            set
            {
                _NUCState = value;
                RaisePropertyChanged("NUCState");
            }
        }

        public int NUCTime
        {
            get
            {
                return _NUCTime;
            }
            set
            {
                _NUCTime = value;
                RaisePropertyChanged("NUCTime");
            }
        }

        public bool IsResetDevice
        {
            get
            {
                return _isResetDevice;
            }
            set
            {
                _isResetDevice = value;
                RaisePropertyChanged("IsResetDevice");
            }
        }

        public string BarrelDistortion
        {
            get
            {
                return _barrelDistortion;
            }
            set
            {
                _barrelDistortion = value;
                RaisePropertyChanged("BarrelDistortion");
            }
        }

        public bool LensCorrectionAvailable
        {
            get
            {
                return _lensCorrectionAvailable;
            }
            set
            {
                _lensCorrectionAvailable = value;
                RaisePropertyChanged("LensCorrectionAvailable");
            }
        }

        public LensCorrection LensCorrectionMode
        {
            get { return _lensCorrectionMode; }
            set { _lensCorrectionMode = value; RaisePropertyChanged("LensCorrectionMode"); }
        }

        public List<Tuple<LensCorrection, String>> LensCorrectionModes { get; private set; }

        public bool IsSaving
        {
            get { return _isSaving; }
            set { _isSaving = value; RaisePropertyChanged("IsSaving");}
        }

        /// <summary>
        /// Pulls every supported value from the device into the properties, using the camera type
        /// and feature flags to choose which optional fields to query.
        /// </summary>
        private void ReadDeviceSettings()
        {
            if (_device == null)
            {
                return;
            }
            CameraType = _device.GetCameraType();
            FrameRate = _device.GetFrameRate();
            Emissivity = _device.GetEmissivity();

            var f = _device.CameraFeatures;

            // In `AutoWithAmbient` mode the field shows the camera's own temperature; in any other
            // mode it shows the stored background temperature.
            var mode = _device.GetBackgroundTemperatureMode();
            BackgroundTemperatureMode = mode.ToString();
            var tu = _displaySettings.TemperatureUnits;
            if (mode == BackgroundMode.AutoWithAmbient)
            {
                // Example: with Fahrenheit display units, a camera reading of 25 °C is shown as
                // 77.
                BackgroundTemperature = TemperatureConverter.ConvertValue(_device.GetCameraTemperature(),
                    TemperatureUnits.C, tu); // 1 - Celsius
            }
            else
            {
                BackgroundTemperature = TemperatureConverter.ConvertValue(_device.GetBackgroundTemperature(),
                    TemperatureUnits.C, tu); // 1 - Celsius
            }

            // Reset first so that only the Vendor branch below can turn NUC support on; a later
            // read of another camera type leaves it off.
            SupportsNucSettings = false;

            if (HasWindowTransmissionFactor)
            {
                WindowTransmissionFactor = _device.GetWindowTransmissionFactor();
            }

            if (CameraType == Cameras.DALTATO_160)
            {
                BarrelDistortion = _device.GetBarrelDistortionDALTATO();
            }

            // Same reset pattern: the profile selector stays hidden unless the device reports the
            // `OnCameraProfiles` feature.
            IsProfileSelectAvailable = false;
            if (CameraFeaturesExt.HasFeature(f, CameraFeatureFlags.OnCameraProfiles))
            {
                LWIRProfilesList = new List<string>(_device.GetOnCameraProfilesNames());
                LWIRSelectedProfileIndex = _device.GetActiveOnCameraProfile();
                IsProfileSelectAvailable = true;
                // Needed because the list, index and availability flag are plain auto-properties.
                RaisePropertyChanged("LWIRProfilesList");
                RaisePropertyChanged("LWIRSelectedProfileIndex");
                RaisePropertyChanged("IsProfileSelectAvailable");
            }
           
            LensCorrectionAvailable = _device.LensCorrectionCapable;
            LensCorrectionMode = Device.LensCorrectionEnabled ? LensCorrection.On : LensCorrection.Off;
            

            if (CameraType == Cameras.Vendor)
            {
                SupportsNucSettings = true;
                // Cleared before refilling so that repeated reads (Reload, Save) do not duplicate
                // entries.
                SupportedFrameRates.Clear();
                SupportedFrameRates.Add(new Tuple<double, string>(50, "50"));
                SupportedFrameRates.Add(new Tuple<double, string>(25, "25"));
                SupportedFrameRates.Add(new Tuple<double, string>(12.5, "12.5"));
                SupportedFrameRates.Add(new Tuple<double, string>(10, "10"));
                SupportedFrameRates.Add(new Tuple<double, string>(5, "5"));
                RaisePropertyChanged("SupportedFrameRates");
                RaisePropertyChanged("ShowFrameRateList");
                // Exact double comparison; a device rate such as 30 matches no entry and leaves
                // the pair null. `WriteDeviceSettings` sends `FrameRate`, not this pair.
                FrameRatePair = SupportedFrameRates.FirstOrDefault(x => x.Item1 == FrameRate);
            }

            if (SupportsNucSettings)
            {
                NUCState = _device.GetNUCStateDALTATO();
                NUCTime = _device.GetAutomaticTimeNucDALTATO();
            }
        }

        /// <summary>
        /// Runs the dialog on the UI thread, because it is also called from the `Task.Run` body in
        /// `OnSave`; `Dispatcher.Invoke` is synchronous, so the caller waits for the delegate to
        /// finish.
        /// </summary>
        private void ShowMessage(string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                RadMessageBox messageBox = new RadMessageBox {WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, CancelButtonVisibility = System.Windows.Visibility.Collapsed};
                messageBox.DisplayDialog(message);
            });
        }

        /// <summary>
        /// Pushes the properties to the device in a fixed order and then asks it to save them.
        /// Frame rate, emissivity and window transmission failures are caught and reported one by
        /// one, so a rejected value does not stop the later writes.
        /// </summary>
        private void WriteDeviceSettings()
        {
            if (_device == null)
            {
                return;
            }

            SetFrameRate();
            SetEmissivity();
            if (HasWindowTransmissionFactor)
            {
                SetWindowTransmissionFactor();
            }
            BackgroundMode bgMode;
            // A mode string that is not a `BackgroundMode` name leaves the device mode unchanged;
            // the temperature below is still written.
            if (Enum.TryParse(BackgroundTemperatureMode, out bgMode))
            {
                _device.SetBackgroundTemperatureMode(bgMode);
            }
            
            var tu = _displaySettings.TemperatureUnits;

            // The inverse of the read conversion. For example, 77 shown in Fahrenheit is sent as
            // 25 °C.
            _device.SetBackgroundTemperature(TemperatureConverter.ConvertValue(BackgroundTemperature,
                tu, TemperatureUnits.C));
            _device.LensCorrectionEnabled = LensCorrectionMode == LensCorrection.On;

            // Checks the device's features directly rather than `IsProfileSelectAvailable`.
            if (CameraFeaturesExt.HasFeature(_device.CameraFeatures, CameraFeatureFlags.OnCameraProfiles))
            {
                _device.SetActiveOnCameraProfile(LWIRSelectedProfileIndex);
            }
            if (CameraType == Cameras.DALTATO_160)
            {
                _device.SetBarrelDistortionDALTATO(BarrelDistortion);
            }
            if (SupportsNucSettings)
            {
                 _device.SetNUCStateDALTATO(NUCState);
                 _device.SetAutomaticTimeNucDALTATO(NUCTime);
            }
            // Called only after all setters have run.
            _device.SaveSettings();

            _device.UpdateTag(CameraUISettings.None);
        }

        private void SetFrameRate()
        {
            try
            {
                _device.SetFrameRate(FrameRate);
            }
            catch (Exception)
            {
                ShowMessage(StringResources.FrameRateSupportInCamera);
            }
        }

        private void SetEmissivity()
        {
            try
            {
                _device.SetEmissivity(Emissivity);
            }
            catch (Exception)
            {
                ShowMessage(StringResources.EmissivityValidationInCamera);
            }
        }

        /// <summary>
        /// Seven camera types carry a window transmission factor. Both read and write use this
        /// list, so any other type neither reads nor writes the field.
        /// </summary>
        private bool HasWindowTransmissionFactor =>
            CameraType == Cameras.L_300 || CameraType == Cameras.DALTATO_320 || CameraType == Cameras.Vendor ||
            CameraType == Cameras.Dex_VGA || CameraType == Cameras.Dex_II || CameraType == Cameras.Dex_III ||
            CameraType == Cameras.Dex_VGA_X16;

        private void SetWindowTransmissionFactor()
        {
            try
            {
                _device.SetWindowTransmissionFactor(WindowTransmissionFactor);
            }
            catch (Exception)
            {
                ShowMessage(StringResources.WindowTransmissionFactorValidationInCamera);
            }
        }

        /// <summary>
        /// Builds the fixed Off/On choices with localized labels for the lens correction selector.
        /// </summary>
        private void UpdateEnumLists()
        {
            LensCorrectionModes = new List<Tuple<LensCorrection, string>>();
            LensCorrectionModes.Add(new Tuple<LensCorrection, string>(LensCorrection.Off, StringResources.Off));
            LensCorrectionModes.Add(new Tuple<LensCorrection, string>(LensCorrection.On, StringResources.On));
            RaisePropertyChanged("LensCorrectionModes");
        }

        private void OnReload()
        {
            ReadDeviceSettings();
        }

        /// <summary>
        /// `async void` command handler, so any exception from the worker task is caught here and
        /// shown rather than propagated. `IsSaving` stays true for the whole write-and-reconnect
        /// sequence.
        /// </summary>
        private async void OnSave()
        {
            if (_device == null)
            {
                return;
            }
            IsSaving = true;
            try
            {
            await Task.Run(() =>
            {                
                // Captured before writing because the write itself may make the camera drop its
                // connection.
                bool wasConnected = _device.IsConnected;

                WriteDeviceSettings();
                
                var disconnected = false;
                // Only when the camera was connected beforehand, the connection is polled every 10
                // ms for 200 ms to catch a short drop caused by the new settings.
                var w = Stopwatch.StartNew();
                if (wasConnected)
                {
                    while (w.ElapsedMilliseconds < 200)
                    {
                        if (!_device.IsConnected)
                        {
                            disconnected = true;
                        }

                        System.Threading.Thread.Sleep(10);
                    }
                }

                System.Threading.Thread.Sleep(150);

                // wait for connected state
                int loopExit = 10;
                // Waits in 1-second steps, at most 10 of them (about 10 s), for the connection to
                // come back.
                while (!_device.IsConnected)
                {
                    System.Threading.Thread.Sleep(1000);
                    loopExit--;                    
                    if (loopExit < 1)
                    {
                        break;
                    }
                }

                // in case we got disconnected on config change and CNF is enabled, we wait for CNF and reconnect
                if (disconnected && CameraFeaturesExt.HasFeature(_device.CameraFeatures, CameraFeatureFlags.OnCameraProfiles))
                {
                    // Waits 3.5 s and then calls `Disconnect`.
                    System.Threading.Thread.Sleep(3500);
                    _device.Disconnect();
                }
                // Shares `loopExit` with the first wait. If the first loop used all 10 steps, this
                // loop sleeps once for 100 ms and exits. If the camera was already connected, it
                // allows up to 10 × 100 ms.
                while (!_device.IsConnected)
                {
                    System.Threading.Thread.Sleep(100);
                    loopExit--;
                    if (loopExit < 1)
                    {
                        break;
                    }
                }

                System.Threading.Thread.Sleep(50);

                // Re-reads so the view shows the values the device actually holds after the save
                // and any reconnect.
                ReadDeviceSettings();
            });
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
            finally
            {
                // Cleared in `finally`, so the busy state ends even when the write or the
                // reconnect wait throws.
                IsSaving = false;
            }
        }
    }
}
