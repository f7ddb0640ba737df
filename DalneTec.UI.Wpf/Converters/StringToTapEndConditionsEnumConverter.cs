namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.Common.Enumerations;

/// <summary>
/// Class for converting string into TapEndConditions enum.
/// </summary>
public class StringToTapEndConditionsEnumConverter : IValueConverter
{
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A TapEndConditions.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only null gives Off; any text that is not a TapEndConditions member throws from
        // Enum.Parse.
        if (value != null)
        {
            return (TapEndConditions)Enum.Parse(typeof(TapEndConditions), value.ToString());
        }

        return TapEndConditions.Off;
    }

    /// <summary>
    /// Converts the Tap Ending Condition back to string.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A string representing the Tap Ending Condition.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Undefined numeric values come out as digits, which Enum.Parse in Convert still accepts.
        return ((TapEndConditions)value).ToString();
    }
}
