namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Resources;
using DalneTec.Common.Settings;

/// <summary>
/// Appends the unit of the display temperature units to the value, e.g. "1200" gives "1200°C".
/// </summary>
public class AppendTemperatureUnitConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string unit = ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings.TemperatureUnits switch
        {
            TemperatureUnits.F => CommonStrings.TemperatureUnits_Fahrenheit,
            TemperatureUnits.K => CommonStrings.TemperatureUnits_Kelvin,
            _ => CommonStrings.TemperatureUnits_Celsius
        };
        return $"{value}{unit}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
