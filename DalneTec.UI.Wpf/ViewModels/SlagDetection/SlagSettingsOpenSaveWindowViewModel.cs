/*
 * Backs a small dialog with three modes: opening a file, saving a file and renaming a setting. The
 * header text and the IsFileOpen, IsFileSave and IsEditSetting flags all come from the mode fixed
 * at construction. The caller passes the names already saved, and the first of them becomes the
 * default ExistingSettingName. OK checks the typed name where a new name is required and reports
 * problems through SaveErrorMessage instead of closing, while Cancel always closes. Closing is
 * signalled by CloseRequest, with true for OK and false for Cancel.
 */
using DalneTec.Common.Enumerations;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagSettingsOpenSaveWindowViewModel : BindableBase
    {

        private SlagSettingsWindowMode _windowMode;
        /// <summary>
        /// Starts as true, so in save mode the dialog assumes a new name until the user picks an
        /// existing one.
        /// </summary>
        private bool _isNewSetting = true;
        private string _newSettingName;
        private string _saveErrorMessage;
        private bool _isExistingSetting;
        private string _existingSettingName;

        public event EventHandler<bool> CloseRequest;
        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }


        public SlagSettingsOpenSaveWindowViewModel(SlagSettingsWindowMode windowMode, IEnumerable<string> existingSettings)
        {
            _windowMode = windowMode;

            ExistingSettings = existingSettings;

            OKCommand = new DelegateCommand(() =>
            {
                OnOK();
            });

            CancelCommand = new DelegateCommand(() =>
            {
                OnCancel();
            });

            // Null when the list is empty. A caller may overwrite it afterwards, as the edit flow
            // does with its own selection.
            ExistingSettingName = existingSettings.FirstOrDefault();
        }
        public string WindowHeader
        {
            get
            {
                switch (_windowMode)
                {
                    case SlagSettingsWindowMode.FileOpen:
                        {
                            return StringResources.SDSFileSettings_OpenHeader;
                        }
                    case SlagSettingsWindowMode.FileSave:
                        {
                            return StringResources.SDSFileSettings_SaveHeader;
                        }
                    case SlagSettingsWindowMode.EditSetting:
                        {
                            return StringResources.SDSFileSettings_FileEdit;
                        }
                    // Any mode not listed above falls back to the edit header.
                    default:
                        {
                            return StringResources.SDSFileSettings_FileEdit;
                        }
                }
            }
        }

        public bool IsFileOpen => _windowMode == SlagSettingsWindowMode.FileOpen; 
        public bool IsFileSave => _windowMode == SlagSettingsWindowMode.FileSave;
        public bool IsEditSetting => _windowMode == SlagSettingsWindowMode.EditSetting;

        public IEnumerable<string> ExistingSettings { get; private set; }

        public bool IsNewSetting
        {
            get => _isNewSetting;
            set
            {
                _isNewSetting = value;
                RaisePropertyChanged(nameof(IsNewSetting));
            }
        }

        public string NewSettingName
        {
            get => _newSettingName;
            set
            {
                _newSettingName = value;
                RaisePropertyChanged(nameof(NewSettingName));
            }
        }

        public string SaveErrorMessage
        {
            get => _saveErrorMessage;
            set 
            {
                _saveErrorMessage = value;
                RaisePropertyChanged(nameof(SaveErrorMessage));
                // HasSaveError is derived from this message, so both are announced together.
                RaisePropertyChanged(nameof(HasSaveError));
            }
        }

        public bool HasSaveError => !string.IsNullOrWhiteSpace(SaveErrorMessage);

        public bool IsExistingSetting
        {
            get => _isExistingSetting;
            set
            {
                _isExistingSetting = value;
                RaisePropertyChanged(nameof(IsExistingSetting));
            }
        }

        public string ExistingSettingName
        {
            get => _existingSettingName;
            set
            {
                _existingSettingName = value;
                RaisePropertyChanged(nameof(ExistingSettingName));
            }
        }

        /// <summary>
        /// Any enumerates ExistingSettings again on each read, so a deferred query passed in is
        /// evaluated again here.
        /// </summary>
        public bool HasExistingSettings => ExistingSettings.Any();

        private void OnOK()
        {
            // The name checks apply only when saving under a new name or renaming. Opening a file,
            // or saving over an existing setting, closes at once with no checks.
            if((IsFileSave && IsNewSetting) || IsEditSetting)
            {
                if(string.IsNullOrWhiteSpace(NewSettingName))
                {
                    SaveErrorMessage = StringResources.SDSFileSettings_NoSettingName;
                    // Returns without raising CloseRequest, so the dialog stays open and shows the
                    // message.
                    return;
                }

                // Contains uses default string equality, which is case-sensitive: with "Ladle"
                // saved, "Ladle" is rejected but "ladle" is accepted.
                if(ExistingSettings.Contains(NewSettingName))
                {
                    SaveErrorMessage = StringResources.SDSFileSettings_DuplicateSettingName;
                    return;
                }
            }
            
            // The true argument tells the caller to act on the chosen names; Cancel passes false
            // instead.
            CloseRequest?.Invoke(this, true);
        }

        private void OnCancel()
        {
            CloseRequest?.Invoke(this, false);
        }

    }
}
