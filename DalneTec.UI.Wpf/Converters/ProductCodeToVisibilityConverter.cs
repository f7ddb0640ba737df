/*
 * Binding converter that collapses an element for the AssetManagerClient product code and shows it
 * for every other input, including null and values that are not a ProductCode; converting back
 * throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using DalneTec.Common.Licensing;

namespace DalneTec.UI.Wpf.Converters
{
    public class ProductCodeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is ProductCode product && product == ProductCode.AssetManagerClient)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
