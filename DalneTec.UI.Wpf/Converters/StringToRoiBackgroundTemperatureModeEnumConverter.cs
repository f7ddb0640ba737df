namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.Common.Enumerations;

/// <summary>
/// Class for converting string into RoiBackgroundMode enum.
/// </summary>
public class StringToRoiBackgroundTemperatureModeEnumConverter : IValueConverter
{
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A RoiBackgroundTemperatureModeEnum.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only null gets the Follow default; text that names no RoiBackgroundMode member makes
        // Enum.Parse throw.
        if (value != null)
        {
            // Enum.Parse here is case-sensitive and also accepts numeric text, so "1" parses to
            // whichever member has that value.
            return (RoiBackgroundMode)Enum.Parse(typeof(RoiBackgroundMode), value.ToString());
        }

        return RoiBackgroundMode.Follow;
    }

    /// <summary>
    /// Converts the RoiBackgroundTemperatureModeEnum back to string.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A string representing the Roi Background.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // This writes the member name, and Convert parses that name back, so renaming a member
        // changes the stored text.
        return ((RoiBackgroundMode)value).ToString();
    }
}
