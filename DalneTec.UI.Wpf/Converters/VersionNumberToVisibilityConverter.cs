/*
 * Shows an element when the bound value, read as a number, is at least MinimumVersionNumber, and
 * collapses it otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalneTec.UI.Wpf.Converters
{
    public class VersionNumberToVisibilityConverter : IValueConverter
    {
        public double MinimumVersionNumber { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double versionNumber = 0;
            if (value != null)
            {
                // Parsing uses the current thread culture, not the culture argument. Null or
                // unparsable text leaves 0, which is visible only when the minimum is 0 or below.
                // For example, "2.5" against a minimum of 2 is visible.
                double.TryParse(value.ToString(), out versionNumber);
            }
            if (versionNumber >= MinimumVersionNumber)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
            
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
