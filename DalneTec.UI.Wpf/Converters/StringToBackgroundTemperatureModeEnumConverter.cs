namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.UI.Wpf.Enums;

/// <summary>
/// Class for converting string into BackgroundTemperatureModeEnum enum.
/// </summary>
public class StringToBackgroundTemperatureModeEnumConverter : IValueConverter
{
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A BackgroundTemperatureModeEnum.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The stored text differs from the enum names: "Comms" means Remote and "Internal" means
        // CameraTemperature. Null and unknown text give Off.
        return value as string == "Comms"
            ? BackgroundTemperatureModeEnum.Remote
            : value as string == "Internal"
                ? BackgroundTemperatureModeEnum.CameraTemperature
                : BackgroundTemperatureModeEnum.Off;
    }

    /// <summary>
    /// Converts the BackgroundTemperatureModeEnum back to string.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A string representing the BackgroundTemperatureMode.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // This must stay the exact inverse of Convert; renaming a string here without changing it
        // there breaks the round trip.
        return (BackgroundTemperatureModeEnum)value == BackgroundTemperatureModeEnum.Remote
            ? "Comms"
            : (BackgroundTemperatureModeEnum)value == BackgroundTemperatureModeEnum.CameraTemperature
                ? "Internal"
                : "Off";
    }
}
