namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Turns a camera type into the path of its device icon among the assembly's images, e.g. NIR gives
/// "/DalneTec.UI.Wpf;component/Images/NIR.png".
/// </summary>
public class DeviceTypeToImageSourceConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return $"/DalneTec.UI.Wpf;component/Images/{value}.png";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
