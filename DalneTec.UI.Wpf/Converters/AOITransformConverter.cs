/*
 * Binding converter that passes a value through as a Transform and back as a GeneralTransform; the
 * as casts give null, not an exception, for any other type.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.Converters
{
    public class AOITransformConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value as Transform;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value as GeneralTransform;
        }
    }
}
