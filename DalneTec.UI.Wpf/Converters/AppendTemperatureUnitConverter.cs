namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Appends the unit of the display temperature units to the value, e.g. "1200" gives "1200°C".
/// </summary>
public class AppendTemperatureUnitConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        $"{value}{MetricToDisplayUnitConverter.Unit(DisplayDataType.Temperature)}";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
