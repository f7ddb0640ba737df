/*
 * Shows an element when a short mode number is above 6. With IsReversed set, it shows when the
 * number is 6 or below instead. A null value always collapses.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalneTec.UI.Wpf.Converters
{
    public class IntrumentModeAppsToFeatureVisibilityConverter : IValueConverter
    {
        public bool IsReversed { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            if(value != null)
            {
                if (IsReversed)
                {
                    // The value is unboxed straight to short, so the binding must supply a boxed
                    // short; a boxed int would not unbox. For example, 7 is shown in normal mode,
                    // and 6 is shown only when reversed.
                    if ((short)value <= 6)
                    {
                        visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // The two modes split at the same boundary, so every non-null value is visible
                    // in exactly one of them.
                    if ((short)value > 6)
                    {
                        visibility = Visibility.Visible;
                    }
                }
            }     
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
