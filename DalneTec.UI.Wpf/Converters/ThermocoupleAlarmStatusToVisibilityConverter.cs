namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DalneTec.Common.Enumerations;

/// <summary>
/// Thermocouple Alarm Status To Visibility Converter.
/// </summary>
public class ThermocoupleAlarmStatusToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Gets or sets a value indicating whether there should be no alarm is true or false scenario.
    /// </summary>
    public bool IsInverted { get; set; }

    /// <summary>
    /// Alarm status to visibility converter.
    /// </summary>
    /// <param name="value">Alarmstatus value.</param>
    /// <param name="targetType">Target type.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">culture.</param>
    /// <returns>Visibility.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null status leaves the element visible in both modes.
        Visibility rt = Visibility.Visible;
        if (value != null)
        {
            // The value must be a boxed int or a boxed AlarmStatus, because unboxing to int
            // accepts either while the enum stays int-based.
            int alarmStatus = (int)value;
            // In inverted mode only Ok shows the element; every other status, including end
            // conditions, hides it.
            if (this.IsInverted)
            {
                if (alarmStatus == (int)AlarmStatus.Ok)
                {
                    rt = Visibility.Visible;
                }
                else
                {
                    rt = Visibility.Collapsed;
                }
            }
            else
            {
                // In normal mode only High and Low show the element; the end-condition states are
                // hidden.
                if (alarmStatus == (int)AlarmStatus.High || alarmStatus == (int)AlarmStatus.Low)
                {
                    rt = Visibility.Visible;
                }
                else
                {
                    rt = Visibility.Collapsed;
                }
            }
        }

        return rt;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
