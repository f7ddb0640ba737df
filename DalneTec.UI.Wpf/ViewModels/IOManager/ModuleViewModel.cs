/*
 * Wraps one I/O module for WPF binding. It exposes the module's channel counts, connection state
 * and output settings, and forwards edits to the underlying module. The channel view model lists
 * are filled only by the constructor that takes a module directly. A BeckhoffModuleBase module
 * supplies its own start pin, pin indices and pin availability, while other modules get
 * consecutive indices that are all available. Enabled, emulated, output inversion and analogue
 * output range cascade to every entry in SubModules. Computed properties read the current Module,
 * so Connect, Disconnect and Refresh raise change notifications for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.IOModules;
using DalneTec.Devices.IOModules.Beckhoff;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Devices.IOModules.Moxa;
using Prism.Events;
using Prism.Mvvm;
using DalneTec.Devices.Api.Level1;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class ModuleViewModel : BindableBase
    {
        #region Private Fields

        /// <summary>
        /// Null when the view model is built from a module alone; Details, IsEmulated and
        /// MacAddress then fall back to null or false.
        /// </summary>
        private readonly IModuleDetails _details;
        private int _position;
        private int _typePosition;
        /// <summary>
        /// Held apart from the module: the IpAddress setter only stores it and raises notification,
        /// and never reaches Module or Details.
        /// </summary>
        private IPAddress _ipAddress;
        private bool _digitalOutState;
        private int _analogueOutRange;
        private bool _simulateInputs;

        #endregion

        #region Public Properties

        /// <summary>
        /// The cascading setters below walk this list recursively, so it must not contain this
        /// instance or form a cycle.
        /// </summary>
        public List<ModuleViewModel> SubModules { get; } = [];
        public List<ChannelViewModel> DigitalInputChannels { get; } = [];
        public List<ChannelViewModel> DigitalOutputChannels { get; } = [];
        public List<ChannelViewModel> AnalogueInputChannels { get; } = [];
        public List<ChannelViewModel> AnalogueOutputChannels { get; } = [];

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the module from its details through ModuleManager and chains to the
        /// details-and-module constructor; the channel lists stay empty on this path.
        /// </summary>
        public ModuleViewModel(IModuleDetails moduleDetails) 
            : this(moduleDetails, ModuleManager.CreateModule(moduleDetails))
        {
            _details = moduleDetails;
            _ipAddress = moduleDetails.IpAddress;
        }

        public ModuleViewModel(IModuleDetails moduleDetails, IIOModule module)
        {
            _details = moduleDetails;
            Module = module;
            _ipAddress = moduleDetails.IpAddress;
        }

        /// <summary>
        /// The only constructor that fills the channel lists. An Address that does not parse leaves
        /// _ipAddress null, and _details stays null.
        /// </summary>
        public ModuleViewModel(IIOModule module)
        {
            Module = module;

            IPAddress.TryParse(Module.Address, out _ipAddress);

            if (module is BeckhoffModuleBase beckhoffModule)
            {
                // Channel i of each kind reads entry i of these arrays, so they must be at least
                // as long as the largest of the four counts; for example, 4 digital inputs use
                // entries 0 to 3.
                var pinAvailabilities = beckhoffModule.IsPinAvailable;

                var pinIndices = beckhoffModule.PinIndices;

                var startPin = beckhoffModule.StartPin;

                for (var i = 0; i < Module.DICount; i++)
                {
                    DigitalInputChannels.Add(new ChannelViewModel(DataType.Digital, Direction.Input, startPin,
                        i, pinIndices[i], pinAvailabilities[i]));
                }

                for (var i = 0; i < Module.DOCount; i++)
                {
                    DigitalOutputChannels.Add(new ChannelViewModel(DataType.Digital, Direction.Output, startPin,
                        i, pinIndices[i], pinAvailabilities[i]));
                }

                for (var i = 0; i < Module.AICount; i++)
                {
                    AnalogueInputChannels.Add(new ChannelViewModel(DataType.Analogue, module.AIRange,
                        Direction.Input, startPin, i, pinIndices[i], pinAvailabilities[i]));
                }

                for (var i = 0; i < Module.AOCount; i++)
                {
                    AnalogueOutputChannels.Add(new ChannelViewModel(DataType.Analogue, module.AIRange,
                        Direction.Output, startPin, i, pinIndices[i], pinAvailabilities[i]));
                }
            }
            else
            {
                // Other modules get start pin 0, a pin index equal to the channel index, and every
                // pin marked available.
                for (var i = 0; i < Module.DICount; i++)
                {
                    DigitalInputChannels.Add(new ChannelViewModel(DataType.Digital, Direction.Input, 0,
                        i, i, true));
                }

                for (var i = 0; i < Module.DOCount; i++)
                {
                    DigitalOutputChannels.Add(new ChannelViewModel(DataType.Digital, Direction.Output, 0,
                        i, i, true));
                }

                for (var i = 0; i < Module.AICount; i++)
                {
                    AnalogueInputChannels.Add(new ChannelViewModel(DataType.Analogue, module.AIRange,
                        Direction.Input, 0, i, i, true));
                }

                for (var i = 0; i < Module.AOCount; i++)
                {
                    AnalogueOutputChannels.Add(new ChannelViewModel(DataType.Analogue, module.AIRange,
                        Direction.Output, 0, i, i, true));
                }
            }
        }

        #endregion

        #region Public Members

        public IIOModule Module { get; private set; }

        public int Position
        {
            get => _position;
            set
            {
                _position = value;
                RaisePropertyChanged(nameof(Position));
            }
        }

        public int TypePosition
        {
            get => _typePosition;
            set
            {
                _typePosition = value;
                RaisePropertyChanged(nameof(TypePosition));
                RaisePropertyChanged(nameof(Name));
            }
        }
        
        /// <summary>
        /// One slot by default; subclasses with sub-modules override it.
        /// </summary>
        public virtual int ModuleWidth => 1;

        public ModuleType Type => Module.ModuleType;

        public IModuleDetails Details => _details;

        /// <summary>
        /// The "#;;" format writes no digits for 0, so TypePosition 0 gives the bare name with a
        /// trailing space, and a module named "Mod" at position 2 gives "Mod 2".
        /// </summary>
        public string Name => $"{Module?.Name} {_typePosition:#;;}";
        public string UniqueId => Module.UniqueId;

        public int AICount => Module.AICount;
        public int AOCount => Module.AOCount;
        public int DICount => Module.DICount;
        public int DOCount => Module.DOCount;

        public bool HasDigitalInputs => DICount > 0;
        public bool HasDigitalOutputs => DOCount > 0;
        public bool HasAnalogueInputs => AICount > 0;
        public bool HasAnalogueOutputs => AOCount > 0;

        /// <summary>
        /// True when any channel in the four lists has a non-empty Tag. Nothing here raises it when
        /// a Tag changes, so Refresh raises it again.
        /// </summary>
        public bool IsPaired => DigitalInputChannels.Union(DigitalOutputChannels).Union(AnalogueInputChannels)
            .Union(AnalogueOutputChannels).FirstOrDefault(c => !string.IsNullOrEmpty(c.Tag)) != null;

        public bool IsConnected => Module.IsConnected;

        /// <summary>
        /// Recomputed from Module on each read; Connect, Disconnect and Refresh raise its
        /// notification.
        /// </summary>
        public string ConnectionStatus => Module.IsConnected
            ? DeviceLevel1Enumerations.ConnectionStatus.Connected.ToString()
            : DeviceLevel1Enumerations.ConnectionStatus.Disconnected.ToString();

        public bool IsEmulated
        {
            get => _details?.IsEmulated ?? false;
            set
            {
                // Acts only when details exist and the value actually changes. The old module is
                // disconnected if connected, the flag is stored, and Module is replaced by a fresh
                // one from ModuleManager. The channel view models are not rebuilt, and no
                // notification is raised here.
                if (_details != null && _details.IsEmulated != value)
                {
                    if (Module.IsConnected)
                    {
                        Module.Disconnect();
                    }

                    _details.IsEmulated = value;

                    Module = ModuleManager.CreateModule(_details);
                }

                // Cascades to the sub-modules even when this instance had nothing to change.
                SubModules.ForEach(sm => sm.IsEmulated = value);
            }
        }

        public bool IsEnabled
        {
            get => Module.IsEnabled;
            set
            {
                // Written straight to the module, then cascaded to the sub-modules.
                Module.IsEnabled = value;

                SubModules.ForEach(sm => sm.IsEnabled = value);

                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public IPAddress IpAddress
        {
            get => _ipAddress;
            set
            {
                _ipAddress = value;
                RaisePropertyChanged(nameof(IpAddress));
            }
        }

        /// <summary>
        /// Always 0.
        /// </summary>
        public int Port => 0;

        public string MacAddress
        {
            // Only MoxaModuleDetails carry a MAC address. For other details the getter returns
            // null and the setter only raises notification.
            get => (_details as MoxaModuleDetails)?.MacAddress;
            set
            {
                if (_details is MoxaModuleDetails moxaModule)
                {
                    moxaModule.MacAddress = value;
                }

                RaisePropertyChanged(nameof(MacAddress));
            }
        }

        public bool DigitalOutState
        {
            get => _digitalOutState;
            set
            {
                _digitalOutState = value;
                // True inverts the outputs, which DigitalOutStateString shows as Active_Low_NC
                // instead of Active_High_NO.
                Module.InvertDigitalOutputs = value;
                SubModules.ForEach(sm => sm.DigitalOutState = value);
                RaisePropertyChanged(nameof(DigitalOutState));
                RaisePropertyChanged(nameof(DigitalOutStateString));
            }
        }

        public int AnalogueOutRange
        {
            get => _analogueOutRange;
            set
            {
                _analogueOutRange = value;
                // The stored int is a range code that IORunner.CreateRange turns into a range
                // before the module receives it; AnalogueOutRangeString uses the same conversion.
                Module.SetAnalogueOutputRange(IORunner.CreateRange(value));
                SubModules.ForEach(sm => sm.AnalogueOutRange = value);
                RaisePropertyChanged(nameof(AnalogueOutRange));
                RaisePropertyChanged(nameof(AnalogueOutRangeString));
            }
        }

        public string DigitalOutStateString
        {
            get
            {
                // Shows N/A only for a standalone module with no digital outputs; parent modules
                // and sub-modules always show the setting.
                if (Module.DOCount <= 0 && !HasSubModules && !IsSubModule)
                {
                    return StringResources.IOM_NA;
                }

                return _digitalOutState ? StringResources.Active_Low_NC : StringResources.Active_High_NO;
            }
        }

        public string AnalogueOutRangeString
        {
            get
            {
                // Shows N/A only when the module has no analogue channels in either direction and
                // plays no sub-module role.
                if (Module.AOCount <= 0 && Module.AICount <= 0 && !HasSubModules && !IsSubModule)
                {
                    return StringResources.IOM_NA;
                }

                var range = IORunner.CreateRange(_analogueOutRange);

                // Joins minimum, maximum and units with no spaces; for example, a 4 to 20 range in
                // mA reads "4-20mA".
                return $"{range.Minimum}-{range.Maximum}{range.Units}";
            }
        }

        /// <summary>
        /// Plain storage here; BeckhoffModuleViewModel overrides it to cascade the value to its
        /// sub-modules.
        /// </summary>
        public virtual bool SimulateInputs
        {
            get => _simulateInputs;
            set
            {
                _simulateInputs = value;
                RaisePropertyChanged(nameof(SimulateInputs));
            }
        }

        /// <summary>
        /// StartPin, IsPinAvailable and PinIndices mirror BeckhoffModuleBase. Other modules give 0
        /// or null, so callers must null-check the arrays.
        /// </summary>
        public int StartPin
        {
            get
            {
                if (Module is BeckhoffModuleBase beckhoffModule)
                {
                    return beckhoffModule.StartPin;
                }

                return 0;
            }
        }

        public bool[] IsPinAvailable
        {
            get
            {
                if (Module is BeckhoffModuleBase beckhoffModule)
                {
                    return beckhoffModule.IsPinAvailable;
                }

                return null;
            }
        }

        public int[] PinIndices
        {
            get
            {
                if (Module is BeckhoffModuleBase beckhoffModule)
                {
                    return beckhoffModule.PinIndices;
                }

                return null;
            }
        }

        public virtual bool HasSubModules => Helper.HasSubModules(Module);
        public virtual bool IsSubModule => Helper.IsSubModule(Module);
        /// <summary>
        /// Only MoxaModuleBase holds a password; other modules read an empty string and ignore
        /// writes. No change notification is raised.
        /// </summary>
        public virtual string LoginPassword
        {
            get
            {
                if (Module is MoxaModuleBase moxa)
                {
                    return moxa.LoginPassword;
                }

                return string.Empty;
            }
            set
            {
                if (Module is MoxaModuleBase moxa)
                {
                    moxa.LoginPassword = value;
                }
            }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Module.ToString();
        }

        /// <summary>
        /// Returns the module's result unchanged and raises the two computed connection properties,
        /// which bindings would otherwise show stale.
        /// </summary>
        public ModuleError Connect()
        {
            var result = Module.Connect();
            RaisePropertyChanged(nameof(IsConnected));
            RaisePropertyChanged(nameof(ConnectionStatus));
            return result;
        }

        public ModuleError Disconnect()
        {
            var result = Module.Disconnect();
            RaisePropertyChanged(nameof(IsConnected));
            RaisePropertyChanged(nameof(ConnectionStatus));
            return result;
        }

        /// <summary>
        /// Raises the properties computed from module and channel state again so that bindings
        /// reread them.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(nameof(IsConnected));
            RaisePropertyChanged(nameof(ConnectionStatus));
            RaisePropertyChanged(nameof(IsPaired));
        }
        #endregion
    }
}
