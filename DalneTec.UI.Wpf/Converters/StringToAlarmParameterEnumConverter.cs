namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.Common.Enumerations;

/// <summary>
/// Class for converting string into AlarmParameter enum.
/// </summary>
public class StringToAlarmParameterEnumConverter : IValueConverter
{
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>An AlarmParameter.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Matching is exact and case-sensitive, so "min" or " Min" do not match.
        if (value != null)
        {
            if (value.ToString() == "Min")
            {
                return AlarmParameter.Min;
            }

            if (value.ToString() == "Mean")
            {
                return AlarmParameter.Mean;
            }
        }

        // Null and any string other than "Min" or "Mean" map to Max, so unknown text is never
        // rejected.
        return AlarmParameter.Max;
    }

    /// <summary>
    /// Converts the AlarmParameter back to string.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A string representing the AlarmParameter.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if ((AlarmParameter)value == AlarmParameter.Min)
        {
            return "Min";
        }

        if ((AlarmParameter)value == AlarmParameter.Mean)
        {
            return "Mean";
        }

        // Everything that is neither Min nor Mean is written as "Max", which keeps the round trip
        // with Convert consistent.
        return "Max";
    }
}
