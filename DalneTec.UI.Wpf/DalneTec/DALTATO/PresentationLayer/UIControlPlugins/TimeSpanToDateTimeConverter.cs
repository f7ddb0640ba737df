using System;
using System.Globalization;
using System.Windows.Data;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// The class that converts between the TimeSpan datatype to the DateTime datatype.
    /// </summary>
    /// <seealso cref="DateTimeSpinnerControlDefaultTimeConverter"/>
    /// <seealso cref="DateTimeSpinnerControlDisableConverter"/>
    internal class TimeSpanToDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// The default Date to be applied when nothing is passed by the user.
        /// </summary>
        private DateTime defaultValue = new DateTime(2000, 1, 1, 0, 0, 0, 0);

        /// <summary>
        /// The Convert method for the TimeSpanToDateTimeConverter class.
        /// </summary>
        /// <param name="value">The object to convert.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The converted value. Converted object type must be the same as the val type.</returns>
        /// <seealso cref="DateTimeSpinnerControlDefaultTimeConverter.Convert"/>
        /// <seealso cref="DateTimeSpinnerControlDisableConverter.Convert"/>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The span is shown as an offset from the fixed base value, e.g. 8 h 15 min shows as
            // the base day at 08:15.
            DateTime val = defaultValue;
            if ((value != null) && (value is TimeSpan))
            {
                // A negative span gives a time before the base. ConvertBack maps it back to zero.
                val = val + ((TimeSpan)value);
            }

            return val;
        }

        /// <summary>
        /// The ConvertBack method for the TimeSpanToDateTimeConverter class.
        /// </summary>
        /// <param name="value">The object to convert.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The converted value. Converted object type must be the same as the val type.</returns>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
           TimeSpan val = default(TimeSpan);
            // The cast throws if the value is not a DateTime. Values at or before the base give
            // TimeSpan.Zero.
            if ((value != null) && ((DateTime)value > defaultValue))
            {
                // For example, the base plus 1 day and 06:00 gives the span 1.06:00:00.
                val = ((DateTime)value) - this.defaultValue;
            }

            return val;
        }
    }
}
