/*
 * WPF value converters that translate between view-model values and what bound controls show. They
 * turn colors into brushes, fixed integer sets into combo box indexes and back, enum values into
 * booleans for control states, strings into enum members and back, and palette numbers into image
 * paths or zero-based indexes. The classes hold no state except ColorToBrushConverter's IsReversed
 * flag, and each Convert/ConvertBack pair inverts the other over the listed values, falling back
 * to a default outside them. Several ConvertBack methods throw NotImplementedException, so those
 * converters only suit one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// Converts between Color and SolidColorBrush, and IsReversed swaps which direction Convert and
    /// ConvertBack take.
    /// </summary>
    public class ColorToBrushConverter : IValueConverter
    {
        /// <summary>
        /// When true, Convert unwraps a brush to its Color and ConvertBack builds a brush; the
        /// default false does the opposite.
        /// </summary>
        public bool IsReversed { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IsReversed)
            {
                var brush = value as SolidColorBrush;
                // Input that is not a SolidColorBrush, including null, is returned unchanged.
                return brush != null ? brush.Color : (object)value;
            }
            else
            {
                // The as-cast to Color? yields a value only for a boxed Color, so null or any
                // other type falls through and is returned as it is.
                bool hasValue = (value as Color?).HasValue;

                if (hasValue)
                {
                    // A new brush is allocated on every call.
                    return new SolidColorBrush((Color)value);
                }
                else
                {
                    return value;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IsReversed)
            {
                // Unlike Convert, this unboxes directly, so a null value throws
                // NullReferenceException and a non-Color value throws InvalidCastException.
                return new SolidColorBrush((Color)value);
            }
            else
            {
                var brush = value as SolidColorBrush;
                return brush != null ? brush.Color : (object)value;
            }
        }
    }

    /// <summary>
    /// ConverterParameter picks one of two fixed tables, "scanLines" or "sampleLines";
    /// parameter.ToString() throws if no parameter is set.
    /// </summary>
    public class IntegerToSLPLComboBoxIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (parameter.ToString())
            {
                case "scanLines":
                    return GetScanLineIndexValue(value);
                case "sampleLines":
                    return GetSampleLineIndexValue(value);
                // In WPF, -1 as a SelectedIndex means no item is selected, so an unknown parameter
                // shows an empty selection.
                default: return -1;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (parameter.ToString())
            {
                case "scanLines":
                    return GetScanLineValue(value);
                case "sampleLines":
                    return GetSampleLineValue(value);
                // An unknown parameter writes 0 back to the source, a value that neither table
                // produces.
                default: return 0;
            }
        }

        /// <summary>
        /// The value must be a boxed int, or the cast throws InvalidCastException; values outside
        /// the table, such as 64, give -1.
        /// </summary>
        private int GetScanLineIndexValue(object value)
        {
            int returnValue = -1;
            switch ((int)value)
            {
                case 2: returnValue = 0; break;
                case 4: returnValue = 1; break;
                case 8: returnValue = 2; break;
                case 16: returnValue = 3; break;
                case 32: returnValue = 4; break;
                case 100: returnValue = 5; break;
            }
            return returnValue;
        }
        /// <summary>
        /// Reverses the scan-line table, e.g. index 3 gives 16; any other index, including -1 for a
        /// cleared selection, writes back 2, the first entry.
        /// </summary>
        private int GetScanLineValue(object value)
        {
            int calculatedValue = 2;
            switch ((int)value)
            {
                case 0: calculatedValue = 2; break;
                case 1: calculatedValue = 4; break;
                case 2: calculatedValue = 8; break;
                case 3: calculatedValue = 16; break;
                case 4: calculatedValue = 32; break;
                case 5: calculatedValue = 100; break;
            }
            return calculatedValue;
        }
        /// <summary>
        /// Sample-line table in ascending order, e.g. 250 gives index 2 and 300 gives -1.
        /// </summary>
        private int GetSampleLineIndexValue(object value)
        {
            int returnValue = -1;
            switch ((int)value)
            {
                case 100: returnValue = 0; break;
                case 200: returnValue = 1; break;
                case 250: returnValue = 2; break;
                case 500: returnValue = 3; break;
                case 1000: returnValue = 4; break;
            }
            return returnValue;
        }
        /// <summary>
        /// Reverses the sample-line table; unknown indexes fall back to 100, the first entry.
        /// </summary>
        private int GetSampleLineValue(object value)
        {
            int calculatedValue = 100;
            switch ((int)value)
            {
                case 0: calculatedValue = 100; break;
                case 1: calculatedValue = 200; break;
                case 2: calculatedValue = 250; break;
                case 3: calculatedValue = 500; break;
                case 4: calculatedValue = 1000; break;
            }
            return calculatedValue;
        }
    }

    /// <summary>
    /// Maps three fixed values to indexes 0 to 2; unlike the scan and sample tables, an unknown
    /// value gives 0, so e.g. 200 shows the first item and a round trip writes 100.
    /// </summary>
    public class IntegerToYAxisIntervalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = 0;
            switch ((int)value)
            {
                case 100: index = 0; break;
                case 500: index = 1; break;
                case 1000: index = 2; break;
            }
            return index;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any index other than 1 or 2, including -1, gives 100.
            int calcValue = 100;
            switch ((int)value)
            {
                case 0: calcValue = 100; break;
                case 1: calcValue = 500; break;
                case 2: calcValue = 1000; break;
            }
            return calcValue;
        }
    }
    /// <summary>
    /// ConverterParameter names the control property, and the result says whether the bound
    /// function value enables it. Equals on a boxed enum is true only for the same enum type and
    /// member, so a plain int with the same number gives false.
    /// </summary>
    public class ObjectToBoolConverterForAnalogAndDigitalIO : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (parameter.ToString())
            {
                // True only for the Normal or Manual analog output functions; null gives false.
                case "AOValue":
                    if (value != null)
                    {
                        if (value.Equals(Common.LsphdAnalogOutputFunctions.Normal) ||
                            value.Equals(Common.LsphdAnalogOutputFunctions.Manual))
                        {
                            return true;
                        }
                        else
                            return false;
                    }
                    return false;


                // True for Manual, Alarm1, Alarm2, ScanTemperature or CameraTemperature; Normal
                // and anything else give false.
                case "AORange":
                    if (value != null)
                    {
                        if (value.Equals(Common.LsphdAnalogOutputFunctions.Manual) || value.Equals(Common.LsphdAnalogOutputFunctions.Alarm1) ||
                            value.Equals(Common.LsphdAnalogOutputFunctions.Alarm2) || value.Equals(Common.LsphdAnalogOutputFunctions.ScanTemperature) ||
                            value.Equals(Common.LsphdAnalogOutputFunctions.CameraTemperature))
                        {
                            return true;
                        }
                        return false;
                    }
                    return false;
                // True only for the Normal digital output function.
                case "DOValue":
                    if (value != null)
                    {
                        if (value.Equals(Common.LsphdDigitalOutputFunctions.Normal))
                        {
                            return true;
                        }
                        else
                            return false;
                    }
                    return false;
                // The logic is inverted here: every value gives true, null included, except
                // SpotBackgroundB.
                case "AIUserRange":
                    if (value != null)
                    {
                        if (value.Equals(Common.LsphdAnalogInputFunctions.SpotBackgroundB))
                            return false;
                    }
                    return true;

                // Unknown parameters give false, but a missing parameter throws at the ToString
                // call above.
                default:
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // These booleans cannot be converted back, so bindings must be one-way.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Same parameter-driven pattern as the I/O converter, for zone settings; each case compares
    /// against members of a different enum.
    /// </summary>
    public class ObjectToBoolConverterForZones : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (parameter.ToString())
            {
                // True only when the value equals LsphdUnits.Celsius.
                case "reference":
                    if (value != null)
                    {
                        if (value.Equals(Common.LsphdUnits.Celsius))
                        {
                            return true;
                        }
                        else
                            return false;
                    }
                    return false;


                case "start":
                    // False for null or Constant; any other value, including one of an unrelated
                    // type, gives true.
                    if (value == null || (value != null && value.Equals(Common.LsphdReferences.Constant)))
                        return false;
                    else return true;

                // True only for the Alarm or OffboardSNTC functions.
                case "function":
                    if (value != null)
                    {
                        if (value.Equals(Common.LsphdFunctions.Alarm) ||
                          value.Equals(Common.LsphdFunctions.OffboardSNTC))
                        {
                            return true;
                        }
                    }
                    return false;


                // True only for the Absolute or Differential alarm modes.
                case "level":
                    if (value != null)
                    {
                        if (value.Equals(Common.LsphdAlarmModes.Absolute) ||
                          value.Equals(Common.LsphdAlarmModes.Differential))
                        {
                            return true;
                        }
                    }
                    return false;

                case "functionEnum":
                    // Null is passed through as null rather than a bool, so the target gets null
                    // instead of false.
                    if (value == null)
                        return value;
                    if (value.Equals(Common.LsphdFunctions.Temperature))
                        return true;
                    return false;

                default:
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Matches on value.ToString(), so any object with the text "Min" or "Mean" matches; null or
    /// any other text gives Max.
    /// </summary>
    public class StringToAlarmParameterEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value.ToString() == "Min") return Common.AlarmParameter.Min;
                if (value.ToString() == "Mean") return Common.AlarmParameter.Mean;
            }
            return Common.AlarmParameter.Max;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast means null throws NullReferenceException; any member other than Min and
            // Mean returns "Max".
            if (( Common.AlarmParameter)value == Common.AlarmParameter.Min)
                return "Min";
            if ((Common.AlarmParameter)value == Common.AlarmParameter.Mean)
                return "Mean";

            return "Max";
        }

    }

    /// <summary>
    /// Uses an as-cast to string, so only actual strings match, unlike the ToString matching in the
    /// alarm converter. Null, a non-string or any other text gives Off.
    /// </summary>
    public class StringToBackgroundTemperatureModeEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value as string == "Comms") return BackgroundTemperatureModeEnum.Remote;
            if (value as string == "Internal") return BackgroundTemperatureModeEnum.CameraTemperature;

            return BackgroundTemperatureModeEnum.Off;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Maps back to the same strings, so "Comms" and "Internal" round-trip; every other
            // member returns "Off".
            if ((BackgroundTemperatureModeEnum)value == BackgroundTemperatureModeEnum.Remote)
                return "Comms";
            if ((BackgroundTemperatureModeEnum)value == BackgroundTemperatureModeEnum.CameraTemperature)
                return "Internal";

            return "Off";
        }

    }

    public class StringToBarrelDistortionEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The match is exact and case-sensitive, so "on" or "ON" gives Off.
            if (value as string == "On") return BarrelDistortionEnum.On;

            return BarrelDistortionEnum.Off;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((BarrelDistortionEnum)value == BarrelDistortionEnum.On)
                return "On";

            return "Off";
        }

    }

    public class StringToDistanceUnitsEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value other than the exact string "mm", null included, gives inches.
            if (value as string == "mm") return DistanceUnitsEnum.mm;

            return DistanceUnitsEnum.inches;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((DistanceUnitsEnum)value == DistanceUnitsEnum.mm)
                return "mm";

            return "inches";
        }

    }

    public class StringToExposureModeEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The null check comes first, so null gives Manual rather than throwing on ToString.
            if (value != null && value.ToString() == "Auto") return ExposureModeEnum.Auto;
            return ExposureModeEnum.Manual;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((ExposureModeEnum)value == ExposureModeEnum.Auto)
                return "Auto";

            return "Manual";
        }

    }

    public class StringToNucStateEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Strings other than "Inhibit" or "On", and null, give Off.
            if (value as string == "Inhibit") return NucStateEnum.Inhibit;
            if (value as string == "On") return NucStateEnum.On;

            return NucStateEnum.Off;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((NucStateEnum)value == NucStateEnum.Inhibit)
                return "Inhibit";
            if ((NucStateEnum)value == NucStateEnum.On)
                return "On";

            return "Off";
        }
    }

    public class StringToScanLineProcessingEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Here the default is PeakPicking, not Off: null and any string other than "Off" or
            // "Average" give PeakPicking.
            if (value as string == "Off") return ScanLineProcessingEnum.Off;
            if (value as string == "Average") return ScanLineProcessingEnum.Average;

            return ScanLineProcessingEnum.PeakPicking;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((ScanLineProcessingEnum)value == ScanLineProcessingEnum.Off)
                return "Off";
            if ((ScanLineProcessingEnum)value == ScanLineProcessingEnum.Average)
                return "Average";

            // Every member other than Off and Average is written back as "PeakPicking", matching
            // Convert's default.
            return "PeakPicking";
        }
    }

    public class StringToTemperatureUnitsEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the exact string "C" gives C; null and anything else give F.
            if (value as string == "C") return TemperatureUnitsEnum.C;

            return TemperatureUnitsEnum.F;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((TemperatureUnitsEnum)value == TemperatureUnitsEnum.C)
                return "C";

            return "F";
        }

    }

    /// <summary>
    /// Turns a palette number 1 to 6 into a pack URI of a resource image in the DalneTec.UI.Wpf
    /// assembly.
    /// </summary>
    public class PaletteToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unmatched values such as "0" or "7" keep this default, the same path as palette 2.
            string s = "/DalneTec.UI.Wpf;component/Images/2.PNG";
            // value.ToString() throws on null, so the bound value must always be set.
            switch (value.ToString())
            {
                case "1":
                    s = "/DalneTec.UI.Wpf;component/Images/1.PNG";
                    break;
                case "2":
                    s = "/DalneTec.UI.Wpf;component/Images/2.PNG";
                    break;
                case "3":
                    s = "/DalneTec.UI.Wpf;component/Images/3.PNG";
                    break;
                case "4":
                    s = "/DalneTec.UI.Wpf;component/Images/4.PNG";
                    break;
                case "5":
                    s = "/DalneTec.UI.Wpf;component/Images/5.PNG";
                    break;
                case "6":
                    s = "/DalneTec.UI.Wpf;component/Images/6.PNG";
                    break;
            }
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Image paths cannot be converted back, so the binding must be one-way.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Turns a one-based palette number into a zero-based selected index and back.
    /// </summary>
    public class PaletteToSelectedIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int returnVal = 0;
            if (value != null)
            {
                // Convert.ToInt32 accepts an int or a numeric string, so "3" gives index 2. A
                // non-numeric string throws FormatException, while null skips this step and gives
                // index 0.
                returnVal = System.Convert.ToInt32(value);
                returnVal--;
            }

            return returnVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int; index 2 gives "3", and -1 for no selection gives "0".
            // The string result can be read by PaletteToImagePathConverter, which matches on
            // value.ToString().
            return ((int)value + 1).ToString();
        }
    }
}
