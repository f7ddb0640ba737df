/*
 * Lets a date-time spinner edit a TimeSpan. The span is added to a fixed base DateTime, and the
 * base is subtracted again on the way back.
 */
using System;
using System.Windows.Data;

namespace DalneTec.UI.Wpf.Converters
{
    internal class DateTimeSpinnerControlDefaultTimeConverter : IValueConverter
    {
        private DateTime defaultValue = new DateTime(2000, 1, 1, 0, 0, 0, 0);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime dateTime = defaultValue;
            if (value != null && value is TimeSpan)
            {
                // For example, a span of 1 h 30 min becomes the base plus 1 h 30 min. A null or
                // non-TimeSpan value gives the base itself.
                dateTime += (TimeSpan)value;
            }
            return dateTime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var timeSpan = new TimeSpan();

            // Null and any value at or before the base map to a zero TimeSpan, so negative spans
            // never come back.
            if (value != null && (DateTime)value > defaultValue)
            {
                timeSpan = ((DateTime)value) - defaultValue;
            }

            return timeSpan;
        }
    }
}
