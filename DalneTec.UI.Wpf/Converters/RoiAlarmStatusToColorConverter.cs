namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DalneTec.Common.Enumerations;

/// <summary>
/// Class for converting regions alarm status into fill color.
/// </summary>
public class RoiAlarmStatusToColorConverter : IMultiValueConverter
{
    /// <summary>
    /// Converter for alarm status.
    /// </summary>
    /// <param name="values">Values for conversion.</param>
    /// <param name="targetType">Target Type for conversion.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">culture for conversion.</param>
    /// <returns>Returns the fill color.</returns>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Stays null when either binding value is missing or unset, so the binding falls back to
        // its own default rather than a colour.
        SolidColorBrush returnColor = null;

        // Both bindings must have resolved; DependencyProperty.UnsetValue appears while a source
        // is still unavailable, and casting it to AlarmStatus would throw.
        if (values != null && values[0] != null && values[1] != null && values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
        {
            // A high alarm and its end-conditions counterpart share the same red fill.
            if ((AlarmStatus)values[0] == AlarmStatus.High || (AlarmStatus)values[0] == AlarmStatus.EndConditionsHigh)
            {
                returnColor = Brushes.Red;
            }
            else if ((AlarmStatus)values[0] == AlarmStatus.Low || (AlarmStatus)values[0] == AlarmStatus.EndConditionsLow)
            {
                returnColor = Brushes.Yellow;
            }
            else
            {
                // Any other status uses the region's own brush from the second binding; a brush
                // that is not a SolidColorBrush yields null here.
                returnColor = values[1] as SolidColorBrush;
            }
        }
        
        return returnColor;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
