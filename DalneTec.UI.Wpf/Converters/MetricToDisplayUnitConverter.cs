/*
 * Reads the display units from the settings service on every call, so a change of units takes
 * effect at the next conversion. The public methods either convert from a tag's own temperature
 * unit (Convert, ConvertAndAppendUnit) or from Celsius (ConvertMetric). All of them go through the
 * private Convert, which switches on the data type. Unit builds the matching suffix, which
 * AppendTemperatureUnitConverter also uses.
 */
namespace DalneTec.UI.Wpf.Converters;

using System.Globalization;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Resources;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;

/// <summary>
/// Turns metric values (°C, metres, metres per second, °C per second) into the temperature and distance
/// units of the display settings, and writes them with their unit.
/// </summary>
public static class MetricToDisplayUnitConverter
{
    /// <summary>
    /// Resolved again on each access, so a SettingsBase must be registered with the service locator
    /// before any conversion runs.
    /// </summary>
    private static DisplaySettings Display => ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings;

    /// <summary>
    /// The tag's data context supplies both the kind of value and the temperature unit it is stored
    /// in.
    /// </summary>
    public static double Convert(double value, TagDataContext dataContext)
    {
        return Convert(value, ToDisplayDataType(dataContext), true, dataContext.ConvertToTemperatureUnit());
    }

    public static string ConvertAndAppendUnit(double value, TagDataContext dataContext, string format)
    {
        var displayDataType = ToDisplayDataType(dataContext);
        // Percent maps to Undefined, so its value passes through unchanged while "%" is still
        // appended.
        var unit = dataContext == TagDataContext.Percent ? "%" : Unit(displayDataType);
        return Convert(value, displayDataType, true, dataContext.ConvertToTemperatureUnit()).ToString(format, CultureInfo.CurrentCulture) + unit;
    }

    /// <summary>
    /// Appends the temperature unit to a value already in display units.
    /// </summary>
    public static string AppendUnit(double value, string format)
    {
        // No conversion happens here; the value is only formatted in the current culture.
        return value.ToString(format, CultureInfo.CurrentCulture) + Unit(DisplayDataType.Temperature);
    }

    /// <summary>
    /// A metric value in display units (inverse false: a display value back to metric); a value outside
    /// minimum..maximum is written as that limit with "&lt;" or "&gt;" before it.
    /// </summary>
    public static string ConvertMetric(double? metric, bool inverse = true, DisplayDataType displayDataType = DisplayDataType.Temperature,
        double? minimum = null, double? maximum = null, string format = "G15", bool appendUnit = true)
    {
        // A null value gives null, so a binding can show nothing.
        if (metric == null)
            return null;

        var value = metric.Value;
        var prefix = string.Empty;
        // Comparisons with a null limit are false, so there is no clamping without limits. The
        // clamp happens before conversion, so the limits are in the input's units. For example,
        // metric 1500 with maximum 1400 gives ">" and the converted 1400.
        if (value < minimum)
        {
            prefix = "<";
            value = minimum.Value;
        }
        else if (value > maximum)
        {
            prefix = ">";
            value = maximum.Value;
        }

        // The source temperature unit is fixed at Celsius, so metric here means °C.
        return prefix + Convert(value, displayDataType, inverse, TemperatureUnits.C).ToString(format, CultureInfo.CurrentCulture) + (appendUnit ? Unit(displayDataType) : string.Empty);
    }

    /// <summary>
    /// Temperatures come in the unit of their tag (Celsius when metric), distances and speeds in metres.
    /// </summary>
    private static double Convert(double value, DisplayDataType displayDataType, bool toDisplay, TemperatureUnits temperatureUnit)
    {
        var temperatureUnits = Display.TemperatureUnits;
        var distanceUnits = Display.DistanceUnits;
        switch (displayDataType)
        {
            case DisplayDataType.Temperature:
            case DisplayDataType.RocTemp:
                // RocTemp passes isOffset, so a rate is converted differently from an absolute
                // temperature.
                var isOffset = displayDataType == DisplayDataType.RocTemp;
                // toDisplay false swaps the source and target units to turn a display value back.
                return toDisplay
                    ? TemperatureConverter.ConvertValue(value, temperatureUnit, temperatureUnits, isOffset)
                    : TemperatureConverter.ConvertValue(value, temperatureUnits, temperatureUnit, isOffset);
            case DisplayDataType.Distance:
            // Speeds use the distance conversion; the per-second part needs no change.
            case DisplayDataType.Speed:
                return toDisplay
                    ? DistanceConverter.ConvertValue(value, DistanceUnits.Metres, distanceUnits)
                    : DistanceConverter.ConvertValue(value, distanceUnits, DistanceUnits.Metres);
            // Undefined and any other type are returned unchanged.
            default:
                return value;
        }
    }

    /// <summary>
    /// All three temperature contexts map to Temperature; their unit difference reaches Convert
    /// through ConvertToTemperatureUnit.
    /// </summary>
    private static DisplayDataType ToDisplayDataType(TagDataContext dataContext)
    {
        switch (dataContext)
        {
            case TagDataContext.TemperatureC:
            case TagDataContext.TemperatureF:
            case TagDataContext.TemperatureK:
                return DisplayDataType.Temperature;
            case TagDataContext.DistanceMetres:
                return DisplayDataType.Distance;
            case TagDataContext.SpeedMetresSec:
                return DisplayDataType.Speed;
            case TagDataContext.RocTemperatureCSec:
                return DisplayDataType.RocTemp;
            default:
                return DisplayDataType.Undefined;
        }
    }

    internal static string Unit(DisplayDataType displayDataType)
    {
        switch (displayDataType)
        {
            case DisplayDataType.Temperature:
            case DisplayDataType.RocTemp:
                // Any unit other than F or K falls back to the Celsius text.
                var temperatureUnit = Display.TemperatureUnits switch
                {
                    TemperatureUnits.F => CommonStrings.TemperatureUnits_Fahrenheit,
                    TemperatureUnits.K => CommonStrings.TemperatureUnits_Kelvin,
                    _ => CommonStrings.TemperatureUnits_Celsius
                };
                // For example, Fahrenheit with RocTemp gives the Fahrenheit text followed by "/s".
                return displayDataType == DisplayDataType.RocTemp ? temperatureUnit + "/s" : temperatureUnit;
            case DisplayDataType.Distance:
            case DisplayDataType.Speed:
                var distanceUnit = Display.DistanceUnits switch
                {
                    DistanceUnits.Feet => CommonStrings.DistanceUnits_FeetShort,
                    DistanceUnits.Inches => CommonStrings.DistanceUnits_InchesShort,
                    _ => CommonStrings.DistanceUnits_MetresShort
                };
                return displayDataType == DisplayDataType.Speed ? distanceUnit + "/s" : distanceUnit;
            default:
                // Undefined values get no suffix.
                return string.Empty;
        }
    }
}
