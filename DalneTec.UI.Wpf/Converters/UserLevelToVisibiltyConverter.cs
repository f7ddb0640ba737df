/*
 * Shows an element only when the bound user role ranks at or above the role given as the converter
 * parameter, comparing the two by their integer UserRole values.
 */
namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DalneTec.Common.Enumerations;

/// <summary>
/// Utility class to convert User level to visibility
/// </summary>
public class UserLevelToVisibiltyConverter : IValueConverter
{
   /// <inheritdoc/>
   public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
   {
      // A side that does not parse as a UserRole stays 0; both value and parameter must be
      // non-null, because ToString is called on each.
      var paramValue = 0;
      var userValue = 0;

      if (Enum.TryParse(parameter.ToString(), out UserRole userLevel))
      {
         paramValue = (int)userLevel;
      }

      if (Enum.TryParse(value.ToString(), out UserRole userLevelNew))
      {
         userValue = (int)userLevelNew;
      }

      // Equal ranks count as visible.
      return userValue >= paramValue ? Visibility.Visible : Visibility.Collapsed;
   }

   /// <inheritdoc/>
   public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
   {
      throw new NotImplementedException();
   }
}
