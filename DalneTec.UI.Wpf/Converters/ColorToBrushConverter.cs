/*
 * Converts between Color and SolidColorBrush in either direction, and IsReversed swaps which side
 * is the source and which is the target.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.Converters
{
    public class ColorToBrushConverter : IValueConverter
    {
        public bool IsReversed { get; set; }

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (IsReversed)
            {
                // Anything that is not a brush, null included, is passed through unchanged.
                if (!(value is SolidColorBrush)) return value;
                return ((SolidColorBrush)value).Color;
            }

            // The nullable cast gives null for anything but a boxed Color, so non-colors are
            // returned as they are.
            if (!(value as Color?).HasValue) return value;
            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (IsReversed)
            {
                // Here value must be a Color, because it is cast without a type check.
                return new SolidColorBrush((Color)value);
            }

            if (!(value is SolidColorBrush)) return value;
            return ((SolidColorBrush)value).Color;
        }
    }

}
