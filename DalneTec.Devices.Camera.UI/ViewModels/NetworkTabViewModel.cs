/*
 * Edits a camera's network settings: DHCP flag, IP address and subnet mask. Assigning Device or
 * running Reload reads them from the device. Save writes them on a thread-pool task, waits 100 ms
 * and reads them back, with IsSaving true throughout.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api.Level2;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalneTec.Devices.Camera.UI.ViewModels
{
    public class NetworkTabViewModel : BindableBase
    {
        #region Private Fields
        private bool _isSaving;
        private bool _isDHCP;
        /// <summary>
        /// Initial values shown before any device is read. ReadDeviceSettings replaces the IP
        /// address and the mask, while Port keeps its initial 1040.
        /// </summary>
        private string _ipAddress = "10.220.50.202";
        private string _ipAddressDuplicate = string.Empty;
        private int _port = 1040;
        private string _subnetMask = string.Empty;
        private CameraBase _device;
        #endregion

        public NetworkTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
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

        public ICommand SaveCommand { get; private set; }

        public ICommand ReloadCommand { get; private set; }

        public bool IsDHCP
        {
            get { return _isDHCP; }
            set
            {
                _isDHCP = value;
                RaisePropertyChanged(nameof(IsDHCP));
            }
        }

        public bool IsSaving
        {
            get { return _isSaving; }
            set
            {
                _isSaving = value;
                RaisePropertyChanged(nameof(IsSaving));
            }
        }

        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                RaisePropertyChanged(nameof(IPAddress));
            }
        }

        public string IPAddressDuplicate
        {
            get { return _ipAddressDuplicate; }
            set
            {
                _ipAddressDuplicate = value;
                RaisePropertyChanged(nameof(IPAddressDuplicate));
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                RaisePropertyChanged(nameof(Port));
            }
        }

        public string SubnetMask
        {
            get { return _subnetMask; }
            set
            {
                _subnetMask = value;
                RaisePropertyChanged(nameof(SubnetMask));
            }
        }

        #region Private

        private void OnReload()
        {
            ReadDeviceSettings();
        }

        /// <summary>
        /// IsSaving is set for the length of the save so the view can show progress. The finally
        /// block clears it even when the write or the read-back throws, and the exception is then
        /// caught and logged in the async void method.
        /// </summary>
        private async void OnSave()
        {
            try
            {
                IsSaving = true;
                // Task.Run keeps the write, the 100 ms wait and the read-back off the calling
                // thread. The property changes raised by ReadDeviceSettings therefore come from a
                // pool thread.
                await Task.Run(() =>
                {
                    WriteDeviceSettings();
                    Task.Delay(100).Wait();
                    // Read back the settings
                    ReadDeviceSettings();
                });
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable write device settings", ex, "OnSave");
            }
            finally
            {
                IsSaving = false;
            }
        }

        private void ReadDeviceSettings()
        {
            if (_device == null)
                return;
            // Camera network
            IsDHCP = _device.GetDHCP();
            IPAddress = _device.GetIPAddress();
            SubnetMask = _device.GetSubnetMask();
        }

        private void WriteDeviceSettings()
        {
            if (_device == null)
                return;

            // Both strings must parse as IP addresses or nothing is sent; the initial empty
            // SubnetMask, for instance, fails to parse. They must parse even when IsDHCP is true,
            // because the flag travels in the same call.
            if (System.Net.IPAddress.TryParse(IPAddress, out System.Net.IPAddress ip) && System.Net.IPAddress.TryParse(SubnetMask, out System.Net.IPAddress mask))
            {
                _device.SetIPAddress(IsDHCP, ip, mask);
            }
                
            // Runs whether or not the addresses parsed and were sent.
            _device.UpdateTag(CameraUISettings.NetworkTab);
        }
        #endregion
    }
}
