/*
 * Edits one pairing between a tag and an I/O point for binding. Update(TagViewModel) supplies the
 * tag side: its id, data type and scaling limits. Update(BaseNode) supplies the I/O side, either a
 * module channel or a Modbus register, and rebuilds the display strings. Scaling limits are kept
 * in tag units, and IOPair converts them to and from the chosen unit type and units for display.
 * Changing the channel of a Modbus pair publishes RegisterChangedEvent when an event aggregator
 * was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Common;
using DalneTec.Devices.Api.IO;
using DalneTec.UI.Wpf.HelperClasses;
using CommonServiceLocator;
using Prism.Events;
using Prism.Mvvm;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class PairViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Built per instance; Unspecified shows as an empty label.
        /// </summary>
        private readonly Dictionary<UnitType, string> _allUnitTypes = new()
        {
            { UnitType.Unspecified, "" },
            { UnitType.Temperature, StringResources.System5_Temperature },
            { UnitType.Length, StringResources.Length },
            { UnitType.Speed, StringResources.Speed }
        };
        private TagId _tagId;
        private Type _tagDataType;
        private string _interfaceId;
        private string _moduleName;
        private int _moduleNumber;
        private int _channelId;
        private DataType _dataType;
        private Direction _direction;
        private UnitType _unitType;
        private string _units = "";
        private bool _digitalInvert;
        private int _selectedValueScale = 1;

        /// <summary>
        /// NaN until Update(TagViewModel) applies a tag whose limits parse.
        /// </summary>
        public double ScalingMinimum { get; set; } = double.NaN;
        public double ScalingMaximum { get; set; } = double.NaN;


        public Dictionary<UnitType, string> AvailableUnitTypes => _allUnitTypes;

        public List<int> AvailableValueScales { get; } = [1, 10, 100, 1000];

        /// <summary>
        /// Without a service locator provider the aggregator stays null, and ChannelId then
        /// publishes nothing.
        /// </summary>
        public PairViewModel()
        {
            if (!ServiceLocator.IsLocationProviderSet)
            {
                return;
            }

            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        }

        /// <summary>
        /// Copies every pairing field except the event aggregator, so the copy never publishes
        /// RegisterChangedEvent.
        /// </summary>
        public PairViewModel(PairViewModel pair)
        {
            _tagId = pair._tagId;
            _tagDataType = pair._tagDataType;
            _interfaceId = pair._interfaceId;
            _moduleName = pair._moduleName;
            _moduleNumber = pair._moduleNumber;
            _channelId = pair._channelId;
            _dataType = pair._dataType;
            _direction = pair._direction;
            _unitType = pair._unitType;
            _units = pair._units;
            _digitalInvert = pair._digitalInvert;

            ScalingMinimum = pair.ScalingMinimum;
            ScalingMaximum = pair.ScalingMaximum;
            SelectedValueScale = pair.SelectedValueScale;
        }

        public TagId TagId => _tagId;

        public string TagIdString => _tagId?.ToString() ?? "";

        public Type TagDataType => _tagDataType;

        public string InterfaceId
        {
            get => _interfaceId; 
            set
            {
                _interfaceId = value;
                RaisePropertyChanged(nameof(InterfaceId));
                RaisePropertyChanged(nameof(IsModbus));
                RaisePropertyChanged(nameof(InterfaceString));
                RaisePropertyChanged(nameof(InterfaceAndChannelString));
            }
        }

        public bool IsModbus => _interfaceId == IOPair.ModbusId;

        public int ChannelId
        {
            get => _channelId;
            set
            {
                _channelId = value;
                RaisePropertyChanged(nameof(ChannelId));
                RaisePropertyChanged(nameof(ChannelString));
                RaisePropertyChanged(nameof(InterfaceAndChannelString));
                // Only Modbus pairs publish, so InterfaceId must be set before ChannelId for a new
                // register to be announced, as Update(BaseNode) does.
                if (InterfaceId == IOPair.ModbusId)
                {
                    _eventAggregator?.GetEvent<RegisterChangedEvent>().Publish();
                }
            }
        }

        public Direction Direction => _direction;

        public DataType DataType
        {
            get => _dataType;
            // Raises no notification.
            set => _dataType = value;
        }

        public string InterfaceString
        {
            get
            {
                if (_interfaceId == IOPair.ModbusId)
                {
                    return _interfaceId;
                }

                // A module number of 0 or less is left out, giving "Mod" rather than "Mod (2)".
                return _moduleNumber <= 0 ? $"{_moduleName}" : $"{_moduleName} ({_moduleNumber})";
            }
        }

        public string ChannelString
        {
            get
            {
                if (_interfaceId == IOPair.ModbusId)
                {
                    // A register of 0 or less shows as empty.
                    if (_channelId <= 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return _channelId.ToString();
                    }
                }

                // Anything not Digital gives "A" and anything not Input gives "O"; for example,
                // digital input channel 3 gives "DI3".
                var type = _dataType == DataType.Digital ? "D" : "A";
                var direction = _direction == Direction.Input ? "I" : "O";
                return $"{type}{direction}{_channelId}";
            }
        }

        public string InterfaceAndChannelString
        {
            get
            {
                // A Modbus pair with no register still shows its interface. Otherwise an empty
                // interface or a negative channel gives an empty string, and a full pair gives,
                // for example, "Mod (2) - DI3".
                if (_interfaceId == IOPair.ModbusId && _channelId <= 0)
                {
                    return InterfaceString;
                }

                if (string.IsNullOrEmpty(InterfaceId) || _channelId < 0)
                {
                    return "";
                }

                return InterfaceString + " - " + ChannelString;
            }
        }

        /// <summary>
        /// DigitalInvert swaps which boolean text appears at the low and high ends.
        /// </summary>
        public string DigitalMinString => DigitalInvert ? StringResources.True : StringResources.False;
        public string DigitalMaxString => DigitalInvert ? StringResources.False : StringResources.True;

        public UnitType UnitType
        {
            get => _unitType;
            set
            {
                _unitType = value;
                RaisePropertyChanged(nameof(UnitType));
                RaisePropertyChanged(nameof(AvailableUnits));
                RaisePropertyChanged(nameof(DisplayMinimum));
                RaisePropertyChanged(nameof(DisplayMaximum));
                // Resets Units to the first unit of the new type, and that setter raises the
                // display limits again in the new units.
                Units = AvailableUnits.FirstOrDefault();
            }
        }

        public string Units
        {
            get => _units;
            set
            {
                _units = value;
                RaisePropertyChanged(nameof(Units));
                RaisePropertyChanged(nameof(DisplayMinimum));
                RaisePropertyChanged(nameof(DisplayMaximum));
            }
        }

        public double DisplayMinimum
        {
            // ScalingMinimum is stored in tag units; reading converts it into the selected units.
            get => IOPair.FromTagUnits(ScalingMinimum, UnitType, Units);
            set
            {
                // Reads TagId, so a tag must already have been applied. Emissivity tags accept
                // 0.01 to 1.20, and an entry outside that range resets the minimum to 0.01 rather
                // than to the nearest bound, so 1.5 becomes 0.01.
                if (TagId.TagName.Contains("Emissivity"))
                {
                    if (value < 0.01 || value > 1.20)
                    {
                        ScalingMinimum = IOPair.ToTagUnits(0.01, UnitType, Units);
                    }
                    else
                    {
                        ScalingMinimum = IOPair.ToTagUnits(value, UnitType, Units);
                    }
                }
                else
                {
                    ScalingMinimum = IOPair.ToTagUnits(value, UnitType, Units);
                }

                RaisePropertyChanged(nameof(DisplayMinimum));
            }
        }

        public double DisplayMaximum
        {
            get => IOPair.FromTagUnits(ScalingMaximum, UnitType, Units);
            set
            {
                if (TagId.TagName.Contains("Emissivity"))
                {
                    // Out-of-range entries reset the maximum to 1.20, so 0.005 becomes 1.20.
                    if (value < 0.01 || value > 1.20)
                    {
                        ScalingMaximum = IOPair.ToTagUnits(1.20, UnitType, Units);
                    }
                    else
                    {
                        ScalingMaximum = IOPair.ToTagUnits(value, UnitType, Units);
                    }
                }
                else
                {
                    ScalingMaximum = IOPair.ToTagUnits(value, UnitType, Units);
                }

                RaisePropertyChanged(nameof(DisplayMaximum));
            }
        }

        /// <summary>
        /// These three read _tagDataType, which Update(TagViewModel) sets; exactly one of them is
        /// true.
        /// </summary>
        public bool TypeIsNumeric => _tagDataType.IsFloat() || _tagDataType.IsInteger();

        public bool TypeIsBoolean => _tagDataType == typeof(bool);

        public bool TypeIsOther => !TypeIsNumeric && !TypeIsBoolean;

        /// <summary>
        /// G10 for float tags, F0 (no decimals) for integer tags, and empty for anything else.
        /// </summary>
        public string Format
        {
            get
            {
                if (_tagDataType.IsFloat())
                {
                    return "G10";
                }

                if (_tagDataType.IsInteger())
                {
                    return "F0";
                }

                return "";
            }
        }

        public bool DigitalInvert
        {
            get => _digitalInvert;
            set
            {
                _digitalInvert = value;
                RaisePropertyChanged(nameof(DigitalInvert));
                RaisePropertyChanged(nameof(DigitalMinString));
                RaisePropertyChanged(nameof(DigitalMaxString));
            }
        }
        
        /// <summary>
        /// Recomputed through IOPair for the current UnitType on each read.
        /// </summary>
        public string[] AvailableUnits => IOPair.GetUnitsForType(UnitType);

        public int SelectedValueScale
        {
            get => _selectedValueScale; 
            set
            {
                _selectedValueScale = value;
                RaisePropertyChanged(nameof(SelectedValueScale));
            }
        }

        public void Update(TagViewModel tagViewModel)
        {
            _tagId = tagViewModel.Id;
            _tagDataType = tagViewModel.DataType;

            // A limit that fails to parse keeps its previous value, which is NaN on a fresh
            // instance; double.TryParse uses the current culture.
            if (double.TryParse(tagViewModel.MinValue, out var minimum))
            {
                ScalingMinimum = minimum;
            }

            if (double.TryParse(tagViewModel.MaxValue, out var maximum))
            {
                ScalingMaximum = maximum;
            }

            // Each property derived from the tag is raised again, because the fields above were
            // written directly.
            RaisePropertyChanged(nameof(TypeIsNumeric));
            RaisePropertyChanged(nameof(TypeIsBoolean));
            RaisePropertyChanged(nameof(TypeIsOther));
            RaisePropertyChanged(nameof(Format));
            RaisePropertyChanged(nameof(TagIdString));
            RaisePropertyChanged(nameof(DisplayMinimum));
            RaisePropertyChanged(nameof(DisplayMaximum));
        }

        public void Update(BaseNode node)
        {
            if (node is ChannelNode channelNode)
            {
                // For a channel, InterfaceId is set first so that the ChannelId setter sees a
                // module id and publishes nothing.
                InterfaceId = channelNode.Module.UniqueId;
                _moduleNumber = channelNode.ModuleNumber;
                _moduleName = channelNode.Module.Name;
                ChannelId = channelNode.Index;
                _direction = channelNode.Direction;
                _dataType = channelNode.DataType;
            }
            else if (node is RegisterNode registerNode)
            {
                // For a register, the Modbus id is set first so that setting ChannelId publishes
                // RegisterChangedEvent. Module name and number keep their old values, and
                // InterfaceString ignores them for Modbus.
                InterfaceId = IOPair.ModbusId;
                ChannelId = registerNode.Register;
                _direction = registerNode.Direction;
                _dataType = registerNode.DataType;
            }
            else
            {
                // Any other node clears the fields directly, so no RegisterChangedEvent is
                // published; direction and data type keep their old values.
                _interfaceId = "";
                _moduleNumber = 0;
                _moduleName = "";
                _channelId = 0;
            }

            RaisePropertyChanged(nameof(InterfaceString));
            RaisePropertyChanged(nameof(ChannelString));
            RaisePropertyChanged(nameof(InterfaceAndChannelString));
        }
    }
}
