/*
 * WPF converter that shows an enum value by the Description of its
 * LocalizableDescriptionAttribute, falling back to the value's name.
 */
using System;
using System.Reflection;
using System.Windows.Data;

namespace DalneTec.Common.Localization
{
    [ValueConversion(typeof(Object), typeof(String))]
    public class EnumToFriendlyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // Looks up the field named by ToString. A combined flags value such as "A, B"
                // finds no field and yields an empty string.
                var fi = value.GetType().GetField(value.ToString());
                if (fi != null)
                {
                    var attributes =
                        (LocalizableDescriptionAttribute[])
                            fi.GetCustomAttributes(typeof(LocalizableDescriptionAttribute), false);

                    if ((attributes.Length == 0) || (string.IsNullOrEmpty(attributes[0].Description)))
                    {
                        return value.ToString();
                    }
                    return attributes[0].Description;
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding through this converter is one-way; converting back always throws.
            throw new Exception("Cant convert back");
        }
    }
}
