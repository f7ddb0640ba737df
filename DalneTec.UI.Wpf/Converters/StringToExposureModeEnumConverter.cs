namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.UI.Wpf.Enums;

/// <summary>
/// Class for converting string into ExposureModeEnum enum.
/// </summary>
public class StringToExposureModeEnumConverter : IValueConverter
{
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A ExposureModeEnum.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // ToString lets non-string values match too; null and anything other than "Auto" give
        // Manual.
        return value != null && value.ToString() == "Auto" 
            ? ExposureModeEnum.Auto 
            : ExposureModeEnum.Manual;
    }

    /// <summary>
    /// Converts the ExposureModeEnum back to string.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A string representing the ExposureMode.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // This compares the underlying number with 0 instead of naming a member, so it depends on
        // Auto keeping the value 0.
        return (int)(ExposureModeEnum)value == 0 
            ? "Auto" 
            : "Manual";
    }
}
