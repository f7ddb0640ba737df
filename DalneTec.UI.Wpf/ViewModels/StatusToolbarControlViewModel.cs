/*
 * Keeps the status toolbar's bindable state in step with a shared StatusToolbarService: device
 * list, IO modules, logging, recording, Modbus, OPC UA, error text and the configured disk. The
 * constructor resolves and starts the service, subscribes twelve handlers and copies the service's
 * current values into the properties. After that, each change arrives through an event handler.
 * Handlers that touch WPF objects (message boxes, desktop alerts, the main window) run through the
 * application dispatcher. The toolbar's configuration popups get their view models here and are
 * opened through commands. Dispose removes every subscription and releases the child view models
 * and the alert manager this instance created.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Licensing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Devices.IOModules;
using DalneTec.Processors;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.ViewModels.IOManager;
using DalneTec.UI.Wpf.Views;
using Microsoft.Win32;
using Prism.Commands;
using DelegateCommand = Prism.Commands.DelegateCommand;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Button = System.Windows.Controls.Button;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace DalneTec.UI.Wpf.ViewModels;

public class StatusToolbarControlViewModel : MessageViewModel
{
    #region Fields

    private readonly StatusToolbarService _statusToolbarService;
    private bool _isLogging;
    private bool _isRecording;
    /// <summary>
    /// Starts as an empty list, while _modules starts null; the constructor replaces both with the
    /// service's current lists.
    /// </summary>
    private List<DeviceInformation> _devices = [];
    private List<IIOModule> _modules;
    private bool _isModbusConnected;
    private string _modbusOperation;

    private string _errorCount;
    /// <summary>
    /// The four tooltip fields start with the idle or disconnected texts, which match the false
    /// defaults of the flags they describe before any setter has run.
    /// </summary>
    private string _loggingToolTip = StringResources.Waiting_For_Data_Logging;
    private string _recordingToolTip = StringResources.Waiting_For_Recording;
    private string _modbusToolTip = StringResources.Modbus_Disconnected;
    private string _opcToolTip = StringResources.Opc_Disconnected;
    private bool _disposed;
    private readonly ViewService _viewService;
    /// <summary>
    /// One alert object is shared by every instance, and each file error overwrites its header and
    /// content before it is shown again.
    /// </summary>
    private static readonly RadDesktopAlert _alert = new();
    /// <summary>
    /// Static but reassigned in every constructor, so the last constructed instance owns it, and
    /// disposing that instance nulls it for all of them.
    /// </summary>
    private static RadDesktopAlertManager _alertManager;
    /// <summary>
    /// The manager this instance created, kept so Dispose can close its alerts and tell whether the
    /// shared static still points to it.
    /// </summary>
    private RadDesktopAlertManager _ownAlertManager;
    private string _driveName;
    private bool _isNetWorkDrive;
    private string _configuredDriveStatus;
    private string _totalSize;
    private string _availableDiskSpace;
    private double _totalPercentageOfDiskUsed;
    private bool _isOpcStatusConnected;
    private bool _showDeviceWindowPopup;
    private bool _showLoggingWindowPopup;
    private bool _showRecordingWindowPopup;
    private bool _showEventViewerPopup;
    private bool _showConfigureModuleWindowPopup;
    private BrowseDevicesViewModel _deviceWindowVM;
    private LogConfigurationViewModel _loggingWindowVM;
    private VideoRecordingConfigurationViewModel _recordingWindowVM;
    private ConfigureModulesViewModel _configureModuleWindowVM;
    private EventViewerWindowViewModel _eventViewerWindowVM;
    /// <summary>
    /// The drive-missing dialog and the file-error dialog are separate boxes, so one can open while
    /// the other is showing. Dispose sets both to null, and the handlers check for null before
    /// showing them.
    /// </summary>
    private RadMessageBox StatusToolBarMessageBox = new()
    {
        Name = "StatusToolBarMessageBox",
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
        CancelButtonVisibility = Visibility.Collapsed,
    };
    private RadMessageBox BackgroundRecordingMessageBox = new()
    {
        Name = "BackgroundRecordingMessageBox",
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
        CancelButtonVisibility = Visibility.Collapsed,
    };
    #endregion

    #region Public Properties

    public List<DeviceInformation> Devices
    {
        get { return _devices; }
        set
        {
            _devices = value;
            RaisePropertyChanged(nameof(Devices));
        }
    }

    public List<IIOModule> Modules
    {
        get { return _modules; }
        set
        {
            _modules = value;
            RaisePropertyChanged(nameof(Modules));
        }
    }

    public bool IsLogging
    {
        get { return _isLogging; }
        set
        {
            _isLogging = value;
            RaisePropertyChanged(nameof(IsLogging));
            // The tooltip follows the flag, so callers set only IsLogging and the bound tooltip
            // updates through LoggingToolTip's own notification.
            if (_isLogging)
            {
                LoggingToolTip = StringResources.DataLoggingRibbon_Title;
            }
            else
            {
                LoggingToolTip = StringResources.Waiting_For_Data_Logging;
            }
        }
    }

    public bool IsRecording
    {
        get { return _isRecording; }
        set
        {
            _isRecording = value;
            RaisePropertyChanged(nameof(IsRecording));

            if (_isRecording)
            {
                RecordingToolTip = StringResources.Video_Recording;
            }
            else
            {
                RecordingToolTip = StringResources.Waiting_For_Recording;
            }
        }
    }

    public string ErrorCount
    {
        get { return _errorCount; }
        set
        {
            _errorCount = value;
            RaisePropertyChanged(nameof(ErrorCount));
        }
    }

    public string DriveName
    {
        get { return _driveName; }
        set
        {
            _driveName = value;
            RaisePropertyChanged(nameof(DriveName));
        }
    }

    public bool IsNetworkDrive
    {
        get { return _isNetWorkDrive; }
        set
        {
            _isNetWorkDrive = value;
            RaisePropertyChanged(nameof(IsNetworkDrive));
        }
    }

    public string ConfiguredDriveStatus
    {
        get { return _configuredDriveStatus; }
        set
        {
            _configuredDriveStatus = value;
            RaisePropertyChanged(nameof(ConfiguredDriveStatus));
        }
    }
    /// <summary>
    /// A computed property with no change notification of its own. It is true only for a local
    /// drive with a known name, so setting DriveName to null (as the network-drive handler does) or
    /// switching to a network drive makes it false.
    /// </summary>
    public bool IsDriveExist
    {
        get { return !IsNetworkDrive && DriveName != null; }
    }

    public string TotalSize
    {
        get { return _totalSize; }
        set
        {
            _totalSize = value;
            RaisePropertyChanged(nameof(TotalSize));
        }
    }

    public string AvailableDiskSpace
    {
        get { return _availableDiskSpace; }
        set
        {
            _availableDiskSpace = value;
            RaisePropertyChanged(nameof(AvailableDiskSpace));
        }
    }

    public double TotalPercentageOfDiskUsed
    {
        get { return _totalPercentageOfDiskUsed; }
        set
        {
            _totalPercentageOfDiskUsed = value;
            RaisePropertyChanged(nameof(TotalPercentageOfDiskUsed));
        }
    }

    public bool IsModBusConnected
    {
        get { return _isModbusConnected; }
        set
        {
            _isModbusConnected = value;
            RaisePropertyChanged(nameof(IsModBusConnected));
            if (_isModbusConnected)
            {
                ModbusToolTip = StringResources.Modbus_Connected;
            }
            else
            {
                ModbusToolTip = StringResources.Modbus_Disconnected;
            }
        }
    }

    public string ModbusOperation
    {
        get { return _modbusOperation; }
        set
        {
            _modbusOperation = value;
            RaisePropertyChanged(nameof(ModbusOperation));
        }
    }

    /// <summary>
    /// This is read from the view service on every get and raises no change notification, so a
    /// licence change shows only when the binding reads it again.
    /// </summary>
    public bool IsOPCUALicensed
    {
        get
        {
            return _viewService.IsLicensed(ImageProFeatures.OPC);
        }
    }

    public bool IsOpcStatusConnected
    {
        get { return _isOpcStatusConnected; }
        set
        {
            _isOpcStatusConnected = value;
            RaisePropertyChanged(nameof(IsOpcStatusConnected));
            if (_isOpcStatusConnected)
            {
                OpcToolTip = StringResources.Opc_Connected;
            }
            else
            {
                OpcToolTip = StringResources.Opc_Disconnected;
            }
        }
    }

    public string LoggingToolTip
    {
        get { return _loggingToolTip; }
        set
        {
            _loggingToolTip = value;
            RaisePropertyChanged(nameof(LoggingToolTip));
        }
    }

    public string RecordingToolTip
    {
        get { return _recordingToolTip; }
        set
        {
            _recordingToolTip = value;
            RaisePropertyChanged(nameof(RecordingToolTip));
        }
    }
    public string ModbusToolTip
    {
        get { return _modbusToolTip; }
        set
        {
            _modbusToolTip = value;
            RaisePropertyChanged(nameof(ModbusToolTip));
        }
    }

    public string OpcToolTip
    {
        get { return _opcToolTip; }
        set
        {
            _opcToolTip = value;
            RaisePropertyChanged(nameof(OpcToolTip));
        }
    }

    public bool ShowDeviceWindowPopup
    {
        get { return _showDeviceWindowPopup; }
        set
        {
            _showDeviceWindowPopup = value;
            RaisePropertyChanged(nameof(ShowDeviceWindowPopup));
        }
    }

    public bool ShowLoggingWindowPopup
    {
        get { return _showLoggingWindowPopup; }
        set
        {
            _showLoggingWindowPopup = value;
            RaisePropertyChanged(nameof(ShowLoggingWindowPopup));
        }
    }

    public bool ShowRecordingWindowPopup
    {
        get { return _showRecordingWindowPopup; }
        set
        {
            _showRecordingWindowPopup = value;
            RaisePropertyChanged(nameof(ShowRecordingWindowPopup));
        }
    }

    public bool ShowEventViewerPopup
    {
        get { return _showEventViewerPopup; }
        set
        {
            _showEventViewerPopup = value;
            RaisePropertyChanged(nameof(ShowEventViewerPopup));
        }
    }

    public bool ShowConfigureModuleWindowPopup
    {
        get { return _showConfigureModuleWindowPopup; }
        set
        {
            _showConfigureModuleWindowPopup = value;
            RaisePropertyChanged(nameof(ShowConfigureModuleWindowPopup));
        }
    }

    public BrowseDevicesViewModel DeviceWindowVM
    {
        get { return _deviceWindowVM; }
        set
        {
            _deviceWindowVM = value;
            RaisePropertyChanged(nameof(DeviceWindowVM));
        }
    }

    public LogConfigurationViewModel LoggingWindowVM
    {
        get { return _loggingWindowVM; }
        set
        {
            _loggingWindowVM = value;
            RaisePropertyChanged(nameof(LoggingWindowVM));
        }
    }

    public VideoRecordingConfigurationViewModel RecordingWindowVM
    {
        get { return _recordingWindowVM; }
        set
        {
            _recordingWindowVM = value;
            RaisePropertyChanged(nameof(RecordingWindowVM));
        }
    }

    public ConfigureModulesViewModel ConfigureModuleWindoVM
    {
        get { return _configureModuleWindowVM; }
        set
        {
            _configureModuleWindowVM = value;
            RaisePropertyChanged(nameof(ConfigureModuleWindoVM));
        }
    }

    public EventViewerWindowViewModel EventViewerWindowVM
    {
        get { return _eventViewerWindowVM; }
        set
        {
            _eventViewerWindowVM = value;
            RaisePropertyChanged(nameof(EventViewerWindowVM));
        }
    }

    /// <summary>
    /// Each command is assigned once in the constructor; the close commands only clear their popup
    /// flag.
    /// </summary>
    public ICommand DeviceWindowCommand { get; private set; }
    public ICommand CloseDeviceWindowPopupCommand { get; private set; }
    public ICommand CloseLoggingWindowPopupCommand { get; private set; }
    public ICommand CloseRecordingWindowPopupCommand { get; private set; }
    public ICommand CloseIOModuleWindowPopupCommand { get; private set; }
    public ICommand CloseEventViewerPopupCommand { get; private set; }
    public ICommand DataLoggingWindowCommand { get; private set; }
    public ICommand VideoRecordingWindowCommand { get; private set; }
    public ICommand ConfigureModuleWindowCommand { get; private set; }
    #endregion

    #region Constructors

    public StatusToolbarControlViewModel()
    {
        // The service comes from the service locator, and Start is called on it before any handler
        // is attached.
        _statusToolbarService = ServiceLocator.Current.GetInstance<StatusToolbarService>();
        _statusToolbarService.Start();
        _viewService = ServiceLocator.Current.GetInstance<ViewService>();
        // Each subscription here has a matching removal in Dispose; when you add or remove an
        // event, change both lists together.
        _statusToolbarService.ConnectionConfigurationChanged += StatusToolbarService_ConnectionStatusChanged;
        _statusToolbarService.LoggingStatusChanged += StatusToolbarService_LoggingStatusChanged;
        _statusToolbarService.RecordingStatusChanged += StatusToolbarService_RecordingStatusChanged;
        _statusToolbarService.IOStatusChanged += StatusToolbarService_IOStatusChanged;
        _statusToolbarService.ModbusStatusChanged += StatusToolbarService_ModbusStatusChanged;
        _statusToolbarService.OpcUAStatusChanged += StatusToolbarService_OpcUAStatusChanged;
        _statusToolbarService.ErrorCountChanged += StatusToolbarService_ErrorCountChanged;
        _statusToolbarService.SettingsChanged += StatusToolbarService_SettingsChanged;
        _statusToolbarService.SettingsChangedToNetworkDrive += StatusToolbarService_SettingsChangedToNetworkDrive;
        _statusToolbarService.NetworkDriveStatusChanged += StatusToolbarService_NetworkDriveStatusChanged;
        _statusToolbarService.FileErrorOccurred += StatusToolbarService_FileErrorOccurred;
        _statusToolbarService.TriggerScreenshotEvent += StatusToolbarService_TriggerScreenshotEvent;
        // These assignments copy the service's current state so the toolbar is correct before the
        // first event arrives; each setter raises its notification and updates its tooltip.
        Devices = _statusToolbarService.Devices;
        IsLogging = _statusToolbarService.IsLogging;
        IsRecording = _statusToolbarService.IsRecording;
        Modules = _statusToolbarService.Modules;
        IsModBusConnected = _statusToolbarService.IsModbusConnected;
        ModbusOperation = _statusToolbarService.ModbusOperation;

        UpdateErrorCount();
        // The order matters because the four-argument overload always sets IsNetworkDrive to
        // false, and the bool overload then applies the service's real flag. For a network drive,
        // the first call sets the name and sizes, and the second sets IsNetworkDrive true, zeroes
        // the percentage and sets the network status text.
        UpdateDiskStatus(_statusToolbarService.DriveName,
                        _statusToolbarService.TotalSize,
                        _statusToolbarService.AvailableDiskSpace,
                        _statusToolbarService.TotalPercentageOfDiskUsed);
        UpdateDiskStatus(_statusToolbarService.IsNetworkDrive);
        // The device, module and event-viewer view models are created here. The logging and
        // recording ones stay null until their commands build them.
        _deviceWindowVM = new(false);
        _configureModuleWindowVM = new();
        _eventViewerWindowVM = new();
        DeviceWindowCommand = new DelegateCommand(OpenDeviceConfigurationWindow);
        DataLoggingWindowCommand = new DelegateCommand(OpenDataLoggingConfigurationWindow);
        VideoRecordingWindowCommand = new DelegateCommand(OpenVideoRecordingConfigurationWindow);
        ConfigureModuleWindowCommand = new DelegateCommand(OpenModuleConfigurationWindow);
        CloseDeviceWindowPopupCommand = new DelegateCommand(() => ShowDeviceWindowPopup = false);
        CloseLoggingWindowPopupCommand = new DelegateCommand(() => ShowLoggingWindowPopup = false);
        CloseRecordingWindowPopupCommand = new DelegateCommand(() => ShowRecordingWindowPopup = false);
        CloseIOModuleWindowPopupCommand = new DelegateCommand(() => ShowConfigureModuleWindowPopup = false);
        CloseEventViewerPopupCommand = new DelegateCommand(() => ShowEventViewerPopup = false);
        // Creates this instance's bottom-right alert manager and publishes it through the static
        // field that the file-error handler uses.
        _ownAlertManager = new RadDesktopAlertManager(AlertScreenPosition.BottomRight);
        _alertManager = _ownAlertManager;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Handles Camera or tracker connect status change
    /// </summary>
    /// <param name="devices"></param>
    private void StatusToolbarService_ConnectionStatusChanged(List<DeviceInformation> devices)
    {
        // Handlers that only set properties run on whichever thread raised the event. The setters
        // replace the list reference and raise a notification.
        Devices = devices;
    }

    private void StatusToolbarService_IOStatusChanged(List<IIOModule> modules)
    {
        Modules = modules;
    }


    /// <summary>
    /// Handles Modbus status change
    /// </summary>
    /// <param name="isModbusConnected"></param>
    /// <param name="modbusOperation"></param>
    private void StatusToolbarService_ModbusStatusChanged(bool isModbusConnected, string modbusOperation)
    {
        IsModBusConnected = isModbusConnected;
        ModbusOperation = modbusOperation;
    }

    /// <summary>
    /// Handles OpcUA status change
    /// </summary>
    /// <param name="opcUAStatus"></param>
    private void StatusToolbarService_OpcUAStatusChanged(bool opcUAStatus)
    {
        IsOpcStatusConnected = opcUAStatus;
    }

    /// <summary>
    /// Handles logging status change.
    /// </summary>
    /// <param name="isLogging"></param>
    private void StatusToolbarService_LoggingStatusChanged(bool islogging)
    {
        IsLogging = islogging;
    }

    /// <summary>
    /// Handles recording status change.
    /// </summary>
    /// <param name="isRecording"></param>
    private void StatusToolbarService_RecordingStatusChanged(bool isRecording)
    {
        IsRecording = isRecording;
    }


    /// <summary>
    /// Handles Error count change.
    /// </summary>
    /// <param name="errorCount"></param>
    private void StatusToolbarService_ErrorCountChanged(long errorCount)
    {
        // The numeric count is not passed on. UpdateErrorCount sets the same resource text each
        // time, which still raises a change notification.
        UpdateErrorCount();
    }

    /// <summary>
    /// Handles Settings chnaged
    /// </summary>
    /// <param name="driveName"></param>
    /// <param name="totalSize"></param>
    /// <param name="availableDiskSpace"></param>
    /// <param name="totalPercentageOfDiskUsed"></param>
    private void StatusToolbarService_SettingsChanged(string driveName, string totalSize, string availableDiskSpace, double totalPercentageOfDiskUsed)
    {
        // This goes through the four-argument overload, which also resets IsNetworkDrive to false.
        UpdateDiskStatus(driveName, totalSize, availableDiskSpace, totalPercentageOfDiskUsed);
    }

    /// <summary>
    /// Handles settings changed
    /// </summary>
    /// <param name="isNetworkDrive"></param>
    private void StatusToolbarService_SettingsChangedToNetworkDrive(bool isNetworkDrive)
    {
        UpdateDiskStatus(isNetworkDrive);
    }

    /// <summary>
    /// Network Drive Status changed event handler method.
    /// </summary>
    /// <param name="driveName"></param>
    private void StatusToolbarService_NetworkDriveStatusChanged(string driveName)
    {

        // Clearing DriveName makes IsDriveExist false, and the percentage is reset so the usage
        // display does not keep the old drive's figure.
        DriveName = null;
        TotalPercentageOfDiskUsed = 0;
        ConfiguredDriveStatus = StringResources.Configured_Drive_Doesnot_Exist;

        string message = string.Format(StringResources.Drive_Location_Not_Found, driveName);

        // Invoke blocks the service's thread until the UI thread has run the delegate, because the
        // message box is a WPF object and must be shown on the UI thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // The null check skips the dialog after Dispose. The IsLoaded check stops repeated
            // events from showing the box again while it is still open.
            if (StatusToolBarMessageBox is not null && !StatusToolBarMessageBox.IsLoaded)
            {
                StatusToolBarMessageBox.DisplayDialog(message);
            }
        });
    }


    /// <summary>
    /// StatusToolbar_ErrorOccurred will call when file error occurred.
    /// </summary>
    /// <param name="message"></param>
    private void StatusToolbarService_FileErrorOccurred(string message)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // The alert is shown through the static manager, which refers to the most recently
            // constructed instance's manager, not necessarily this one's.
            _alert.Background = new SolidColorBrush(Colors.Gray);
            _alert.Header = StringResources.Utilization_DriveSpace;
            _alert.Content = message;
            // int.MaxValue milliseconds is about 24.8 days, so the alert in effect stays until it
            // is closed.
            _alert.ShowDuration = int.MaxValue;
            _alert.CanAutoClose = true;
            _alertManager.ShowAlert(_alert, true);

            if (BackgroundRecordingMessageBox is not null && !BackgroundRecordingMessageBox.IsLoaded)
            {
                BackgroundRecordingMessageBox.DisplayDialog(message);
            }
        });
    }

    /// <summary>
    /// TriggerScreenshotEvent will call to save time-lapse screenshot
    /// </summary>
    /// <param name="fileName"></param>
    private void StatusToolbarService_TriggerScreenshotEvent(string fileName)
    {
        // Rendering a Visual needs the UI thread, so the whole capture and save runs inside the
        // dispatcher call.
        Application.Current.Dispatcher.Invoke(() =>
        {
            var window = Application.Current.MainWindow;
            // The bitmap size is the main window's actual size, truncated to whole pixels at 96
            // DPI. For example, a 1280.6 × 720.4 window gives a 1280 × 720 PNG.
            var renderTargetBitmap = new RenderTargetBitmap((int)window.ActualWidth, (int)window.ActualHeight,
                96, 96, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(window);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            // FileMode.Create overwrites any existing file with the same name. The using block
            // closes the stream once the encoder has written the PNG.
            using (var fileStream = new FileStream(fileName, FileMode.Create))
            {
                encoder.Save(fileStream);
            }
        });
    }


    /// <summary>
    /// Opens device configuration window
    /// </summary>
    private void OpenDeviceConfigurationWindow()
    {
        // The device view model is kept and reloaded on each open, unlike the logging and
        // recording view models, which are rebuilt.
        _deviceWindowVM.LoadDeviceConfigurations();
    }

    /// <summary>
    /// Opens IO module configuration window
    /// </summary>
    private void OpenModuleConfigurationWindow()
    {
        _configureModuleWindowVM.LoadModuleConfigurations();
    }

    /// <summary>
    /// Opens Datalogging configuration window.
    /// </summary>
    private void OpenDataLoggingConfigurationWindow()
    {
        // Load the current configurations again in case they have been modified by
        // another viewmodel in the meantime.
        LoggingWindowVM = new LogConfigurationViewModel();
    }

    /// <summary>
    /// Opens video recording configuration window.
    /// </summary>
    private void OpenVideoRecordingConfigurationWindow()
    {
        // Load the current configurations again in case they have been modified by
        // another viewmodel in the meantime.
        RecordingWindowVM = new VideoRecordingConfigurationViewModel();
    }


    /// <summary>
    /// LoadModuleConfigurationWindow
    /// </summary>
    public void LoadModuleConfigurationWindow()
    {
        // A public entry point that does the same reload as the configure-module command, for
        // callers outside the command binding.
        _configureModuleWindowVM.LoadModuleConfigurations();
    }

    /// <summary>
    /// Dispose the resources.
    /// </summary>
    public override void Dispose()
    {
        // The _disposed flag makes a second Dispose call a no-op, so handlers are not removed
        // twice and child view models are not disposed twice.
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        // Removing the handlers stops the service from keeping this instance alive and from
        // calling it after disposal.
        if (_statusToolbarService != null)
        {
            _statusToolbarService.ConnectionConfigurationChanged -= StatusToolbarService_ConnectionStatusChanged;
            _statusToolbarService.LoggingStatusChanged -= StatusToolbarService_LoggingStatusChanged;
            _statusToolbarService.RecordingStatusChanged -= StatusToolbarService_RecordingStatusChanged;
            _statusToolbarService.IOStatusChanged -= StatusToolbarService_IOStatusChanged;
            _statusToolbarService.ModbusStatusChanged -= StatusToolbarService_ModbusStatusChanged;
            _statusToolbarService.OpcUAStatusChanged -= StatusToolbarService_OpcUAStatusChanged;
            _statusToolbarService.ErrorCountChanged -= StatusToolbarService_ErrorCountChanged;
            _statusToolbarService.SettingsChanged -= StatusToolbarService_SettingsChanged;
            _statusToolbarService.SettingsChangedToNetworkDrive -= StatusToolbarService_SettingsChangedToNetworkDrive;
            _statusToolbarService.NetworkDriveStatusChanged -= StatusToolbarService_NetworkDriveStatusChanged;
            _statusToolbarService.FileErrorOccurred -= StatusToolbarService_FileErrorOccurred;
            _statusToolbarService.TriggerScreenshotEvent -= StatusToolbarService_TriggerScreenshotEvent;
        }

        // Null-conditional calls are needed because the logging and recording view models exist
        // only after their commands have run.
        _deviceWindowVM?.Dispose();
        _configureModuleWindowVM?.Dispose();
        _eventViewerWindowVM?.Dispose();
        _loggingWindowVM?.Dispose();
        _recordingWindowVM?.Dispose();

        // Clearing these fields makes the null checks in the dialog handlers skip any late event.
        BackgroundRecordingMessageBox = null;
        StatusToolBarMessageBox = null;

        // The static manager is shared, so this closes only the alerts of the manager this
        // instance created and clears the shared manager only if no later instance replaced it.
        _ownAlertManager?.CloseAllAlerts(true);
        if (_alertManager == _ownAlertManager)
        {
            _alertManager = null;
        }

        base.Dispose();  
    }
    /// <summary>
    /// Updates Error Count value
    /// </summary>
    private void UpdateErrorCount()
    {
        // ErrorCount always receives the EventHistory resource text here, whatever count triggered
        // the call.
        ErrorCount = StringResources.EventHistory;
    }

    /// <summary>
    /// Updates disk status.
    /// </summary>
    /// <param name="driveName"></param>
    /// <param name="totalSize"></param>
    /// <param name="availableDiskSpace"></param>
    /// <param name="totalPercentageOfDiskUsed"></param>
    private void UpdateDiskStatus(string driveName, string totalSize, string availableDiskSpace, double totalPercentageOfDiskUsed)
    {
        // A call with real drive figures always marks the drive as local. ConfiguredDriveStatus is
        // left as it was.
        IsNetworkDrive = false;
        DriveName = driveName;
        AvailableDiskSpace = availableDiskSpace;
        TotalSize = totalSize;
        TotalPercentageOfDiskUsed = totalPercentageOfDiskUsed;
    }

    /// <summary>
    /// Updates disk status by checking if Drive is a network drive.
    /// </summary>
    /// <param name="isNetworkDrive"></param>
    private void UpdateDiskStatus(bool isNetworkDrive)
    {
        // True zeroes the percentage and sets the network-drive status text. False sets the
        // drive-does-not-exist status text but keeps the current name and sizes.
        IsNetworkDrive = isNetworkDrive;
        if (IsNetworkDrive)
        {
            TotalPercentageOfDiskUsed = 0;
            ConfiguredDriveStatus = StringResources.Disk_Space_Of_Network_Drive;
        }
        else
        {
            ConfiguredDriveStatus = StringResources.Configured_Drive_Doesnot_Exist;
        }
    }
    #endregion
}
