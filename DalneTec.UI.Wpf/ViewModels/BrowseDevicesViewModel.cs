/*
 * Lets an administrator view, add, edit and remove configured devices and browse discovered ones,
 * while keeping the device service's list in step. The connected list comes from DeviceService and
 * is replaced as a whole on every refresh or save. Each replacement detaches
 * Device_PropertyChanged from the old objects and attaches it to the new ones, so valid edits to
 * address, port, enable or mode are applied at once through ChangeDevices. A one-second timer and
 * a static device-list event update status and the list from other threads, marshalling to the UI
 * dispatcher, and Dispose detaches both. When cancelling is allowed, the list at construction is
 * kept so that ResetConfiguration can restore it.
 */
namespace DalneTec.UI.Wpf.ViewModels
{
    using DalneTec.Common;
    using DalneTec.Common.DeviceInformation;
    using DalneTec.Common.Enumerations;
    using DalneTec.Common.Licensing;
    using DalneTec.Devices.Api;
    using DalneTec.Devices.Api.Level1;
    using DalneTec.UI.Wpf.Resources;
    using Microsoft.Win32;
    using Prism.Commands;
    using DelegateCommand = Prism.Commands.DelegateCommand;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Telerik.Windows.Controls;

    public class BrowseDevicesViewModel : MessageViewModel
    {
        private static readonly Regex IpAddressRegex = new Regex(@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Snapshot of the device list, filled in the constructor only when cancelling is allowed;
        /// ResetConfiguration writes it back. It stays empty otherwise.
        /// </summary>
        private readonly List<DalneTec.Common.DeviceInformation.DeviceInformation> _recoverDevices = new();

        private readonly DeviceService _deviceService;
        private readonly bool _canCancel;
        private readonly List<SupportedDevice> _availableDevices;
        private System.Timers.Timer _refreshTimer;
        private bool _isDisposed;

        private bool _isBrowsing;
        private List<DalneTec.Common.DeviceInformation.DeviceInformation> _discoveredDevices;
        private List<DalneTec.Common.DeviceInformation.DeviceInformation> _connectedDevices;
        private ObservableCollection<DalneTec.Common.DeviceInformation.DeviceInformation> _selectedDevices;
        private DalneTec.Common.DeviceInformation.DeviceInformation _selectedDevice;
        /// <summary>
        /// Device limit set by ReadLicense and exposed as MaxDevices.
        /// </summary>
        private int _deviceCount;
        private bool _isTabSelected;
        private string _errorStatus;
        private bool _isValidDevice;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowseDevicesViewModel" /> class.
        /// </summary>
        /// <param name="canCancel">If set to <c>true</c> [can cancel].</param>
        public BrowseDevicesViewModel(bool canCancel)
        {
            _canCancel = canCancel;
            // Must be assigned before GetAvailableDevices and SaveAllDeviceInfoForRecovery below,
            // because both read it.
            _deviceService = CommonServiceLocator.ServiceLocator.Current.GetInstance<DeviceService>();
            _discoveredDevices = new List<DalneTec.Common.DeviceInformation.DeviceInformation>();
            _connectedDevices = new List<DalneTec.Common.DeviceInformation.DeviceInformation>();

            _availableDevices = this.GetAvailableDevices();
            // ProductCode must be set before ReadLicense, which builds its Unpacker from it.
            ProductCode = ru.ProductCode;

            // The snapshot is taken before any command exists, so it holds the list as it was
            // before the user edits anything.
            this.SaveAllDeviceInfoForRecovery();
            this.ReadLicense();

            this.RefreshDiscoveryCommand = new DelegateCommand(this.DiscoverDevices);
            this.RefreshConnectedDevicesCommand = new DelegateCommand(this.RefreshDevices);
            this.AddDiscoveredDeviceCommand = new DelegateCommand(this.AddDiscoveredDevice);
            this.AddNewDeviceCommand = new DelegateCommand(this.AddNewDevice);
            this.OpenDeviceSettingsCommand = new DelegateCommand<string>(this.OpenDeviceSettings);
            this.RemoveDevicesCommand = new DelegateCommand(this.RemoveDevices);
            this.CloseCommand = new DelegateCommand(this.CloseWindow);

            // Elapsed is raised on a thread-pool thread, not the UI thread, which is why
            // RefreshConnectionStatus snapshots the list and marshals its notification. The timer
            // runs until Dispose stops it.
            _refreshTimer = new System.Timers.Timer
            {
                Interval = 1000, // 1 second
            };
            _refreshTimer.Elapsed += this.RefreshConnectionStatus;
            _refreshTimer.Start();

            // Subscribe to transient device list changes (controller connected/disconnected)
            DeviceService.TransientDeviceListChanged += this.OnTransientDeviceListChanged;
        }

        public ICommand RefreshDiscoveryCommand { get; private set; }

        public ICommand RefreshConnectedDevicesCommand { get; private set; }

        public ICommand AddDiscoveredDeviceCommand { get; private set; }

        public ICommand AddNewDeviceCommand { get; private set; }

        public ICommand OpenDeviceSettingsCommand { get; private set; }

        public ICommand RemoveDevicesCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public ProductCode ProductCode { get; private set; }

        public bool IsBrowsing
        {
            get
            {
                return _isBrowsing;
            }
            set
            {
                _isBrowsing = value;
                this.RaisePropertyChanged("IsBrowsing");
            }
        }

        public List<DalneTec.Common.DeviceInformation.DeviceInformation> DiscoveredDevices
        {
            get
            {
                return _discoveredDevices;
            }
            set
            {
                _discoveredDevices = value;
                this.RaisePropertyChanged("DiscoveredDevices");
            }
        }

        public List<DalneTec.Common.DeviceInformation.DeviceInformation> ConnectedDevices
        {
            get
            {
                return _connectedDevices;
            }
            set
            {
                _connectedDevices = value;
                this.RaisePropertyChanged("ConnectedDevices");
                // ActualDevicesCount and CanAdd derive from this list, so they are announced with
                // it. An in-place Add or RemoveAll on the list raises nothing until ChangeDevices
                // assigns the returned list back.
                this.RaisePropertyChanged("ActualDevicesCount");
                this.RaisePropertyChanged("CanAdd");
            }
        }

        /// <summary>
        /// Entries whose IpAddress is the literal "FileBasedDevice" do not count against the limit;
        /// for example, three entries with one such entry give 2.
        /// </summary>
        public int ActualDevicesCount => ConnectedDevices.Count(item => item.IpAddress != "FileBasedDevice");

        /// <summary>
        /// Created on first access and never replaced, so a view can bind to it and fill it with
        /// the current selection; RemoveDevices reads it.
        /// </summary>
        public ObservableCollection<DalneTec.Common.DeviceInformation.DeviceInformation> SelectedDevices => _selectedDevices ??= new ObservableCollection<DalneTec.Common.DeviceInformation.DeviceInformation>();

        public DalneTec.Common.DeviceInformation.DeviceInformation SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                this.RaisePropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// Gets the number of devices allowed to connect
        /// </summary>
        public int MaxDevices => _deviceCount;

        /// <summary>
        /// Example: with MaxDevices 2 and ActualDevicesCount 2 the result is false. A limit of zero
        /// always gives false.
        /// </summary>
        public bool CanAdd => this.ActualDevicesCount < this.MaxDevices;

        public bool IsTabSelected
        {
            get
            {
                return _isTabSelected;
            }
            set
            {
                _isTabSelected = value;
                // Becoming selected reloads the connected list and starts discovery before the
                // change is announced; deselecting only records the flag.
                if (value)
                {
                    this.LoadDeviceConfigurations();
                }
                this.RaisePropertyChanged("IsTabSelected");
            }
        }

        public string ErrorStatus
        {
            get
            {
                return _errorStatus;
            }
            set
            {
                _errorStatus = value;
                this.RaisePropertyChanged("ErrorStatus");
            }
        }

        public bool IsValidDevice
        {
            get
            {
                return _isValidDevice;
            }
            set
            {
                _isValidDevice = value;
                this.RaisePropertyChanged("IsValidDevice");
            }
        }

        /// <summary>
        /// Gets or sets the dialog via which the exception window is shown.
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        /// <summary>
        /// Gets or sets the dialog via which the add device window is shown.
        /// </summary>
        public IDialogService AddDeviceWindowDialog { get; set; }

        /// <summary>
        /// Resets the device settings configuration.
        /// </summary>
        public void ResetConfiguration()
        {
            // Without cancel support the snapshot is empty, so nothing is restored.
            if (_canCancel)
            {
                // Hands the snapshot to the service, which applies it and returns the list that
                // becomes ConnectedDevices.
                this.ConnectedDevices = _deviceService.ChangeDevices(_recoverDevices);
            }
        }

        /// <summary>
        /// Changes the device settings configuration.
        /// </summary>
        /// <exception cref="InvalidOperationException">The file cannot be written.</exception>
        /// <exception cref="UnauthorizedAccessException">Unauthorized access.</exception>
        /// <exception cref="Exception">Some other error occured.</exception>
        public void ChangeDevices()
        {
            // Unsubscribe before replacing to prevent memory leaks from the old device objects.
            foreach (var device in this.ConnectedDevices)
            {
                // Detaching first means that property changes on the old objects can no longer
                // reach Device_PropertyChanged, which itself calls ChangeDevices.
                device.PropertyChanged -= this.Device_PropertyChanged;
            }
            
            // The service returns the list to use from now on. It is announced through the setter,
            // which also updates the count and CanAdd.
            this.ConnectedDevices = _deviceService.ChangeDevices(this.ConnectedDevices);
            
            // Re-subscribe to new device objects
            foreach (var device in this.ConnectedDevices)
            {
                // Only objects in the returned list are watched, so later edits to them reach
                // Device_PropertyChanged.
                device.PropertyChanged += this.Device_PropertyChanged;
            }
        }

        /// <summary>
        /// Adding and removing devices proceed only when this is true.
        /// </summary>
        public bool CheckUserRole() => ru.CurrentUser == UserRole.Administrator;

        public string SelectedRibbonDevice { get; set; }

        /// <summary>
        /// Adds the discovered device chosen by its text in the ribbon, as the list's add command
        /// does.
        /// </summary>
        public void ConnectDiscoveredRibbonDevice()
        {
            // Picks the discovered device whose ToString equals the ribbon text. If none matches,
            // or nothing has been discovered, the current SelectedDevice is kept and added
            // instead.
            this.SelectedDevice = this.DiscoveredDevices?.FirstOrDefault(d => d.ToString() == this.SelectedRibbonDevice) ?? this.SelectedDevice;
            this.AddDiscoveredDevice();
        }

        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these four properties trigger a save; other changes, such as the
            // ConnectionStatus the timer sets, are ignored.
            if (e.PropertyName == "IpAddress" || e.PropertyName == "IsEnable" ||
                e.PropertyName == "Port" || e.PropertyName == "OperationalMode")
            {
                var deviceInfo = sender as DalneTec.Common.DeviceInformation.DeviceInformation;
                // An invalid address marks the device and leaves the configuration untouched until
                // a valid value is entered.
                if (this.ValidateIPAddress(deviceInfo))
                {
                    this.ChangeDevices();
                }
            }
        }

        private bool ValidateIPAddress(DalneTec.Common.DeviceInformation.DeviceInformation deviceInfo)
        {
            // Cleared first, so a corrected value removes the earlier error mark.
            deviceInfo.IsError = false;
            // The virtual device identity skips the IPv4 check, and so do serial devices, whose
            // IpAddress holds a COM channel name such as "COM3".
            if (deviceInfo.IpAddress == Common.Constant.Constants.VirtualDeviceIdentity ||
                (deviceInfo.IpAddress?.StartsWith("COM", StringComparison.OrdinalIgnoreCase) ?? false))
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(deviceInfo.IpAddress) || !IpAddressRegex.IsMatch(deviceInfo.IpAddress))
            {
                deviceInfo.IsError = true;
                this.ErrorStatus = deviceInfo.Name + " : " + StringResources.InvalidIPAddress;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Load the device configuraions from files
        /// and discovers the devices
        /// </summary>
        internal void LoadDeviceConfigurations()
        {
            // Invoke runs both steps synchronously on the UI thread. DiscoverDevices is async, so
            // this returns once discovery has started, not when it has finished.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.RefreshDevices();
                this.DiscoverDevices();
            }));
        }

        /// <summary>
        /// Save and cache all device information
        /// in order to recover if the changes made 
        /// are not required to be saved
        /// </summary>
        private void SaveAllDeviceInfoForRecovery()
        {
            if (_canCancel)
            {
                // When cancelling is not allowed, the snapshot is never filled. Contains uses
                // DeviceInformation's own equality, so a device equal to one already kept is added
                // only once.
                foreach (var device in _deviceService.GetDevicesInformation())
                {
                    if (!_recoverDevices.Contains(device))
                    {
                        _recoverDevices.Add(device);
                    }
                }
            }
        }

        /// <summary>
        /// Asynchronously discovers available devices
        /// </summary>
        public async void DiscoverDevices()
        {
            try
            {
                // IsBrowsing brackets the awaited discovery so that the view can show progress.
                this.IsBrowsing = true;
                // The spread copies the supported device list into a new collection for the
                // service. When started from the UI thread, the await resumes there, so
                // DiscoveredDevices is assigned on that thread.
                this.DiscoveredDevices = await _deviceService.DiscoverDevices([.. ru.SupportedDevices]);
                this.IsBrowsing = false;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the service, is logged and shown in the
                // exception window.
                this.ShowError("Error while loading discovered devices", ex);
            }
        }

        /// <summary>
        /// Gets the available devices for the current environment
        /// </summary>
        /// <returns>The list of available devices.</returns>
        private List<SupportedDevice> GetAvailableDevices()
        {
            var supportedDevices = ru.SupportedDevices;

            // The generic STD camera is excluded
            var allDevices = _deviceService.AvailableDevices.Where(x => x.DeviceIdentity != Cameras.STD.ToString());

            // An empty supported list means no restriction. For example, with none listed every
            // non-STD device is offered, and with two listed only those two identities remain.
            return !supportedDevices.Any() ? allDevices.ToList() : allDevices.Where(x => supportedDevices.Contains(x.DeviceIdentity)).ToList();
        }

        /// <summary>
        /// Refresh in case the list of connected devices has been changed
        /// </summary>
        public void RefreshDevices()
        {
            try
            {
                // Unsubscribe from old device objects before replacing list
                foreach (var device in this.ConnectedDevices)
                {
                    // Old objects are detached so that they no longer trigger saves once they have
                    // been replaced.
                    device.PropertyChanged -= this.Device_PropertyChanged;
                }
                
                // Reads the list fresh from the static DeviceService; the setter announces it
                // along with the count and CanAdd.
                this.ConnectedDevices = DeviceService.RefreshConnectedDevices();
                
                // Subscribe to new device objects
                foreach (var device in this.ConnectedDevices)
                {
                    device.PropertyChanged += this.Device_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                this.ShowError("Error while refreshing the connected devices", ex);
            }
        }

        /// <summary>
        /// Read Device License count
        /// </summary>
        private void ReadLicense()
        {
            try
            {
                // Unpacks the license for the current product with this machine's key; its
                // DeviceCount becomes the limit.
                var unpacker = new Unpacker(this.ProductCode);

                var productInfo = unpacker.Unpack(ru.MachineSettings.MachineKey,
                                                  ru.LicenseSettings.LicenseKey);
                _deviceCount = productInfo.DeviceCount;
            }
            catch (InvalidLicenseException)
            {
                // If invalid in any way, fall back to the configured number of devices
                _deviceCount = ru.NumberOfDevices;
            }
        }

        /// <summary>
        /// Refreshes connection status for all connected devices
        /// </summary>
        private void RefreshConnectionStatus(object sender, ElapsedEventArgs e)
        {
            // Skip if disposed - don't try to check disposed devices
            if (_isDisposed)
            {
                return;
            }
            
            try
            {
                // Create a snapshot to prevent "Collection was modified" exceptions while enumerating
                var devicesSnapshot = _connectedDevices?.ToList();
                // This is null only if the list field itself is null, and then there is nothing to
                // update.
                if (devicesSnapshot == null)
                {
                    return;
                }
                
                foreach (var device in devicesSnapshot)
                {
                    // Skip if disposed during enumeration
                    if (_isDisposed)
                    {
                        break;
                    }
                    
                    // Looks up the live device by name; a name with no device instance gets a null
                    // status.
                    var instance = _deviceService.GetDevice(device.Name);
                    device.ConnectionStatus = instance?.GetConnectionStatus().ToString();
                }
                
                // Marshal to UI thread for property change notification
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    // Double-check disposal before raising property change
                    if (!_isDisposed)
                    {
                        // Re-announcing the whole list on the UI thread lets bindings re-read each
                        // ConnectionStatus once per tick.
                        this.RaisePropertyChanged("ConnectedDevices");
                    }
                }), DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                // Errors are logged without a dialog, and the timer keeps firing on the next tick.
                ErrorLogService.Error(this.GetType(), "Error refreshing connection status", ex);
            }
        }

        /// <summary>
        /// Shows the error message.
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="ex">The error occurred</param>
        private void ShowError(string message, Exception ex)
        {
            // Logs the failure at fatal level before showing it. ExceptionWindowDialog must be set
            // before any command that can fail runs.
            ErrorLogService.Fatal(this.GetType(), message, ex);
            var errorViewModel = new ExceptionWindowViewModel(ex);
            this.ExceptionWindowDialog.ShowDialog(errorViewModel);
        }

        /// <summary>
        /// A second call returns at once without repeating the teardown.
        /// </summary>
        public override void Dispose()
        {
            // Prevent double disposal
            if (_isDisposed)
            {
                return;
            }
            // Set before any teardown, so a timer tick or device-list event already in progress
            // sees it and stops early.
            _isDisposed = true;
            
            // Unsubscribe from device service events FIRST to stop receiving callbacks
            DeviceService.TransientDeviceListChanged -= this.OnTransientDeviceListChanged;
            
            // Unsubscribe from timer and dispose
            if (_refreshTimer != null)
            {
                // Stopped before Elapsed is detached and the timer disposed; setting the field to
                // null marks the timer as gone.
                _refreshTimer.Stop();
                _refreshTimer.Elapsed -= this.RefreshConnectionStatus;
                _refreshTimer.Dispose();
                _refreshTimer = null;
            }
            
            // Unsubscribe from device property change events to prevent memory leaks
            if (this.ConnectedDevices != null)
            {
                // Detaches from the current objects so that they no longer hold references to this
                // view model through the handler.
                foreach (var device in this.ConnectedDevices)
                {
                    device.PropertyChanged -= this.Device_PropertyChanged;
                }
            }
            
            // Base cleanup runs last, after all handlers are detached.
            base.Dispose();
        }

        /// <summary>
        /// Handles device list changes, including transient device connect/disconnect events.
        /// </summary>
        private void OnTransientDeviceListChanged(object sender, EventArgs e)
        {
            // Events that arrive after Dispose has started are dropped.
            if (_isDisposed)
            {
                return;
            }
            
            try
            {
                // Marshal to UI thread
                var dispatcher = Application.Current?.Dispatcher;
                // With no dispatcher, or one that is shutting down, nothing is refreshed.
                if (dispatcher == null || dispatcher.HasShutdownStarted)
                    return;
                    
                // RefreshDevices is queued to run later on the UI thread, not on the thread that
                // raised the event.
                dispatcher.BeginInvoke(new Action(this.RefreshDevices), DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(), "Error refreshing devices after transient device change", ex);
            }
        }
        
        /// <summary>
        /// To remove the devices from the list
        /// </summary>
        internal void RemoveDevices()
        {
            try
            {
                // Non-administrators get no effect and no message.
                if (this.CheckUserRole())
                {
                    // A deferred query over SelectedDevices, evaluated again by Any and by
                    // RemoveAll. Devices are matched by name, so every connected entry that shares
                    // a selected name is removed.
                    var deviceNames = this.SelectedDevices.Select(x => x.Name);

                    if (deviceNames.Any())
                    {
                        // Unsubscribe from devices being removed
                        foreach (var device in this.ConnectedDevices)
                        {
                            // All devices are detached, not only the removed ones; ChangeDevices
                            // then attaches to the list it gets back.
                            device.PropertyChanged -= this.Device_PropertyChanged;
                        }
                        
                        // Removes from the current list in place; ChangeDevices below applies the
                        // list and announces it.
                        this.ConnectedDevices.RemoveAll(x => deviceNames.Contains(x.Name));
                        this.ChangeDevices();
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowError("Error while removing the selected devices", ex);
            }
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        private void CloseWindow()
        {
            try
            {
                // Passes true as the dialog result.
                this.OnCloseRequest(true);
            }
            catch (Exception ex)
            {
                this.ShowError("Error closing browse window", ex);
            }
        }

        private void AddDiscoveredDevice()
        {
            try
            {
                // Needs a selected discovered device and an administrator.
                if (this.SelectedDevice != null && this.CheckUserRole())
                {
                    // Re-reads the license so that the dialog checks against the current limit.
                    this.ReadLicense();
                    // The dialog gets the current devices and the limit, with the discovered
                    // device as its starting point.
                    var viewModel = new AddDeviceViewModel(_availableDevices, this.ConnectedDevices, this.MaxDevices, this.SelectedDevice);
                    var result = this.AddDeviceWindowDialog.ShowNewDialog(viewModel);
                    // Only a result of true adds a device; any other result leaves the list
                    // unchanged.
                    if (result == true)
                    {
                        // Name, type and address come from the dialog, while the subnet mask and
                        // IP mode are kept from the discovered device.
                        var deviceConfig = new DalneTec.Common.DeviceInformation.DeviceInformation
                        {
                            Name = viewModel.Name,
                            Type = viewModel.Type.DeviceType,
                            SubType = viewModel.Type.DeviceIdentity,
                            IpAddress = viewModel.IPAddress,
                            SubnetMask = SelectedDevice.SubnetMask,
                            IPMode = SelectedDevice.IPMode,
                            Port = viewModel.Port,
                        };

                        // Added in place, after which ChangeDevices applies the list and announces
                        // it.
                        this.ConnectedDevices.Add(deviceConfig);
                        this.ChangeDevices();
                    }
                    // The dialog view model is disposed whether or not a device was added.
                    viewModel.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.ShowError("Error while adding the discovered device", ex);
            }
        }

        private void AddNewDevice()
        {
            try
            {
                // Only administrators can add.
                if (this.CheckUserRole())
                {
                    this.ReadLicense();
                    // There is no discovered device here, so the dialog starts empty.
                    var viewModel = new AddDeviceViewModel(_availableDevices, this.ConnectedDevices, this.MaxDevices);

                    var result = this.AddDeviceWindowDialog.ShowNewDialog(viewModel);
                    if (result == true)
                    {
                        var deviceConfig = new DalneTec.Common.DeviceInformation.DeviceInformation
                        {
                            Name = viewModel.Name,
                            Type = viewModel.Type.DeviceType,
                            SubType = viewModel.Type.DeviceIdentity,
                        };

                        // Serial devices take the COM and serial-line settings; other devices take
                        // only address and port.
                        if (viewModel.IsSerial)
                        {
                            deviceConfig.ComChannel = viewModel.SelectedComChannelNumber;
                            deviceConfig.LmgAddress = viewModel.SelectedLmgAddress;
                            // The selections are stored as their integer values.
                            deviceConfig.CardChannel = (int)viewModel.SelectedCardChannel;
                            deviceConfig.BaudRate = (int)viewModel.SelectedBaudRate;
                            deviceConfig.DataBits = (int)viewModel.SelectedDataBit;
                            deviceConfig.Parity = (int)viewModel.SelectedParity;
                            deviceConfig.StopBits = (int)viewModel.SelectedStopBits;
                            // Serial devices reuse IpAddress for the COM channel name and Port for
                            // the LMG address, so the IP check in ValidateIPAddress lets COM
                            // channel names through.
                            deviceConfig.IpAddress = viewModel.SelectedComChannel;
                            deviceConfig.Port = viewModel.SelectedLmgAddress.ToString();
                        }
                        else
                        {
                            deviceConfig.IpAddress = viewModel.IPAddress;
                            deviceConfig.Port = viewModel.Port;
                        }

                        this.ConnectedDevices.Add(deviceConfig);
                        this.ChangeDevices();
                    }
                    viewModel.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.ShowError("Error while adding a new device", ex);
            }
        }

        private void OpenDeviceSettings(string deviceName)
        {
            try
            {
                // The service looks up the settings UI by device name. Nothing opens when it has
                // none or when it is not a UserControl.
                var deviceSettingsUI = DeviceService.GetDeviceSettingsUI(deviceName);
                if (deviceSettingsUI != null)
                {
                    var control = deviceSettingsUI as UserControl;
                    if (control != null)
                    {
                        // Shown modally and centred on the main window, with a fixed size.
                        var window = new RadWindow
                        {
                            Header = deviceName + " " + StringResources.Settings,
                            Content = control,
                            ResizeMode = ResizeMode.NoResize,
                            Owner = Application.Current.MainWindow,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        };
                        window.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowError("Error while opening the device settings window", ex);
            }
        }
    }
}
