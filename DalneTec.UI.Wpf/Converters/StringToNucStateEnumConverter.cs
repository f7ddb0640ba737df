namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.UI.Wpf.Enums;

/// <summary>
/// Class for converting string into NucStateEnum enum.
/// </summary>
public class StringToNucStateEnumConverter : IValueConverter
{
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A NucStateEnum.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // "Inhibit" is checked before "On". Null and unknown text both fall back to Off.
        return value as string == "Inhibit" 
            ? NucStateEnum.Inhibit 
            : value as string == "On" 
                ? NucStateEnum.On 
                : NucStateEnum.Off;
    }

    /// <summary>
    /// Converts the NucStateEnum back to string.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A string representing the NucState.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Values other than Inhibit and On are written as "Off".
        return (NucStateEnum)value == NucStateEnum.Inhibit 
            ? "Inhibit" 
            : (NucStateEnum)value == NucStateEnum.On 
                ? "On" 
                : "Off";
    }
}
