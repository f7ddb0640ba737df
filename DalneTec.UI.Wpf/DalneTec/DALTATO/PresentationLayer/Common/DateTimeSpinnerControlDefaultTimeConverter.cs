using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.DALTATO.PresentationLayer.UIControlPlugins;

namespace DalneTec.DALTATO.PresentationLayer.Common
{
	/// <summary>
	/// The class that performs the conversion between data types in a DateTimeSpinnerControl.
	/// </summary>
	/// <seealso cref="DateTimeSpinnerControlDisableConverter"/>
	/// <seealso cref="TimeSpanToDateTimeConverter"/>
	internal class DateTimeSpinnerControlDefaultTimeConverter : IValueConverter
	{
		/// <summary>
		/// The default Date/time to be applied when nothing is passed by the user.
		/// </summary>
		private DateTime defaultValue = new DateTime(2000, 1, 1, 0, 0, 0, 0);

	    /// <summary>
	    /// The Convert method for the DateTimeSpinnerControlDefaultTimeConverter class.
	    /// </summary>
	    /// <param name="value">The object to convert.</param>
	    /// <param name="targetType">The type to convert to.</param>
	    /// <param name="parameter">The converter parameter to use.</param>
	    /// <param name="culture">The culture to use in the converter.</param>
	    /// <returns>The converted value. Converted object type must be the same as the val type.</returns>
		/// <seealso cref="DateTimeSpinnerControlDisableConverter.Convert"/>
		/// <seealso cref="TimeSpanToDateTimeConverter.Convert"/>
		public object Convert(object value, Type targetType, object parameter,
			CultureInfo culture)
		{
			// The span is shown as an offset from the fixed base value, e.g. 1 h 30 min shows as
			// the base day at 01:30, and 26 h rolls into the next day.
			DateTime val = defaultValue;
			if ((value != null) && (value is TimeSpan))
			{
				// A negative span gives a time before the base. ConvertBack does not return it.
				val = val + ((TimeSpan) value);
			}

			return val;
		}

		/// <summary>
		/// The ConvertBack method for the DateTimeSpinnerControlDefaultTimeConverter class.
		/// </summary>
		/// <param name="value">The object to convert.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>The converted value. Converted object type must be the same as the val type.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			TimeSpan val = default(TimeSpan);
			// The cast throws if the value is not a DateTime. Values at or before the base give a
			// zero span.
			if ((value != null) && ((DateTime) value > defaultValue))
			{
				// For example, the base plus 2 days and 03:00 gives the span 2.03:00:00.
				val = ((DateTime) value) - this.defaultValue;
			}

			return val;
		}
	}
}
