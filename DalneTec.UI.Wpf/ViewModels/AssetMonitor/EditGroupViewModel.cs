/*
 * Backs the add/edit group dialog. It copies a GroupSettings name into Name and builds one
 * tickable item per configured device, ticked when the group already lists that device name. Save
 * closes with true only after Validate passes; the caller then calls AsSettings to write the name
 * and ticked camera names into the GroupSettings it passed in. Cancel closes with false and writes
 * nothing.
 */
using CommonServiceLocator;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Settings.AssetMonitor;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class EditGroupViewModel : MessageViewModel
    {
        private GroupSettings _currentSettings;
        private bool _isNew; 

        private List<CameraSelectionItem> _cameraSelection;
        private string _errorMessage;
        private string _name;

        public EditGroupViewModel(GroupSettings settings, bool isNew)
        {
            _currentSettings = settings;
            _isNew = isNew;

            Name = settings.Name;
            InitialiseCameraList(settings.Cameras);

            SaveCommand = new DelegateCommand(OnSave);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        
        /// <summary>
        /// Chooses the add or edit title from the isNew flag given to the constructor.
        /// </summary>
        public string Header => _isNew ? StringResources.AssetMonitor_AddGroupTitle : StringResources.AssetMonitor_EditGroupTitle;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged();
            }
        }

        public List<CameraSelectionItem> CameraSelection
        {
            get => _cameraSelection;
            set
            {
                _cameraSelection = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                _errorMessage = value;
                RaisePropertyChanged();
                // HasErrorMessage is computed from ErrorMessage, so its change is raised here for
                // bindings.
                RaisePropertyChanged(nameof(HasErrorMessage));
            }
        }

        public bool HasErrorMessage => !string.IsNullOrEmpty(ErrorMessage);

        public GroupSettings AsSettings()
        {
            _currentSettings.Name = Name;
            // Keeps device order. Camera names in the group that no longer match a configured
            // device are dropped, since only listed devices can be ticked.
            _currentSettings.Cameras = _cameraSelection.Where(x => x.IsSelected).Select(y => y.Name).ToList();

            return _currentSettings;
        }

        private void InitialiseCameraList(List<string> selectedCameras)
        {
            _cameraSelection = new List<CameraSelectionItem>();

            // Device names come from SettingsBase, resolved through the service locator. Matching
            // uses List.Contains, which compares strings exactly and case-sensitively.
            var settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            foreach (var configuration in settings.DeviceSettings.Devices)
            {
                _cameraSelection.Add(new CameraSelectionItem(selectedCameras.Contains(configuration.DeviceName), configuration.DeviceName));
            }
        }

        private void OnSave()
        {
            if (Validate())
            {
                OnCloseRequest(true);
            }
        }

        private void OnCancel()
        {
            OnCloseRequest(false);
        }

        /// <summary>
        /// The name is checked first, so with an empty name and no cameras only the name message
        /// shows. ErrorMessage is not cleared on success, but the dialog then closes.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(Name))
            {
                ErrorMessage = StringResources.AssetMonitor_NoGroupName;
                return false;
            }

            if (!_cameraSelection.Any(x => x.IsSelected))
            {
                ErrorMessage = StringResources.AssetMonitor_NoGroupCameras;
                return false;
            }

            return true;
        }
    }
}
