/*
 * Produces an enabled flag that is false only when the bound value's text is exactly "CachedTag".
 * Anything else gives true, including null, and only one-way conversion is supported.
 */
using System;
using System.Windows.Data;

namespace DalneTec.UI.Wpf.Converters
{
    internal class DateTimeSpinnerControlDisableConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var isChecked = true;
            if (value != null && value.ToString() == "CachedTag")
            {
                isChecked = false;
            }

            return isChecked;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
