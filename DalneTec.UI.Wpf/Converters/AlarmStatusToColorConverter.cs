/*
 * Maps an AlarmStatus value to display values for WPF bindings. One converter picks a brush colour
 * and the other returns 1, -1 or 0. Both work one way only, and ConvertBack throws
 * NotSupportedException.
 */
using DalneTec.Common.Enumerations;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.Converters
{
    public class AlarmStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Active and UnacknowledgedActive both give red, so acknowledging an active alarm does
            // not change its colour; both cleared states give yellow.
            if (((AlarmStatus)value == AlarmStatus.Active) || ((AlarmStatus)value == AlarmStatus.UnacknowledgedActive))
                return System.Windows.Media.Brushes.Red;

            else if (((AlarmStatus)value == AlarmStatus.Cleared) || ((AlarmStatus)value == AlarmStatus.UnacknowledgedCleared))
                return System.Windows.Media.Brushes.Yellow;

            // Any other status falls through to light green.
            return System.Windows.Media.Brushes.LightGreen;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class AlarmStatusToScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields 0, Active or Cleared yield 1, and every other status yields -1,
            // including the two unacknowledged states.
            if (value == null)
                return 0;

            if (((AlarmStatus)value == AlarmStatus.Active) || ((AlarmStatus)value == AlarmStatus.Cleared))
                return 1;

            else return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
