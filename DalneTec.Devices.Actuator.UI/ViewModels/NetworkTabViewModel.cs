/*
 * Backs the network tab. It reads DHCP mode, subnet mask, current and configured IP addresses,
 * gateway and MAC address from an Actuator into bindable properties, and writes the editable ones
 * back. Assigning Device reads at once; Reload re-reads, while Save writes, waits and then reads
 * back. Command failures are logged through ErrorLogService and shown through
 * ExceptionWindowDialog, which the owning view sets.
 */
using System;
using System.Threading;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Devices.Actuator.Api;
using DalneTec.DALTATO.Common;
using IDialogService = DalneTec.DALTATO.Common.IDialogService;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.Devices.Actuator.UI.ViewModels
{
    public class NetworkTabViewModel : BindableBase
    {
		#region Fields
		
		/// <summary>
		/// While this is null, reads and writes return at once.
		/// </summary>
		private DalneTec.Devices.Actuator.Api.Actuator _device;
		private bool _isDhcp;
		private string _subnetMask;
		/// <summary>
		/// CurrentIPAddress is the address the device reports now, and IPAddress is the editable
		/// value; a save compares the two to decide whether to send a new address.
		/// </summary>
		private string _currentIPAddress;
		private string _iPAddress;
		private string _gatewayAddress;
		private string _macAddress;

        #endregion Fields

        #region Constructors
        public NetworkTabViewModel()
        {
            ReloadCommand = new DelegateCommand(OnReadDeviceSettings);
            SaveCommand = new DelegateCommand(OnSaveSettings);
        }
        #endregion Constructors

        #region Properties


        public IDialogService ExceptionWindowDialog { get; set; }
		public ICommand ReloadCommand { get; set; }
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Setting this reads all network values; errors raised during that read are not caught in
        /// this class.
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

        public bool IsDhcp
        {
            get { return _isDhcp; }
            set { _isDhcp = value; RaisePropertyChanged(nameof(IsDhcp)); }
        }

        public string SubnetMask
        {
            get { return _subnetMask; }
            set { _subnetMask = value; RaisePropertyChanged(nameof(SubnetMask)); }
        }

        public string CurrentIPAddress
        {
            get { return _currentIPAddress; }
            set { _currentIPAddress = value; RaisePropertyChanged(nameof(CurrentIPAddress)); }
        }

        public string IPAddress
        {
            get { return _iPAddress; }
            set { _iPAddress = value; RaisePropertyChanged(nameof(IPAddress)); }
        }

        public string GatewayAddress
        {
            get { return _gatewayAddress; }
            set { _gatewayAddress = value; RaisePropertyChanged(nameof(GatewayAddress)); }
        }

        public string MacAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; RaisePropertyChanged(nameof(MacAddress)); }
        }

        #endregion Properties

        #region Methods

        private void OnReadDeviceSettings()
        {
            try
            {
                ReadDeviceSettings();
            }
            catch (Exception ex)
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
                // Pauses 100 ms on the calling thread before reading back, so the form shows what
                // the device now reports.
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

			// The MAC and current IP addresses are only read; they are displayed, but
			// WriteDeviceSettings never sends them.
			IsDhcp = _device.IsDhcp();
			SubnetMask = _device.GetSubnetMask();
			CurrentIPAddress = _device.GetCurrentIPAddress();
			IPAddress = _device.GetIPAddress();
			GatewayAddress = _device.GetGatewayAddress();
			MacAddress = _device.GetMacAddress();
        }

        private void WriteDeviceSettings()
        {
            if (_device == null) return;

			// DHCP, subnet mask and gateway are sent on every save in this order, even when
			// unchanged; the IP address goes last and only when it has changed.
			_device.SetDhcp(IsDhcp);
			_device.SetSubnetMask(SubnetMask);
			_device.SetGatewayAddress(GatewayAddress);
			// Example: if the user leaves the IP field equal to the address the device reports,
			// nothing is sent; a blank field is skipped as well.
			if (!string.IsNullOrWhiteSpace(IPAddress) && IPAddress != CurrentIPAddress)
			{
				_device.SetIPAddress(IPAddress);
			}
        }

        #endregion Methods
    }
}
