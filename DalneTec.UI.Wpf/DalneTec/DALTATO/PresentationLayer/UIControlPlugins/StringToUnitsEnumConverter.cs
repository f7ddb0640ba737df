/*
 * Converts between values held by bound properties and the forms a WPF view shows or edits, with
 * each class implementing IValueConverter on its own and sharing no state with the others. Unit
 * letters become UnitsEnum members, and stored short codes become LanguageEnum members or
 * localized command texts from DALTATOSystem5ControlStrings. Instrument, mode and camera values
 * become Visibility settings or a small query index. Two-way pairs give back from ConvertBack the
 * type their Convert accepts, boxed shorts for the short-based ones. Unmatched inputs usually give
 * null or a default, but unboxing casts and Enum.Parse throw when handed the wrong type or text.
 */
using DalneTec.UI.Wpf.Resources;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// Two-way mapping between the letters "C", "F" and "K" and the matching UnitsEnum members,
    /// with K as the fallback in both directions.
    /// </summary>
    public class StringToUnitsEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The comparison is exact and case-sensitive, so "c", null, a non-string value or any
            // other text falls through to K.
            if (value as string == "C") return UnitsEnum.C;
            if (value as string == "F") return UnitsEnum.F;
            return UnitsEnum.K;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a value that is not a UnitsEnum makes this unboxing cast throw. Any member
            // other than C and F, K included, yields "K", so an unknown letter that Convert turned
            // into K comes back as "K".
            if ((UnitsEnum)value == UnitsEnum.C)
            {
                return "C";
            }
            else if ((UnitsEnum)value == UnitsEnum.F)
            {
                return "F";
            }
            return "K";
        }
    }

    /// <summary>
    /// Maps stored short codes 0 to 12 to LanguageEnum members in a fixed order, and ConvertBack
    /// reverses the same table.
    /// </summary>
    public class ShortToLanguageEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed short: a boxed int throws here even when its number lies
            // in range. For example, 3 returns German and 12 returns Polish.
            switch ((short)value)
            {
                case 0:
                    return LanguageEnum.Unspecified;
                case 1:
                    return LanguageEnum.EnglishUK;
                case 2:
                    return LanguageEnum.EnglishUS;
                case 3:
                    return LanguageEnum.German;
                case 4:
                    return LanguageEnum.French;
                case 5:
                    return LanguageEnum.Italian;
                case 6:
                    return LanguageEnum.Spanish;
                case 7:
                    return LanguageEnum.BrazilianPortuguese;
                case 8:
                    return LanguageEnum.Japanese;
                case 9:
                    return LanguageEnum.MandarinChinese;
                case 10:
                    return LanguageEnum.SKorean;
                case 11:
                    return LanguageEnum.Russian;
                case 12:
                    return LanguageEnum.Polish;
        
            }

            // Reached for any short below 0 or above 12, which gives no language rather than
            // Unspecified.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws when the value is not a LanguageEnum. A member outside 0 to 12
            // returns null. The result is a boxed short, like the one Convert accepts.
            switch ((LanguageEnum)value)
            {
                case LanguageEnum.Unspecified:
                    return (short)0;
                case LanguageEnum.EnglishUK:
                    return (short)1;
                case LanguageEnum.EnglishUS:
                    return (short)2;
                case LanguageEnum.German:
                    return (short)3;
                case LanguageEnum.French:
                    return (short)4;
                case LanguageEnum.Italian:
                    return (short)5;
                case LanguageEnum.Spanish:
                    return (short)6;
                case LanguageEnum.BrazilianPortuguese:
                    return (short)7;
                case LanguageEnum.Japanese:
                    return (short)8;
                case LanguageEnum.MandarinChinese:
                    return (short)9;
                case LanguageEnum.SKorean:
                    return (short)10;
                case LanguageEnum.Russian:
                    return (short)11;
                case LanguageEnum.Polish:
                    return (short)12;
            
            }

            return null;
        }
    }

    /// <summary>
    /// Turns short codes 0 to 7 into the localized command texts in the order NotUsed,
    /// SampleAndHold, ResetPeakPicker, LED, MaEmissivity, MaNonGrayness, MaBackground, Scan, and
    /// parses those texts back.
    /// </summary>
    public class ShortToCommandInConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Requires a boxed short. For example, 2 gives the ResetPeakPicker text and 8 or -1
            // falls through to null.
            switch ((short)value)
            {
                case 0:
                    return DALTATOSystem5ControlStrings.CommandInEnum_NotUsed;
                case 1:
                    return DALTATOSystem5ControlStrings.CommandInEnum_SampleAndHold;
                case 2:
                    return DALTATOSystem5ControlStrings.CommandInEnum_ResetPeakPicker;
                case 3:
                    return DALTATOSystem5ControlStrings.CommandInEnum_LED;
                case 4:
                    return DALTATOSystem5ControlStrings.CommandInEnum_MaEmissivity;
                case 5:
                    return DALTATOSystem5ControlStrings.CommandInEnum_MaNonGrayness;
                case 6:
                    return DALTATOSystem5ControlStrings.CommandInEnum_MaBackground;
                case 7:
                    return DALTATOSystem5ControlStrings.CommandInEnum_Scan;
            }

            return null;
        }

        /// <summary>
        /// Returns a boxed short, like the one Convert accepts.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value skips every test and returns null.
            if (value != null)
            {
                // Tests run in code order and the first equal text wins, so if two resource texts
                // were identical both would map back to the lower code. Text matching no resource
                // entry returns null.
                if (value as string == DALTATOSystem5ControlStrings.CommandInEnum_NotUsed) return (short)0;
                if (value as string == DALTATOSystem5ControlStrings.CommandInEnum_SampleAndHold) return (short)1;
                if (value as string == DALTATOSystem5ControlStrings.CommandInEnum_ResetPeakPicker) return (short)2;
                if (value as string == DALTATOSystem5ControlStrings.CommandInEnum_LED) return (short)3;
                if (value as string == DALTATOSystem5ControlStrings.CommandInEnum_MaEmissivity) return (short)4;
                if (value as string == DALTATOSystem5ControlStrings.CommandInEnum_MaNonGrayness) return (short)5;
                if (value as string == DALTATOSystem5ControlStrings.CommandInEnum_MaBackground) return (short)6;
                if (value as string == DALTATOSystem5ControlStrings.CommandInEnum_Scan) return (short)7;
            }

            return null;
        }
    }
    
    /// <summary>
    /// Same scheme as the CommandIn converter, but over nine codes 0 to 8, from Alarms to Scan,
    /// using the CommandOut resource texts.
    /// </summary>
    public class ShortToCommandOutConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Requires a boxed short. For example, 5 gives the MaT1 text and 9 gives null.
            switch ((short)value)
            {
                case 0:
                    return DALTATOSystem5ControlStrings.CommandOutEnum_Alarms;
                case 1:
                    return DALTATOSystem5ControlStrings.CommandOutEnum_Watchdog;
                case 2:
                    return DALTATOSystem5ControlStrings.CommandOutEnum_MaSignalPercentage;
                case 3:
                    return DALTATOSystem5ControlStrings.CommandOutEnum_MaEmissivity1;
                case 4:
                    return DALTATOSystem5ControlStrings.CommandOutEnum_MaEmissivity2;
                case 5:
                    return DALTATOSystem5ControlStrings.CommandOutEnum_MaT1;
                case 6:
                    return DALTATOSystem5ControlStrings.CommandOutEnum_MaT2;
                case 7:
                    return DALTATOSystem5ControlStrings.CommandOutEnum_MaTInstrument;
                case 8:
                    return DALTATOSystem5ControlStrings.CommandOutEnum_Scan;
            }

            return null;
        }

        /// <summary>
        /// Returns a boxed short, like the one Convert accepts.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // First match wins, as in the CommandIn converter; a non-string value becomes null
                // through the as cast and returns null unless a resource text equals null.
                if (value as string == DALTATOSystem5ControlStrings.CommandOutEnum_Alarms) return (short)0;
                if (value as string == DALTATOSystem5ControlStrings.CommandOutEnum_Watchdog) return (short)1;
                if (value as string == DALTATOSystem5ControlStrings.CommandOutEnum_MaSignalPercentage) return (short)2;
                if (value as string == DALTATOSystem5ControlStrings.CommandOutEnum_MaEmissivity1) return (short)3;
                if (value as string == DALTATOSystem5ControlStrings.CommandOutEnum_MaEmissivity2) return (short)4;
                if (value as string == DALTATOSystem5ControlStrings.CommandOutEnum_MaT1) return (short)5;
                if (value as string == DALTATOSystem5ControlStrings.CommandOutEnum_MaT2) return (short)6;
                if (value as string == DALTATOSystem5ControlStrings.CommandOutEnum_MaTInstrument) return (short)7;
                if (value as string == DALTATOSystem5ControlStrings.CommandOutEnum_Scan) return (short)8;
            }

            return null;
        }
    }

    /// <summary>
    /// Decides whether the field for one emissivity kind is shown for a given spot instrument. The
    /// bound value names the instrument and the converter parameter names the kind: "E1", "E2", or
    /// any other text for a third kind.
    /// </summary>
    public class InstrumentTypeAndEmissivityValueToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays Collapsed when value or parameter is null and for any instrument without a
            // case below.
            System.Windows.Visibility visible = System.Windows.Visibility.Collapsed;
            if (value != null && parameter != null)
            {
                // Enum.Parse is case-sensitive and takes either a member name or a number; text
                // that is neither throws ArgumentException. A number with no matching member
                // parses but reaches no case.
                Common.SpotInstruments instrument = (Common.SpotInstruments)Enum.Parse(typeof(Common.SpotInstruments), value.ToString());
                // Compared case-sensitively, so "e1" counts as the third kind rather than E1.
                string emissivityType = parameter.ToString();

                // Instrument075, 15, 25 and 60 show only E1; Instrument85, 95 and 35 show only the
                // third kind; Instrument160, 260, 5C and 7C show E1 and E2; Instrument135 and 235
                // show E1 and the third kind.
                switch (instrument)
                {
                    case Common.SpotInstruments.Instrument075:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case Common.SpotInstruments.Instrument15:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case Common.SpotInstruments.Instrument25:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case Common.SpotInstruments.Instrument85:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        break;
                    case Common.SpotInstruments.Instrument95:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        break;
                    case Common.SpotInstruments.Instrument35:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        break;
                    case Common.SpotInstruments.Instrument60:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case Common.SpotInstruments.Instrument160:
                    // Instrument160 and Instrument260 share one rule: E1 and E2 visible, anything
                    // else collapsed.
                    case Common.SpotInstruments.Instrument260:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    // Instrument135 and Instrument235 share one rule: E2 is the only kind hidden.
                    case Common.SpotInstruments.Instrument135:
                    case Common.SpotInstruments.Instrument235:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        break;
                    case Common.SpotInstruments.Instrument5C:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case Common.SpotInstruments.Instrument7C:
                        if (emissivityType == "E1")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else if (emissivityType == "E2")
                        {
                            visible = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            visible = System.Windows.Visibility.Collapsed;
                        }
                        break;
                }
            }

            return visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding that writes back through this converter throws.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shows a feature according to a short mode value split at 6, with IsReversed choosing which
    /// side counts as visible.
    /// </summary>
    public class IntrumentModeAppsToFeatureVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// When false, codes above 6 are visible; when true, codes 6 and below are visible.
        /// </summary>
        public bool IsReversed { get; set;}

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Visibility visibilityStatus = System.Windows.Visibility.Collapsed;

            // A null value stays Collapsed in both modes, so IsReversed does not make null
            // visible.
            if (value != null)
            {
                if (IsReversed)
                {
                    // The value must be a boxed short or the cast throws. For example, 6 is
                    // Visible here but Collapsed in normal mode, and 7 is the reverse.
                    if ((short)value <= 6)
                    {
                        visibilityStatus = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    if ((short)value > 6)
                    {
                        visibilityStatus = System.Windows.Visibility.Visible;
                    }
                }
            }

            return visibilityStatus;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shows a feature only for camera types listed in CameraTypeCombination, a comma-separated
    /// list of Common.Cameras names that defaults to CAM320 alone.
    /// </summary>
    public class CameraTypeToFeatureVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Split form of CameraTypeCombination that Convert searches; the constructor and the
        /// setter keep it in step with the string.
        /// </summary>
        string[] _cameraTypes;

        string _cameraTypeCombination = Common.Cameras.CAM320.ToString();
        public string CameraTypeCombination
        {
            get { return _cameraTypeCombination; }
            set
            {
                _cameraTypeCombination = value;
                // Pieces are not trimmed, so "CAM320, CAM120" yields " CAM120", which never equals
                // "CAM120"; write the list without spaces.
                _cameraTypes = _cameraTypeCombination.Split(',');
            }
        }

        public CameraTypeToFeatureVisibilityConverter()
        {
            // Matches the field's CAM320 default so the getter and the search array agree before
            // the setter is ever used.
            _cameraTypes = new string[] { Common.Cameras.CAM320.ToString() };
        }
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be non-null, since its ToString is called; the match is an exact,
            // case-sensitive comparison with each listed name.
            if (Array.Exists(_cameraTypes, s => s.Equals(value.ToString())))
            {
                return System.Windows.Visibility.Visible;
            }

            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Maps a camera type to a query index, CAM320 to 1, CAM120 to 2, CAM464 to 3 and anything else
    /// to 0, and casts an int back to Common.Cameras.
    /// </summary>
    public class CameraTypeToSelectedQueryCameraTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays 0 for null and for any camera other than the three checked below.
            int selectedQueryCameraType = 0;
            if(value != null)
            {
                Common.Cameras camType;
                // The result of TryParse is not checked; on failure camType holds the enum's zero
                // value and goes through the same tests, so the result then depends on which
                // member that value is.
                Enum.TryParse(value.ToString(), out camType);
                if (camType ==  Common.Cameras.CAM320)
                {
                    selectedQueryCameraType = 1;
                }
                else if (camType == Common.Cameras.CAM120)
                {
                    selectedQueryCameraType = 2;
                }
                else if (camType == Common.Cameras.CAM464)
                {
                    selectedQueryCameraType = 3;
                }
            }

            return selectedQueryCameraType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value returns NotConnected.
            Common.Cameras retVal = Common.Cameras.NotConnected;
            if(value != null)
            {
                // The value must be a boxed int, as a boxed short throws, and it is read as the
                // enum's own underlying number with no table lookup, unlike the 1 to 3 numbering
                // Convert produces.
                retVal = (Common.Cameras)(int)value;
            }
            return retVal;
        }
    }
}
