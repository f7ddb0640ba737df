/*
 * Binding converter that ignores its input and returns a new blue SolidColorBrush on every call;
 * converting back to the source throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.Converters
{
    public class AssetManagerAlarmToColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new SolidColorBrush(Colors.Blue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
