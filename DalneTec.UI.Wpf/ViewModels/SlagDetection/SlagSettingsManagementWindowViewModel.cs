/*
 * Lists the named slag settings saved in the shared user-defined configuration and lets the user
 * rename or delete the selected one. Any failure is written to the error log and also shown in an
 * exception dialog. Both dialog services are supplied through their setters and are used by Edit
 * and by the error handling. After each rename or delete, the configuration is assigned back to
 * its own property and the list is rebuilt, which also resets the selection. The window is closed
 * by raising CloseRequest with true.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.SlagDetection;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagSettingsManagementWindowViewModel : BindableBase
    {
        private SettingsBase _settings;
        private string _selectedSetting;

        public event EventHandler<bool> CloseRequest;
        public ICommand CloseCommand { get; private set; }
        public ICommand EditSettingCommand { get; private set; }
        public ICommand DeleteSettingCommand { get; private set; }

        public IDialogService OpenSaveSettingsWindow { get; set; }

        public IDialogService ExceptionWindowDialog { get; set; }

        public IEnumerable<string> SavedSettings { get; private set; }

        public string SelectedSetting
        {
            get => _selectedSetting;
            set
            {
                _selectedSetting = value;
                RaisePropertyChanged(nameof(SelectedSetting));
                // IsSettingSelected is derived from this field, so its change is announced
                // together with the selection.
                RaisePropertyChanged(nameof(IsSettingSelected));
            }
        }
        
        /// <summary>
        /// False for null, empty or whitespace, which is the state when no settings are saved.
        /// </summary>
        public bool IsSettingSelected => !string.IsNullOrWhiteSpace(_selectedSetting);

        public SlagSettingsManagementWindowViewModel()
        {
            _settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();

            CloseCommand = new DelegateCommand(() =>
            {
                CloseRequest?.Invoke(this, true);
            });

            EditSettingCommand = new DelegateCommand(() =>
            {
                OnEdit();
            });

            DeleteSettingCommand = new DelegateCommand(() =>
            {
                OnDelete();
            });

            // Fills the list at construction and selects the first saved name if one exists.
            UpdateSavedSettings();
        }

        private void UpdateSavedSettings()
        {
            // The query is deferred, so SavedSettings reads the collection again each time it is
            // enumerated instead of holding a copy taken here.
            SavedSettings = from x in _settings.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection
                            select x.SettingName;
            RaisePropertyChanged(nameof(SavedSettings));
            // Resets the selection to the first name, or to null when no settings are saved.
            SelectedSetting = SavedSettings.FirstOrDefault();
        }

        private void OnEdit()
        {
            try
            {
                var SavedSettingNames = from x in _settings.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection
                                        select x.SettingName;

                // In edit mode the dialog checks the new name against these names and refuses an
                // empty name or one already listed. For example, with "A" and "B" saved, renaming
                // "A" to "B" is refused, and so is renaming "A" to "A".
                SlagSettingsOpenSaveWindowViewModel openSettingsVM = new SlagSettingsOpenSaveWindowViewModel(SlagSettingsWindowMode.EditSetting, SavedSettingNames);
                // Replaces the dialog's default of the first saved name, so the rename applies to
                // the entry selected here.
                openSettingsVM.ExistingSettingName = SelectedSetting;

                if (OpenSaveSettingsWindow.ShowNewDialog(openSettingsVM) == true)
                {
                    // The entry is found again by the name the dialog holds. If nothing matches,
                    // nothing is renamed, but the list is still refreshed.
                    var selectedObject = _settings.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection.FirstOrDefault(x => x.SettingName == openSettingsVM.ExistingSettingName);

                    if (selectedObject is not null)
                    {
                        selectedObject.SettingName = openSettingsVM.NewSettingName;
                    }

                    // Assigns the configuration to its own property so that whatever its setter
                    // does runs after the in-place rename.
                    _settings.SlagUserDefinedConfiguration = _settings.SlagUserDefinedConfiguration;
                    UpdateSavedSettings();
                    // Set after the refresh because UpdateSavedSettings resets the selection to
                    // the first name.
                    SelectedSetting = openSettingsVM.NewSettingName;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error editing settings file", ex, nameof(OnEdit));

                var exceptionViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionViewModel);
            }
        }

        private void OnDelete()
        {
            try
            {
                // If nothing is selected or nothing matches, nothing is removed, but the
                // configuration is still reassigned and the list rebuilt.
                var selectedObject = _settings.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection.FirstOrDefault(x => x.SettingName == SelectedSetting);

                if(selectedObject is not null)
                {
                    _settings.SlagUserDefinedConfiguration.RemoveSlagUserDefinedSettings(selectedObject);
                }

                _settings.SlagUserDefinedConfiguration = _settings.SlagUserDefinedConfiguration;
                UpdateSavedSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error deleting settings file", ex, nameof(OnDelete));

                var exceptionViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionViewModel);
            }
        }
    }
}
