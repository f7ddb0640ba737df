namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.Common;

/// <summary>
/// Converter to format/convert seconds into a timespan format.
/// </summary>
public class SecondsToTimeSpanConverter : IValueConverter
{
    public bool PrettyPrint { get; set; }
    
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">[Optional] parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>A time span, or its friendly text when pretty printing.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The value must be a boxed int; a long or double throws on this unboxing cast.
        TimeSpan ts = TimeSpan.FromSeconds((int)value);
        // When PrettyPrint is set the result is text rather than a TimeSpan, so the target must
        // accept a string.
        if (this.PrettyPrint)
        {
            return ts.AsFriendlyString();
        }

        return ts;
    }

    /// <summary>
    /// Converts the back.
    /// </summary>
    /// <param name="value">Input value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">Culture info required for formating.</param>
    /// <returns>The total seconds of the time span.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // TotalSeconds is a double, so the value sent back keeps fractions. For example, 90.5
        // seconds gives 90.5.
        return ((TimeSpan)value).TotalSeconds;
    }
}
