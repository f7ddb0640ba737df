namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.Common.Enumerations;

/// <summary>
/// Class for converting string into RoiEmissivityMode enum.
/// </summary>
public class StringToRoiEmissivityModeEnumConverter : IValueConverter
{
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A RoiEmissivityModeEnum.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only null gets the Enhanced default; unknown text makes Enum.Parse throw rather than
        // falling back.
        if (value != null)
        {
            // Numeric text is accepted too, and a number with no matching member still gives a
            // value instead of throwing.
            return (RoiEmissivityMode)Enum.Parse(typeof(RoiEmissivityMode), value.ToString());
        }

        return RoiEmissivityMode.Enhanced;
    }

    /// <summary>
    /// Converts the RoiEmissivityModeEnum back to string.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A string representing the Roi Emissivity Mode.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The text is the member name, so it must stay parseable by Convert for the round trip to
        // work.
        return ((RoiEmissivityMode)value).ToString();
    }
}
