namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.UI.Wpf.Enums;

/// <summary>
/// Class for converting string into BarrelDistortionEnum enum.
/// </summary>
public class StringToBarrelDistortionEnumConverter : IValueConverter
{
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A BarrelDistortionEnum.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only the exact text "On" turns this on; null or any other text, including "on", gives
        // Off.
        return value as string == "On"
            ? BarrelDistortionEnum.On
            : BarrelDistortionEnum.Off;
    }

    /// <summary>
    /// Converts the BarrelDistortionEnum back to string.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A string representing the BarrelDistortion.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value other than On is written as "Off".
        return (BarrelDistortionEnum)value == BarrelDistortionEnum.On
            ? "On"
            : "Off";
    }
}
