/*
 * Binding converter that gives true when the text of an enum value equals the text of the
 * converter parameter; a null value gives null, and the parameter must be supplied.
 */
using System;
using System.Windows.Data;

namespace DalneTec.UI.Wpf.Converters
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value?.ToString().Equals(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // When an option is unchecked, Binding.DoNothing leaves the source alone, so it keeps
            // the value that the newly checked option wrote.
            if (value == null || !value.Equals(true))
                return Binding.DoNothing;
            return parameter;
        }
    }
}
