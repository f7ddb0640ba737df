/*
 * Chooses the brush for a device LED from up to three bound values: an enable flag, a connection
 * status and an optional third flag. A disabled flag or a null entry gives one fixed brush.
 * Otherwise the status selects connected, connecting or any other state, and each of those has two
 * brushes, picked by the third flag. A new brush is created on every call.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.Converters
{
    public class DeviceEnableAndConStatusToLedColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least two values are required. The flag counts as off only when its text equals
            // "False".
            if (values == null || values[0] == null || values[1] == null ||
                values[0].ToString() == bool.FalseString)
            {
                return new SolidColorBrush(Color.FromRgb(195, 195, 195));
            }

            if (values[1].ToString() == "Connected")
            {
                // The third value is optional. When it is absent, null or "False", the first brush
                // of the pair is used, and any other text selects the second. The two branches
                // below follow the same rule.
                if (values.Length < 3 || values[2] == null ||
                  values[2].ToString() == bool.FalseString)
                {
                    return new SolidColorBrush(Color.FromRgb(14, 209, 69));
                }
                else
                {
                    return new SolidColorBrush(Color.FromRgb(162, 210, 176));
                }
            }
            else if (values[1].ToString() == "Connecting")
            {
                if (values.Length < 3 || values[2] == null ||
                  values[2].ToString() == bool.FalseString)
                {
                    return new SolidColorBrush(Color.FromRgb(255, 202, 24));
                }
                else
                {
                    return new SolidColorBrush(Color.FromRgb(255, 245, 202));
                }
            }

            // Any status other than "Connected" or "Connecting" reaches this pair.
            if (values.Length < 3 || values[2] == null ||
              values[2].ToString() == bool.FalseString)
            {
                return new SolidColorBrush(Color.FromRgb(236, 28, 36));
            }
            else
            {
                return new SolidColorBrush(Color.FromRgb(238, 186, 193));
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
