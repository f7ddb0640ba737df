/*
 * Shows and edits a device's network settings. Assigning Device reads the MAC address, current IP,
 * default IP and static-IP flag into bindable properties. Save writes settings, waits 100 ms and
 * reads everything back, while Reload only reads. Both commands log failures and show them in the
 * exception dialog, and with no device set, reads and writes do nothing.
 */
using DalneTec.Common;
using DalneTec.Devices.System5.Api;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Net;
using System.Threading;
using System.Windows.Input;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class NetworkTabViewModel : BindableBase
    {
        Api.System5 _device;

        public IDialogService ExceptionWindowDialog { get; set; }
        internal Api.System5 Device
        {
            get { return _device; }
            // Reads from the device as soon as it is assigned; exceptions here are not caught,
            // unlike in OnReload.
            set { _device = value; ReadDeviceSettings(); }
        }


        string _macAddress;
        public string MacAddress
        {
            get { return _macAddress; }
            // Non-blank values are stored upper-cased, e.g. "aa:bb:cc" becomes "AA:BB:CC".
            set { _macAddress = value; if (!string.IsNullOrWhiteSpace(_macAddress)) { _macAddress = _macAddress.ToUpper(); } RaisePropertyChanged(nameof(MacAddress)); }
        }


        string _ipAddress;
        public string IPAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; RaisePropertyChanged(nameof(IPAddress)); }
        }

        string _defaultIPAddress;
        public string DefaultIPAddress
        {
            get { return _defaultIPAddress; }
            set { _defaultIPAddress = value; RaisePropertyChanged(nameof(DefaultIPAddress)); }
        }


        bool _isStaticIP;
        public bool IsStaticIP
        {
            get { return _isStaticIP; }
            set { _isStaticIP = value; RaisePropertyChanged(nameof(IsStaticIP)); }
        }


        public ICommand SaveCommand { get; private set; }
        public ICommand ReloadCommand { get; private set; }


        public NetworkTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
        }

        private void OnSave()
        {
            try
            {
                WriteDeviceSettings();
                // Waits 100 ms between the write and the read-back that refreshes every property
                // from the device.
                System.Threading.Thread.Sleep(100);
                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable write device settings", ex, "OnSave");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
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
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        private void ReadDeviceSettings()
        {
            if (_device == null) return;
            MacAddress = _device.GetMACAddress();
            IPAddress = _device.GetCurrentIPAddress();
            DefaultIPAddress = _device.GetDefaultIPAddress();
            IsStaticIP = _device.GetIsStaticIP();
        }

        private void WriteDeviceSettings()
        {
            if (_device == null) return;
            // The static-IP flag is always written; an address is written only when the checks
            // below pass.
            _device.SetIsStaticIP(IsStaticIP);

            if (!string.IsNullOrWhiteSpace(IPAddress))
            {
                if (!string.IsNullOrWhiteSpace(DefaultIPAddress) && !IPAddress.Equals(DefaultIPAddress, StringComparison.InvariantCultureIgnoreCase))
                {
                    _device.SetIPAddress(DefaultIPAddress);
                }
            }
        }
    }
}
