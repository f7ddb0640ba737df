using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalneTec.UI.Wpf.Converters
{
    /// <summary>
    /// Shows an element for true and collapses it for false. With IsReversed set, false shows it
    /// and true collapses it.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public bool IsReversed { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is true) != IsReversed ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
