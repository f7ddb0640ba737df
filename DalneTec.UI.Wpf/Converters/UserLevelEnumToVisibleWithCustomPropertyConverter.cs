namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DalneTec.Common.Enumerations;

/// <summary>
/// Converter class for user login through light box in crown settings to make it visible/hidden.
/// </summary>
public class UserLevelEnumToVisibleWithCustomPropertyConverter : IMultiValueConverter
{
    /// <summary>
    /// Chooses which role sees the element: normally every role except Default, and only Default
    /// when reversed.
    /// </summary>
    private bool _isReversed;

    /// <summary>
    /// Gets or sets a value indicating whether gets or set the rule for visibility.
    /// </summary>
    public bool IsReversed
    {
        get
        {
            return this._isReversed;
        }

        set
        {
            this._isReversed = value;
        }
    }

    /// <summary>
    /// Convert Method. Based on login access convert to hide/unhide.
    /// </summary>
    /// <param name="values">values.</param>
    /// <param name="targetType">targetType.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">culturee.</param>
    /// <returns>Return visibility.</returns>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // A false flag in the first binding hides the element whatever the role; a null or unset
        // flag is ignored, and the role check runs instead.
        if ((values[0] != null && values[0] != DependencyProperty.UnsetValue) &&
            ((bool)values[0] == false))
        {
            return Visibility.Collapsed;
        }

        // values[1] must not be null, because ToString is called on it directly. Text that parses
        // to no UserRole leaves the element visible.
        if (Enum.TryParse(values[1].ToString(), out UserRole userLevel))
        {
            if (this.IsReversed)
            {
                if (userLevel == UserRole.Default)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }

            // In normal mode Default is the one role that is hidden; every other parsed role is
            // shown.
            if (userLevel == UserRole.Default)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        // Unparseable roles end up visible in both modes, including reversed mode.
        return Visibility.Visible;
    }

    /// <summary>
    /// ConvertBack.
    /// </summary>
    /// <param name="value">value.</param>
    /// <param name="targetTypes">targetTypes.</param>
    /// <param name="parameter">parameter.</param>
    /// <param name="culture">culture.</param>
    /// <exception cref="NotImplementedException"></exception>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    { 
        throw new NotImplementedException();
    }
}
