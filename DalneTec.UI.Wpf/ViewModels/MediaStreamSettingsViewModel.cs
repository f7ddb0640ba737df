/*
 * Edits the media stream and RTSP settings stored in the shared settings object. The constructor
 * copies the stored values into fields and remembers the RTSP port that was active at that moment.
 * The OK command refuses a port already in use, except the one this RTSP server already holds, and
 * then requests the window to close. SaveSettings writes the edited values back and asks for an
 * application restart when RTSP or hardware-acceleration values changed. DeviceNames stays null
 * until RefreshDeviceList is called.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class MediaStreamSettingsViewModel : MessageViewModel
    {
        private const int MinScaleSpan = 10;
        private const int PalImgWidth = 256;
        private const int PalImgHeight = 10;
        /// <summary>
        /// Standard RTSP port. It is used whenever the default port option is selected.
        /// </summary>
        private const int RtspDefaultPortNumber = 554;

        private readonly MediaStreamSettings _streamSettings;
        private readonly List<WrapPanel> _cbi = new List<WrapPanel>();
        private readonly WriteableBitmap _paletteImage = new WriteableBitmap(PalImgWidth, PalImgHeight, 96, 96, PixelFormats.Bgr32, null);

        private List<string> _deviceNames;
        private readonly List<int> _selectableFramerates;
        private readonly List<BitmapSource> _paletteImages;

        private string _errorStatus;
        private bool _isEnabled;
        private bool _isRtspEnabled;
        private bool _isDefaultPortSelected = true;
        /// <summary>
        /// Overwritten by the constructor from stored settings.
        /// </summary>
        private int _rtspUserDefinedPort = 8554;
        /// <summary>
        /// Port in effect when the window opened. SaveSettings and CheckPortInUse compare the
        /// current choice against it.
        /// </summary>
        private readonly int _activePort;

        private int _streamFramerate;
        private bool _isHardwareAccelerationDisabled;
        
        private int _networkPort;
        private string _deviceName;
        private bool _isPushStreamMode;
        private string _rtmpClientUrl;

        public MediaStreamSettingsViewModel()
        {
            // Must be filled before the StreamFramerate setter runs below, because that setter
            // clamps against this list.
            _selectableFramerates = new List<int> { 5, 10, 15, 20, 25, 30 };

            _streamSettings = ru.MediaStreamSettings;

            _isEnabled = _streamSettings.IsEnabled;
            _isRtspEnabled = _streamSettings.IsRtspEnabled;
            _isDefaultPortSelected = _streamSettings.RtspDefaultPort;
            _rtspUserDefinedPort = _streamSettings.RtspUserDefinedPort;
            // Example: with the default option on, this is 554. Otherwise it is the stored user
            // port, such as 8554.
            _activePort = _isDefaultPortSelected ? RtspDefaultPortNumber : _streamSettings.RtspUserDefinedPort;
            // Goes through the setter so a stored value out of range is clamped: 0 becomes 5 and
            // 60 becomes 30.
            StreamFramerate = _streamSettings.StreamFramerate;
            IsHardwareAccelerationDisabled = _streamSettings.IsHardwareAccelerationDisabled;
            _networkPort = _streamSettings.NetworkPort;
            DeviceName = _streamSettings.DeviceName;
            // The stored flag describes listen mode, while the UI shows push mode, so the value is
            // inverted here and again on save.
            IsPushStreamMode = !_streamSettings.IsListenMode;
            _rtmpClientUrl = _streamSettings.RtmpClient;

            CopyUrlCommand = new DelegateCommand(OnCopyUrl);
            OkCommand = new DelegateCommand(OnSave);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        public ICommand CopyUrlCommand { get; private set; }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public IDialogService ExceptionWindowDialog { get; set; }

        public string ErrorStatus
        {
            get { return _errorStatus; }
            set { _errorStatus = value; RaisePropertyChanged(nameof(ErrorStatus)); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; RaisePropertyChanged(nameof(IsEnabled)); }
        }

        public bool IsRtspEnabled
        {
            get { return _isRtspEnabled; }
            set { _isRtspEnabled = value; RaisePropertyChanged(nameof(IsRtspEnabled)); }
        }

        public bool IsDefaultPortSelected
        {
            get { return _isDefaultPortSelected; }
            // RtspURL is computed from this value, so its binding is refreshed as well.
            set { _isDefaultPortSelected = value; RaisePropertyChanged(nameof(IsDefaultPortSelected)); RaisePropertyChanged(nameof(RtspURL)); }
        }

        public int RtspUserDefinedPort
        {
            get { return _rtspUserDefinedPort; }
            set { _rtspUserDefinedPort = value; RaisePropertyChanged(nameof(RtspUserDefinedPort)); RaisePropertyChanged(nameof(RtspURL)); }
        }

        internal int SelectedPort
        {
            // Effective RTSP port: 554 when the default is selected, otherwise the user-defined
            // port.
            get { return _isDefaultPortSelected ? RtspDefaultPortNumber : RtspUserDefinedPort; }
        }

        public string RtspURL
        {
            get
            {
                if (IsDefaultPortSelected)
                {
                    return $"rtsp://{ServerAddress}/";
                }
                else
                {
                    return $"rtsp://{ServerAddress}:{RtspUserDefinedPort}/";
                }
            }
        }

        public static string ServerAddress
        {
            // Looked up again on every read, so RtspURL follows the host address the helper
            // currently returns.
            get { return Helper.GetIPAddressHost(); }
        }

        public int StreamFramerate
        {
            get { return _streamFramerate; }
            set
            {
                _streamFramerate = value;
                // Clamps to the list's range without snapping to its entries: 0 becomes 5, 45
                // becomes 30, and 12 stays 12.
                if (_streamFramerate < 1) _streamFramerate = _selectableFramerates[0];
                if (_streamFramerate > _selectableFramerates[_selectableFramerates.Count - 1]) _streamFramerate = _selectableFramerates[_selectableFramerates.Count - 1];
                RaisePropertyChanged(nameof(StreamFramerate));
            }
        }

        public bool IsHardwareAccelerationDisabled
        {
            get { return _isHardwareAccelerationDisabled; }
            set { _isHardwareAccelerationDisabled = value; RaisePropertyChanged(nameof(IsHardwareAccelerationDisabled)); }
        }

        public int NetworkPort
        {
            get { return _networkPort; }
            set
            {
                _networkPort = value;

                // dll has issues to bind to ports 0 and 1
                if (_networkPort < 2) _networkPort = 2;

                // Together with the lower bound, this keeps the port within 2 to 65534. For
                // example, 70000 becomes 65534.
                if (_networkPort > 65534) _networkPort = 65534;
                RaisePropertyChanged(nameof(NetworkPort));
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; RaisePropertyChanged(nameof(DeviceName)); }
        }

        public bool IsPushStreamMode
        {
            get { return _isPushStreamMode; }
            set { _isPushStreamMode = value; RaisePropertyChanged(nameof(IsPushStreamMode)); }
        }

        public string RtmpClientUrl
        {
            get { return _rtmpClientUrl; }
            set { _rtmpClientUrl = value; RaisePropertyChanged(nameof(RtmpClientUrl)); }
        }

        public List<string> DeviceNames
        {
            get { return _deviceNames; }
        }

        public List<int> SelectableFramerates
        {
            get { return _selectableFramerates; }
        }

        public void RefreshDeviceList()
        {
            IEnumerable<DeviceInformation> configuredDevices = ServiceLocator.Current.GetInstance<DeviceService>().GetDevicesInformation();
            // we do not support spot+ mediastream
            configuredDevices = configuredDevices.Where(x => x.SubType != "SPOT+");

            // A new list is built on each call, so the binding receives a fresh instance after the
            // change notification.
            _deviceNames = new List<string>();
            foreach (var device in configuredDevices)
            {
                _deviceNames.Add(device.Name);
            }
            RaisePropertyChanged(nameof(DeviceNames));
        }

        /// <summary>
        /// Writes every edited value into the MediaStreamSettings from the shared settings and
        /// returns that object. The old RTSP and hardware values are read first because the
        /// assignments below overwrite them.
        /// </summary>
        public MediaStreamSettings SaveSettings()
        {
            var ms = ru.MediaStreamSettings;
            var oldRtspOn = ms.IsRtspEnabled;
            var oldRtspPort = ms.RtspDefaultPort;
            var oldHwFlag = ms.IsHardwareAccelerationDisabled;

            ms.IsEnabled = IsEnabled;
            ms.NetworkPort = NetworkPort;
            ms.DeviceName = DeviceName;
            ms.RtmpClient = _rtmpClientUrl;
            ms.IsListenMode = !_isPushStreamMode;
            ms.IsRtspEnabled = IsRtspEnabled;
            ms.RtspDefaultPort = IsDefaultPortSelected;
            ms.RtspUserDefinedPort = RtspUserDefinedPort;
            ms.StreamFramerate = StreamFramerate;
            ms.IsHardwareAccelerationDisabled = IsHardwareAccelerationDisabled;

            // A restart message is requested when RTSP is switched on or off, the default-port
            // choice flips, the effective port differs from the one at startup (for example 8554
            // changed to 9000), or hardware acceleration changes.
            if (oldRtspOn != IsRtspEnabled || oldRtspPort != IsDefaultPortSelected || _activePort != SelectedPort || oldHwFlag != IsHardwareAccelerationDisabled) OnMessageBoxRequest(StringResources.DisplaySettings_RestartApplication);

            return ms;
        }

        private void OnCancel()
        {
            OnCloseRequest(false);
        }

        /// <summary>
        /// Only checks the port and requests closing with true. Nothing is stored here.
        /// </summary>
        private void OnSave()
        {
            ErrorStatus = "";

            // Same value as SelectedPort.
            int selectedRtspPort = _isDefaultPortSelected ? MediaStreamSettingsViewModel.RtspDefaultPortNumber : _rtspUserDefinedPort;

            if (CheckPortInUse(selectedRtspPort))
            {
                // The message leads with the port number, such as "8554: " followed by the
                // resource text.
                ErrorStatus = $"{selectedRtspPort}: {StringResources.OnlineServer_ErrorStatus}";
                return;
            }
            OnCloseRequest(true);
        }

        /// <summary>
        /// Example: RTSP ran on 554 at startup, so saving 554 again is allowed. Picking 8554 while
        /// something else listens there is refused.
        /// </summary>
        private bool CheckPortInUse(int port)
        {
            // If RTSP server was active at startup, its socket is still open → IsPortInUse returns true.
            // Allow saving the same port so the settings window doesn't block itself.
            return Helper.IsPortInUse(port) && !(_streamSettings.IsRtspEnabled && port == _activePort);
        }

        /// <summary>
        /// Clipboard access can throw. The error is logged and shown through ExceptionWindowDialog,
        /// which the owner must assign.
        /// </summary>
        private void OnCopyUrl()
        {
            try
            {
                Clipboard.SetText(RtspURL);
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error while copying rtsp url", ex, nameof(OnCopyUrl));
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }
    }
}
