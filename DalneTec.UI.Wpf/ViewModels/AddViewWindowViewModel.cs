/*
 * View model for a dialog that adds a display view or edits an existing one. The private
 * constructor sets the type, edit flag and commands, then fills the device list for that view
 * type; the public constructors then set the header and name, and the device too when editing.
 * Datalog, Density and PressureLevel views offer only devices whose Type matches and preselect the
 * first one. Overview and Trend receive all devices but hide the selector. Saving validates and
 * closes with true, and exceptions in either command are logged and shown through
 * ExceptionWindowDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using Prism.Commands;
using CommonServiceLocator;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class AddViewWindowViewModel : MessageViewModel
    {
        /// <summary>
        /// Device Type strings that qualify for PressureLevel views.
        /// </summary>
        private static readonly HashSet<string> CameraDeviceTypes = new HashSet<string>
        {
            "ARC", "ARCBorescope", "FTIEA", "FTIE1000", "BelCamera", "EberCamera", "DanuCamera", "CameraSimulator"
        };

        private string _viewName;
        private DisplayView _viewType;
        private string _errorStatus;
        private bool _isValidViewInformation;
        private List<DeviceInformation> _devices;
        private string _selectedDevice;
        private bool _isEdit;
        private string _windowHeader;
        private bool _isShowDevice;

        public AddViewWindowViewModel(DisplayView viewType)
            : this(viewType, false)
        {
            WindowHeader = string.Format(StringResources.AddViewWindow_AddTitle, viewType.ToLocalisedString());
            // A new view's name defaults to the localised view-type text.
            _viewName = viewType.ToLocalisedString();
        }

        public AddViewWindowViewModel(ViewConfiguration editView) : this(editView.ViewType, true)
        {
            WindowHeader = string.Format(StringResources.AddViewWindow_EditTitle, editView.ViewType.ToLocalisedString());
            _viewName = editView.ViewName;
            // Overrides the first-device preselection made by InitDataFields, which already ran in
            // the private constructor.
            _selectedDevice = editView.DeviceName;
        }

        private AddViewWindowViewModel(DisplayView viewType, bool isEdit)
        {
            _viewType = viewType;
            _isEdit = isEdit;
            SaveAndExitCommand = new DelegateCommand(SaveAndExit);
            CancelAndExitCommand = new DelegateCommand(CancelAndExit);
            InitDataFields();
        }

        public string ViewName
        {
            get { return _viewName; }
            set
            {
                _viewName = value;
                RaisePropertyChanged(nameof(ViewName));
            }
        }

        public DisplayView ViewType
        {
            get { return _viewType; }
            set
            {
                _viewType = value;
                RaisePropertyChanged(nameof(ViewType));
            }
        }

        public string ErrorStatus
        {
            get { return _errorStatus; }
            set
            {
                _errorStatus = value;
                RaisePropertyChanged(nameof(ErrorStatus));
            }
        }

        public bool IsValidViewInformation
        {
            get { return _isValidViewInformation; }
            set
            {
                _isValidViewInformation = value;
                RaisePropertyChanged(nameof(IsValidViewInformation));
            }
        }

        public List<DeviceInformation> Devices
        {
            get => _devices;
            set
            {
                _devices = value;
                RaisePropertyChanged(nameof(Devices));
            }
        }

        public string SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged(nameof(SelectedDevice));
            }
        }

        public bool IsEdit
        {
            get { return _isEdit; }
            set
            {
                _isEdit = value;
                RaisePropertyChanged(nameof(IsEdit));
            }
        }

        public string WindowHeader
        {
            get { return _windowHeader; }
            set
            {
                _windowHeader = value;
                RaisePropertyChanged(nameof(WindowHeader));
            }
        }

        public bool IsShowDevice
        {
            get { return _isShowDevice; }
            set
            {
                _isShowDevice = value;
                RaisePropertyChanged(nameof(IsShowDevice));
            }
        }

        public IDialogService ExceptionWindowDialog { get; set; }

        public ICommand SaveAndExitCommand { get; }
        public ICommand CancelAndExitCommand { get; }
        public ICommand AddTagsForBindings { get; private set; }
        public ICommand RemoveTagsFromBindings { get; private set; }
        /// <summary>
        /// Must be set before saving, because validation queries it for name clashes.
        /// </summary>
        public List<ViewConfiguration> ConfiguredViews { get; set; }

        private void SaveAndExit()
        {
            ExecuteSafely(() =>
            {
                // The assignment stores the validation result in IsValidViewInformation, and the
                // if then tests it.
                if (IsValidViewInformation = ValidateAddView())
                {
                    OnCloseRequest(true);
                }
            }, "Error while adding View");
        }

        private void CancelAndExit()
        {
            ExecuteSafely(() => OnCloseRequest(false), "Error while closing");
        }

        /// <summary>
        /// Checks stop at the first failure, whose message is left in ErrorStatus.
        /// </summary>
        private bool ValidateAddView()
        {
            // A device is required only while the selector is shown.
            if (string.IsNullOrEmpty(SelectedDevice) && IsShowDevice)
            {
                return SetValidationError(StringResources.SelectDevice);
            }

            if (string.IsNullOrEmpty(_viewName))
            {
                return SetValidationError(StringResources.AddViewWindow_NoName);
            }

            if (_viewName.Contains('_'))
            {
                return SetValidationError(StringResources.AddViewWindow_NoUnderscore);
            }
            // Exact, case-sensitive comparison against every configured view's name.
            if (ConfiguredViews.Any(item => item.ViewName == _viewName))
            {
                return SetValidationError(StringResources.NameAlreadyExist);
            }

            ErrorStatus = string.Empty;
            return true;
        }

        private bool SetValidationError(string errorMessage)
        {
            ErrorStatus = errorMessage;
            return false;
        }

        private void InitDataFields()
        {
            // Each case either narrows the device list and shows the selector, or hides it.
            var connectedDevices = GetConnectedDevices();
            switch (_viewType)
            {
                case DisplayView.Datalog:
                    // Only devices whose Type is exactly "System5" qualify.
                    ConfigureDeviceSelection(connectedDevices.Where(item => item.Type == "System5").ToList());
                    break;
                case DisplayView.Density:
                    ConfigureDeviceSelection(connectedDevices.Where(item => item.Type == "Actuator").ToList());
                    break;
                case DisplayView.PressureLevel:
                    ConfigureDeviceSelection(connectedDevices.Where(item => CameraDeviceTypes.Contains(item.Type)).ToList());
                    break;
                case DisplayView.Overview:
                case DisplayView.Trend:
                    // All devices are listed, but nothing is preselected and the selector is
                    // hidden.
                    Devices = connectedDevices;
                    SelectedDevice = null;
                    IsShowDevice = false;
                    break;
                default:
                    // Devices stays null for other view types.
                    IsShowDevice = false;
                    break;
            }
        }

        private static List<DeviceInformation> GetConnectedDevices()
        {
            // A null result becomes an empty list, so the filters and FirstOrDefault never see
            // null.
            return ServiceLocator.Current.GetInstance<DeviceService>().GetDevicesInformation() ?? new List<DeviceInformation>();
        }

        private void ConfigureDeviceSelection(List<DeviceInformation> devices)
        {
            Devices = devices;
            // Stays null when no device matches; saving then fails the device check because
            // IsShowDevice is true.
            SelectedDevice = Devices.FirstOrDefault()?.Name;
            IsShowDevice = true;
        }

        /// <summary>
        /// Logs under the name ExecuteSafely rather than the calling command's name.
        /// </summary>
        private void ExecuteSafely(Action action, string errorMessage)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), errorMessage, ex, nameof(ExecuteSafely));
                var errorWindow = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(errorWindow);
            }
        }
    }
}
