using System;
using System.Globalization;
using System.Windows.Data;
using DalneTec.DALTATO.PresentationLayer.UIControlPlugins;

namespace DalneTec.DALTATO.PresentationLayer.Common
{
	/// <summary>
	/// The class that performs the conversion between data types in a DateTimeSpinnerControl.
	/// </summary>
	/// <seealso cref="DateTimeSpinnerControlDefaultTimeConverter"/>
	/// <seealso cref="TimeSpanToDateTimeConverter"/>
	internal class DateTimeSpinnerControlDisableConverter : IValueConverter
	{
	    /// <summary>
	    /// The Convert method for the DateTimeSpinnerControlDisableConverter class.
	    /// If the value sent is "CachedTag", returns false.
	    /// In ANY other case, including null, returns true.
	    /// Specifically used to prevent/allow the Editing process in the DateTimeSpinnerControlPlugin.
	    /// </summary>
	    /// <param name="value">The object to convert.</param>
	    /// <param name="targetType">The type to convert to.</param>
	    /// <param name="parameter">The converter parameter to use.</param>
	    /// <param name="culture">The culture to use in the converter.</param>
	    /// <returns>The converted value. Converted object type must be the same as the val type.</returns>
		/// <seealso cref="DateTimeSpinnerControlDefaultTimeConverter.Convert"/>
		/// <seealso cref="TimeSpanToDateTimeConverter.Convert"/>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
		    // Starts as true so that null and every value other than the one below give true.
		    bool disable = true;
		    if (value != null)
		    {
                // Compares the ToString() text, ordinal and case-sensitive. Any object whose text
                // is exactly "CachedTag" gives false, for example an enum member of that name.
                if (value.ToString() == "CachedTag")
		        {
		            disable = false;
		        }
        }

			return disable;
		}

		/// <summary>
		/// The ConvertBack method for the DateTimeSpinnerControlDisableConverter class.
		/// Only used in CAL, therefore not yet implemented.
		/// </summary>
		/// <param name="value">The object to convert.</param>
		/// <param name="targetTypes"></param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>The converted value. Converted object type must be the same as the val type.</returns>
		public object ConvertBack(object value, Type targetTypes, object parameter,
			CultureInfo culture)
		{
			// Throws, so this converter only suits OneWay bindings.
			throw new NotImplementedException();
		}
	}
}
