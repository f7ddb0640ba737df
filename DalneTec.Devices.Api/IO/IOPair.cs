using System;
using System.Collections.Generic;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Modbus;
using DalneTec.Tags;

namespace DalneTec.Devices.Api.IO
{
    /// <summary>
    /// Holds information about pairing of an external IO to an internal tag
    /// </summary>
    public class IOPair
    {
        /// <summary>
        /// Used to sychronise updates to the Unity tag
        /// </summary>
        private double _tagValue;

        /// <summary>
        /// Value of the minimum of the range that corresponds to tag values from 0 to  1 (for digital tags)
        /// and the minimum of the range that corresponds to tag values from MinValue to MaxValue (for analogue tags)
        /// </summary>
        private double _scalingMin;

        /// <summary>
        /// Value of the maximum of the range that corresponds to tag values from 0 to 1 (for digital tags)
        /// and the maximum of the range that corresponds to tag values from MinValue To MaxValue (for analogue tags)
        /// </summary>
        private double _scalingMax;

        /// <summary>
        /// Value of module input / output in external (non-tag) units
        /// </summary>
        private double _externalValue = double.NaN;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tag">Tag that is being linked</param>
        /// <param name="interfaceId">Unique ID of an external IO</param>
        /// <param name="channelId">Id of channel on the external IO</param>
        /// <param name="direction">Setting which determines if external IO is an input or an output</param>
        public IOPair(Tag tag, string interfaceId, int channelId, Direction direction, int valueScale)
        {
            TagId = tag.Id;
            InterfaceId = interfaceId;
            ChannelId = channelId;
            Direction = direction;
            UnitType = UnitType.Unspecified;
            ValueScale = valueScale;

            // bool tags become digital pairs and numeric or TimedDouble tags become analogue
            // pairs; any other tag type is rejected here, before a pair can exist.
            if (tag.DataType == typeof(bool))
            {
                DataType = DataType.Digital;
            }
            else if (tag.DataType.IsNumeric())
            {
                DataType = DataType.Analogue;
            }
            else if (tag.DataType == typeof(TimedDouble))
            {
                DataType = DataType.Analogue;
            }
            else
            {
                throw new ArgumentException("The tag is holding an invalid data type.", nameof(tag));
            }

            // An input writes module data into the tag, so the tag has to accept writes; an output
            // reads the tag, so the tag has to allow reads.
            if (direction == Direction.Input && tag.AccessLevel == TagAccess.Read)
            {
                throw new ArgumentException("A read-only tag cannot be paired with a module input.");
            }
            if (direction == Direction.Output && tag.AccessLevel == TagAccess.Write)
            {
                throw new ArgumentException("A write-only tag cannot be paired with a module output.");
            }

            // Digital pairs keep both scaling limits at 0, so the scaling formulas are only
            // meaningful for analogue pairs.
            if (DataType == DataType.Analogue)
            {
                // These tag limits are only defaults, and the analogue constructor replaces them
                // with the configured scaling range.
                _scalingMin = tag.GetMinValue<double>();
                _scalingMax = tag.GetMaxValue<double>();
            }
        }

        /// <summary>
        /// Constructor for analogue IOPairs
        /// </summary>
        /// <param name="tag">Tag that is being linked</param>
        /// <param name="interfaceId">Unique ID of an external IO</param>
        /// <param name="channelId">Id of channel on the external IO</param>
        /// <param name="direction">Setting which determines if external IO is an input or an output</param>
        public IOPair(Tag tag, string interfaceId, int channelId, Direction direction, double scalingMinimum, double scalingMaximum, UnitType unitType, string units, int valueScale)
            : this(tag, interfaceId, channelId, direction, valueScale)
        {
            // Validate external units
            var possibleUnits = new List<string>(GetUnitsForType(unitType));
            // Units are matched exactly, including case and the degree sign; for
            // UnitType.Unspecified the only accepted value is the empty string.
            if (!possibleUnits.Contains(units))
            {
                throw new ArgumentException("The specified units are not valid for the unit type.");
            }

            UnitType = unitType;
            Units = units;
            // The scaling range is stored in external units, so FromTagUnits must be applied to a
            // tag value before it is compared with these limits. For example, 0 °C to 100 °C with
            // units "°F" is stored as 32 to 212.
            _scalingMin = FromTagUnits(scalingMinimum, UnitType, Units);
            _scalingMax = FromTagUnits(scalingMaximum, UnitType, Units);
        }

        /// <summary>
        /// Constructor for digital IOPairs
        /// </summary>
        /// <param name="tag">Tag that is being linked</param>
        /// <param name="interfaceId">Unique ID of an external IO</param>
        /// <param name="channelId">Id of channel on the external IO</param>
        /// <param name="direction">Setting which determines if external IO is an input or an output</param>
        public IOPair(Tag tag, string interfaceId, int channelId, Direction direction, int valueScale, bool digitalInvert)
            : this(tag, interfaceId, channelId, direction, valueScale)
        {
            DigitalInvert = digitalInvert;
        }

        /// <summary>
        /// Gets the Unity tag to which external IO is related
        /// </summary>
        public TagId TagId { get; }

        /// <summary>
        /// Gets the module identifier
        /// </summary>
        /// <remarks>
        /// For an external Modbus client or server, this string will have the value "Modbus".  Inputs from, and outputs to,
        /// Modbus are sometimes referred to as "virtual" rather than physical.  Inputs from a UNITY virtual channel will go
        /// directly to that channel, and outputs to a UNITY virtual channel will  be returned by the corresponding virtual
        /// input channel. This means that, when the Modbus interface is used, the OPC server and all clients applications,
        /// whether local or remote, can read and write the input and output channels.
        /// 
        /// When a different interface module is used the input channels will record the data on that module when this has
        /// been read by the module driver, and the data that has been written to output channels will be written to the
        /// corresponding physical module channels when the module driver writes data. The effect is that the UNITY OPC
        /// server and all clients applications, whether local or remote, can read and write the input and output channels.
        /// </remarks>
        public string InterfaceId { get; }

        /// <summary>
        /// Gets the channel identifier
        /// </summary>
        /// <remarks>
        /// When the Modbus interface is used, this corresponds the Modbus address of the register.  Otherwise, this
        /// corresponds to the channel number in UNITY
        /// </remarks>
        public int ChannelId { get; }

        /// <summary>
        /// Gets the data type of the pairing, based on the external port
        /// </summary>
        public DataType DataType { get; }

        /// <summary>
        /// Gets the direction of the pairing
        /// </summary>
        public Direction Direction { get; }

        /// <summary>
        /// Gets the type of the analogue values associated with the pairing
        /// </summary>
        public UnitType UnitType { get; }

        /// <summary>
        /// Gets the units in which the analogue values are measured
        /// </summary>
        public string Units { get; }

        /// <summary>
        /// Gets a flag showing whether the value of the tag in UNITY should be interpreted as the opposite to the value on the module when setting
        /// digital channels
        /// </summary>
        public bool DigitalInvert { get; }

        /// <summary>
        /// Gets or sets the current value of the Unity tag in its native units
        /// </summary>
        public double AnalogueTagValue
        {
            get => _tagValue;
            set => _tagValue = value;
        }

        /// <summary>
        /// Gets or sets the current value of the Unity tag expressed as a bool
        /// </summary>
        public bool DigitalTagValue
        {
            // Any magnitude of 0.5 or more counts as true, so -1 is true and 0.4 is false.
            get => Math.Abs(_tagValue) >= 0.5;
            set => _tagValue = value ? 1 : 0;
        }

        /// <summary>
        /// Gets or sets the current value on the external port in its native units
        /// </summary>
        public double AnalogueExternalValue
        {
            get => _externalValue;
            set => _externalValue = value;
        }

        /// <summary>
        /// Gets or sets the current value on the external port expressed as a bool
        /// </summary>
        public bool DigitalExternalValue
        {
            get => Math.Abs(_externalValue) >= 0.5;
            set => _externalValue = value ? 1 : 0;
        }

        /// <summary>
        /// Scaling factor to use when converting to and from a fixed point data type.  The fixed-point value is computed
        /// by multiplying the floating-point value by this factor, and the floating-point value by dividing the fixed-point
        /// value by it
        /// </summary>
        public int ValueScale { get; set; }

        /// <summary>
        /// Gets the identifier for Modbus as an external device.  Virtual modules have this id regardless of whether the
        /// Modbus module is being used
        /// </summary>
        public static string ModbusId => "Modbus";

        /// <summary>
        /// Called by the IOServer to update a value on a channel. The passed parameter
        /// defines the limits of the range from the external device.
        /// </summary>
        /// <param name="range">Analogue range to be used for scaling (typically,
        /// this will come from the external device which is being used by the driver)</param>
        public void UpdateExternalValue(AnalogueRange range)
        {
            // This maps the tag value to a 0..1 fraction of the scaling span. If min and max are
            // equal the division gives infinity or NaN, and a NaN result is not removed by the
            // clamps below.
            var tagValue = (FromTagUnits(AnalogueTagValue, UnitType, Units) - _scalingMin) / (_scalingMax - _scalingMin);
            // For example, with a 4–20 mA range and a fraction of 0.25, the result is 4 + 0.25 ×
            // 16 = 8 mA.
            tagValue = range.Minimum + (tagValue * range.Range);
            // The result is clamped so a tag value outside the scaling span never drives the
            // module past its own range limits.
            tagValue = Math.Max(tagValue, range.Minimum);
            tagValue = Math.Min(tagValue, range.Maximum);
            AnalogueExternalValue = tagValue;
        }

        /// <summary>
        /// Called by the IOServer to update the Unity tag from the driver
        /// value passed to the method.
        /// </summary>
        /// <param name="range">
        /// Analogue range to be used for scaling (typically, this will come from the external device which is being used by the driver)
        /// </param>
        public void UpdateTagValue(AnalogueRange range)
        {
            // Unlike the output path, this result is not clamped, so a reading outside the module
            // range gives a tag value outside the scaling span. A zero-width range divides by
            // zero.
            var chanVal = (AnalogueExternalValue - range.Minimum) / range.Range;
            var xVal = (_scalingMin + (chanVal * (_scalingMax - _scalingMin)));
            AnalogueTagValue = ToTagUnits(xVal, UnitType, Units);
        }

        /// <summary>
        /// Convert the value held in the tag into a short (fixed point) number to be sent to the output directly. If the tag
        /// value is outside the range that can be represented by a short, the value will be clamped (but the fixed point scaling
        /// factor will have already been applied)
        /// </summary>
        /// <returns>External object (short)</returns>
        public short GetAsModbusOutput()
        {
            // The value is converted to external units, scaled, then rounded to the nearest
            // integer. For example, 21.37 with ValueScale 10 gives 214. The cast to int happens
            // before the clamp, so a product beyond the int range is not clamped correctly.
            var modbusVal = (int)Math.Round(FromTagUnits(AnalogueTagValue, UnitType, Units) * ValueScale);
            // Values are clamped to -32768..32767, so out-of-range values saturate rather than
            // wrap when cast to short.
            modbusVal = Math.Max(short.MinValue, modbusVal);
            modbusVal = Math.Min(short.MaxValue, modbusVal);
            return (short)modbusVal;
        }

        /// <summary>
        /// Called by the IOServer to update the tag value from a fixed point value received via Modbus. The value is
        /// clamped to the scaling range before being converted to the tag units
        /// </summary>
        public void SetFromModbusInput(short modbusVal)
        {
            // The raw register value is stored as the external value, not the scaled one.
            AnalogueExternalValue = modbusVal;
            // This is the inverse of ValueScale; a register value of 214 with scale 10 gives 21.4.
            // ValueScale 0 gives infinity or NaN.
            var externalVal = modbusVal / (double)ValueScale;
            // The value is clamped to the scaling range, which is held in external units, so the
            // clamp is applied before converting to tag units.
            if (externalVal < _scalingMin)
            {
                externalVal = _scalingMin;
            }
            else if (externalVal > _scalingMax)
            {
                externalVal = _scalingMax;
            }
            AnalogueTagValue = ToTagUnits(externalVal, UnitType, Units);
        }

        /// <summary>
        /// Gets the formatted tag id
        /// </summary>
        public override string ToString()
        {
            var ioDirectionFmt = Direction == Direction.Output ? "=>" : "<=";
            return $"{TagId} {ioDirectionFmt} {InterfaceId}_{ChannelId}";
        }

        /// <summary>
        /// Gets the valid units for the specified unit type
        /// </summary>
        /// <param name="unitType">Type of unit</param>
        /// <returns>List of valid units</returns>
        public static string[] GetUnitsForType(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Temperature:
                    return new []{ "°C", "°F", "K" };
                case UnitType.Length:
                    return new[] { "m", "ft", "in" };
                case UnitType.Speed:
                    return new[] { "m/s", "ft/s", "in/s" };
                default:
                    // Returning the empty string as the only valid unit means a pair with no unit
                    // type must be configured with empty units.
                    return new[] { string.Empty };
            }
        }

        /// <summary>
        /// Converts a value from the specified unit type and units to the tag units
        /// </summary>
        /// <param name="value">Numeric value</param>
        /// <param name="unitType">Type of unit</param>
        /// <param name="units">Unit</param>
        /// <returns>Converted value</returns>
        public static double ToTagUnits(double value, UnitType unitType, string units)
        {
            // Unspecified, unknown types and unrecognised unit strings all pass the value through
            // unchanged, which is also the fallback at the end of the method.
            if (unitType == UnitType.Unspecified)
            {
                return value;
            }

            switch (unitType)
            {
                case UnitType.Temperature:
                    switch (units)
                    {
                        case "°C":
                            return value;
                        case "°F":
                            return TemperatureConverter.ConvertFahrenheitToCelsius(value, false);
                        case "K":
                            return TemperatureConverter.ConvertKelvinToCelsius(value, false);
                    }
                    break;
                case UnitType.Length:
                    switch (units)
                    {
                        case "m":
                            return value;
                        case "ft":
                            return DistanceConverter.ConvertValue(value, DistanceUnits.Feet, DistanceUnits.Metres);
                        case "in":
                            return DistanceConverter.ConvertValue(value, DistanceUnits.Inches, DistanceUnits.Metres);
                    }
                    break;
                case UnitType.Speed:
                    switch (units)
                    {
                        case "m/s":
                            return value;
                        case "ft/s":
                            // Speed reuses the length conversion, because converting the distance
                            // part of a per-second unit gives the same factor.
                            return DistanceConverter.ConvertValue(value, DistanceUnits.Feet, DistanceUnits.Metres);
                        case "in/s":
                            return DistanceConverter.ConvertValue(value, DistanceUnits.Inches, DistanceUnits.Metres);
                    }
                    break;
            }

            return value;
        }

        /// <summary>
        /// Converts a value to the specified unit type and units from the tag units
        /// </summary>
        /// <param name="value">Numeric value</param>
        /// <param name="unitType">Type of unit</param>
        /// <param name="units">Unit</param>
        /// <returns>Converted value</returns>
        public static double FromTagUnits(double value, UnitType unitType, string units)
        {
            // FromTagUnits must stay the exact inverse of ToTagUnits for every unit, or the
            // scaling limits and values will drift on a round trip.
            if (unitType == UnitType.Unspecified)
            {
                return value;
            }

            switch (unitType)
            {
                case UnitType.Temperature:
                    switch (units)
                    {
                        case "°C":
                            return value;
                        case "°F":
                            return TemperatureConverter.ConvertCelsiusToFahrenheit(value, false);
                        case "K":
                            return TemperatureConverter.ConvertCelsiusToKelvin(value, false);
                    }
                    break;
                case UnitType.Length:
                    switch (units)
                    {
                        case "m":
                            return value;
                        case "ft":
                            return DistanceConverter.ConvertValue(value, DistanceUnits.Metres, DistanceUnits.Feet);
                        case "in":
                            return DistanceConverter.ConvertValue(value, DistanceUnits.Metres, DistanceUnits.Inches);
                    }

                    break;
                case UnitType.Speed:
                    switch (units)
                    {
                        case "m/s":
                            return value;
                        case "ft/s":
                            return DistanceConverter.ConvertValue(value, DistanceUnits.Metres, DistanceUnits.Feet);
                        case "in/s":
                            return DistanceConverter.ConvertValue(value, DistanceUnits.Metres, DistanceUnits.Inches);
                    }

                    break;
            }

            return value;
        }
    }
}
