/*
 * Drives a dialog that adds or edits one I/O module, holding its settings in private fields until
 * Save so the bound module view model is not changed while the user types. The constructor copies
 * the module's values into those fields and fills three value-to-text tables for the selection
 * lists. Changing Type swaps in a fresh module of the matching hardware family and rebuilds the
 * analogue range table. Save validates the IP address against the reserved list, writes the fields
 * back or builds a new module, and asks for the window to close; Cancel closes without writing
 * anything.
 */
using DalneTec.Common;
using DalneTec.Devices.IOModules;
using DalneTec.Devices.IOModules.Beckhoff;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Devices.IOModules.Moxa;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class EditModuleViewModel : MessageViewModel
    {
        #region -- Private Fields --
        private ModuleType _type;
        private IPAddress _ipAddress;
        private bool _digitalOutputState;
        private int _analogueIoRange;
        private bool _isEnabled;
        private bool _isEmulated;
        private string _loginPassword;
        /// <summary>
        /// Addresses already used by other modules; Validate rejects any match, so this list must
        /// be non-null before Save runs.
        /// </summary>
        private readonly List<IPAddress> _reserved;
        private string _errorMessage;
        private DelegateCommand _saveCommand;
        private DelegateCommand _cancelCommand;
        #endregion

        #region -- Public Fields --
        /// <summary>
        /// Each selectable module type mapped to its display text; filled once in the constructor
        /// by BuildAvailableModuleTypes.
        /// </summary>
        public Dictionary<ModuleType, string> AvailableModuleTypes { get; } = new Dictionary<ModuleType, string>();
        /// <summary>
        /// Two fixed entries: false for active-high, normally open and true for active-low,
        /// normally closed.
        /// </summary>
        public Dictionary<bool, string> AvailableDigitalOutputStates { get; } = new Dictionary<bool, string>();
        /// <summary>
        /// Range code to display text; rebuilt whenever Module changes, because the valid ranges
        /// depend on whether the module has or is a sub-module.
        /// </summary>
        public Dictionary<int, string> AvailableAnalogueIoRanges { get; } = new Dictionary<int, string>();
        #endregion

        #region -- Construction --
        public EditModuleViewModel(ModuleViewModel module, List<IPAddress> reserved)
        {
            // A null module means a new one is being added; a default Moxa-backed module is then
            // used as the starting point.
            IsCreating = module == null;
            Module = module ?? new ModuleViewModel(new MoxaModuleDetails());
            // CopyIn must run before BuildAvailableAnalogueIoStates, which reads Module to choose
            // the range set.
            CopyIn();

            BuildAvailableModuleTypes();
            BuildAvailableDigitalOutputStates();
            BuildAvailableAnalogueIoStates();

            _reserved = reserved;
        }
        #endregion

        #region -- Public Properties --
        /// <summary>
        /// The title depends on IsCreating, which is fixed at construction.
        /// </summary>
        public string Title => IsCreating ? StringResources.EditModule_Title_Add : StringResources.Edit_Module;
        public IDialogService ExceptionWindowDialog { get; set; }

        public ModuleType Type
        {
            get
            {
                return _type;
            }
            set
            {
                // Setting the same type again does nothing, so the current module and range are
                // kept.
                if (_type != value)
                {
                    _type = value;
                    ModuleViewModel module;
                    // CX9001 is the only type built on Beckhoff details; every other type uses
                    // Moxa details.
                    if (_type != ModuleType.CX9001)
                    {
                        MoxaModuleDetails details = new MoxaModuleDetails { Type = value };
                        module = new ModuleViewModel(details);
                    }
                    else
                    {
                        BeckhoffModuleDetails details = new BeckhoffModuleDetails { Type = value };
                        module = new ModuleViewModel(details);
                    }
                    // Only Module is replaced; the IP address, password, enabled and emulated
                    // fields keep what the user entered, while AnalogueIoRange is reset just
                    // below.
                    Module = module;

                    BuildAvailableAnalogueIoStates();
                    // The range table always holds two entries after the rebuild, so this picks
                    // the first one listed and never falls back to 0.
                    AnalogueIoRange = AvailableAnalogueIoRanges.FirstOrDefault().Key;

                    // HasDigital and HasAnalogue read Module, so they are raised along with Type
                    // after the swap.
                    RaisePropertyChanged("Type");
                    RaisePropertyChanged("HasDigital");
                    RaisePropertyChanged("HasAnalogue");
                }
            }
        }

        public IPAddress IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }

        public bool DigitalOutputState
        {
            get
            {
                return _digitalOutputState;
            }
            set
            {
                _digitalOutputState = value;
                RaisePropertyChanged("DigitalOutputState");
            }
        }

        public int AnalogueIoRange
        {
            get
            {
                return _analogueIoRange;
            }
            set
            {
                _analogueIoRange = value;
                RaisePropertyChanged("AnalogueIoRange");
            }
        }

        public bool IsEmulated
        {
            get
            {
                return _isEmulated;
            }
            set
            {
                _isEmulated = value;
                RaisePropertyChanged("IsEmulated");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        public string LoginPassword
        {
            get
            {
                return _loginPassword;
            }
            set
            {
                _loginPassword = value;
                RaisePropertyChanged("LoginPassword");
            }
        }

        public bool IsCreating { get; }
        public bool IsEditing => !IsCreating;

        /// <summary>
        /// A CX9001 counts as having digital and analogue I/O whatever its own counts are, because
        /// its channels are provided through sub-modules.
        /// </summary>
        public bool HasDigital => Module.DICount > 0 || Module.Type == ModuleType.CX9001;
        public bool HasAnalogue => Module.AICount > 0 || Module.AOCount > 0 || Module.Type == ModuleType.CX9001;

        public ModuleViewModel Module { get; private set; }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
                RaisePropertyChanged("HasErrorMessage");
            }
        }

        /// <summary>
        /// Both null and empty messages count as no error; ErrorMessage raises this property
        /// whenever it changes.
        /// </summary>
        public bool HasErrorMessage => !string.IsNullOrEmpty(_errorMessage);

        /// <summary>
        /// The command is created on first access and the same instance is returned afterwards.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(OnSave));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancel));
        #endregion

        #region -- Private Methods --
        private void BuildAvailableModuleTypes()
        {
            AvailableModuleTypes.Clear();
            foreach (ModuleType type in Enum.GetValues(typeof(ModuleType)))
            {
                // Negative enum values are left out of the list.
                if (type >= 0)
                {
                    MoxaModuleDetails details = new MoxaModuleDetails { Type = type };
                    // Every type is probed through Moxa details, including Beckhoff. A type that
                    // yields no module is skipped, and later types are still added.
                    IIOModule module = ModuleManager.CreateModule(details);
                    if (module == null)
                    {
                        continue;
                    }

                    // The label starts with the type name; a CX9001 gets only that name, while
                    // other types get " - " followed by their non-zero I/O counts, each formatted
                    // with its resource string.
                    StringBuilder sb = new StringBuilder($"{type}");
                    if (type != ModuleType.CX9001)
                    {
                        sb.Append($" - ");
                        if (module.DICount > 0)
                        {
                            sb.AppendFormat(StringResources.Digital_In, module.DICount);
                        }
                        if (module.DOCount > 0)
                        {
                            sb.AppendFormat(StringResources.Digital_Out, module.DOCount);
                        }

                        if (module.AICount > 0)
                        {
                            sb.AppendFormat(StringResources.Analogue_In, module.AICount);
                        }
                        if (module.AOCount > 0)
                        {
                            sb.AppendFormat(StringResources.Analogue_Out, module.AOCount);
                        }

                        // A trailing ", " left by the last formatted count is cut off, so "TYPE -
                        // a, b, " becomes "TYPE - a, b".
                        if (sb.ToString().EndsWith(", "))
                        {
                            sb.Length -= 2;
                        }
                    }

                    // Add throws on a repeated key, so this relies on each enum value appearing
                    // once in the loop.
                    AvailableModuleTypes.Add(type, sb.ToString());
                }
            }
        }

        private void BuildAvailableDigitalOutputStates()
        {
            AvailableDigitalOutputStates.Clear();
            AvailableDigitalOutputStates.Add(false, StringResources.Active_High_Normally_Open_NO);
            AvailableDigitalOutputStates.Add(true, StringResources.Active_Low_Normally_Closed_NC);
        }

        private void BuildAvailableAnalogueIoStates()
        {
            AvailableAnalogueIoRanges.Clear();
            // Modules that have or are sub-modules offer 0-20 mA and 4-20 mA; others offer 0-10 V
            // and 4-20 mA.
            if (Module.HasSubModules || Module.IsSubModule)
            {
                AvailableAnalogueIoRanges.Add((int)AnalogueIO.VoltageRange.ZeroToTwentyMilliAmps, StringResources.IOM_ZeroToTwentyMilliAmps);
                AvailableAnalogueIoRanges.Add((int)AnalogueIO.VoltageRange.FourToTwentyMilliAmps, StringResources.IOM_FourToTwentyMilliAmps);
            }
            else
            {
                AvailableAnalogueIoRanges.Add((int)AnalogueIO.VoltageRange.ZeroToTenVolts, StringResources.IOM_ZeroToTenVolts);
                AvailableAnalogueIoRanges.Add((int)AnalogueIO.VoltageRange.FourToTwentyMilliAmps, StringResources.IOM_FourToTwentyMilliAmps);
            }
            // The table is refilled in place, so the change is raised explicitly for anything
            // bound to it.
            RaisePropertyChanged("AvailableAnalogueIoRanges");
        }

        private void OnSave()
        {
            try
            {
                // On failure Validate has already set ErrorMessage and the window stays open.
                if (Validate())
                {
                    // CopyOut must run before the close request so the caller sees the updated or
                    // newly built Module.
                    CopyOut();
                    OnCloseRequest(true);
                }
            }
            catch (Exception exception)
            {
                // Any exception is logged as fatal and shown in an exception window when a dialog
                // service is set; without one it is only logged.
                ErrorLogService.Fatal(GetType(), $"Error closing edit module window", exception);
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(exception);

                ExceptionWindowDialog?.ShowDialog(vm);
            }
        }

        private void OnCancel()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception exception)
            {
                ErrorLogService.Fatal(GetType(), $"Error closing edit module window", exception);
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(exception);

                ExceptionWindowDialog?.ShowDialog(vm);
            }
        }

        private bool Validate()
        {
            if (_ipAddress == null || _ipAddress.GetAddressBytes().All(b => b == 0))
            {
                ErrorMessage = StringResources.You_must_enter_an_IP_address;
                return false;
            }
            // List.Contains compares IPAddress values, so an equal address typed separately still
            // matches a reserved one.
            if (_reserved.Contains(_ipAddress))
            {
                ErrorMessage = string.Format(StringResources.IP_address_has_already_been_used, _ipAddress);
                return false;
            }
            return true;
        }

        private void CopyIn()
        {
            // Loads every editable setting from Module into the backing fields without raising
            // change notifications.
            _type = Module.Type;
            _ipAddress = Module.IpAddress;
            _digitalOutputState = Module.DigitalOutState;
            _analogueIoRange = Module.AnalogueOutRange;
            _isEmulated = Module.IsEmulated;
            _isEnabled = Module.IsEnabled;
            _loginPassword = Module.LoginPassword;
        }

        private void CopyOut()
        {
            // A new module gets fresh details; an existing one is updated in place so that
            // references held elsewhere stay valid.
            if (IsCreating)
            {
                IModuleDetails details;
                if (_type == ModuleType.CX9001)
                {
                    // Beckhoff details take no password or analogue range; those values reach the
                    // new module only through the view model initialiser below, if at all.
                    details = new BeckhoffModuleDetails { Type = _type, IpAddress = _ipAddress, IsEmulated = _isEmulated };
                }
                else
                {
                    details = new MoxaModuleDetails { Type = _type, IpAddress = _ipAddress, IsEmulated = _isEmulated, LoginPassword = _loginPassword, AnalogueIoRange = _analogueIoRange };
                }

                Module = new ModuleViewModel(details)
                {
                    DigitalOutState = _digitalOutputState,
                    AnalogueOutRange = _analogueIoRange,
                    IsEnabled = _isEnabled
                };
            }
            else
            {
                // Type is not written back here; a changed Type has already replaced Module in its
                // setter.
                Module.IpAddress = _ipAddress;
                Module.DigitalOutState = _digitalOutputState;
                Module.AnalogueOutRange = _analogueIoRange;
                Module.IsEmulated = _isEmulated;
                Module.IsEnabled = _isEnabled;
                Module.LoginPassword = _loginPassword;
            }
        }
        #endregion
    }
}
