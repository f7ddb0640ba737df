/*
 * Scales a base offset by the video width in four bands. It returns the result as a Thickness or
 * as a plain double, depending on the converter parameter.
 */
namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

/// <summary>
/// Utility class to convert video width to ROI margin value
/// </summary>

public class VideoWidthToROIMarginConverter : IValueConverter
{
   /// <inheritdoc/>
   public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
   {
      double newScaleValue;
      // The base is 10 for "rotatemargin" and 22 for any other parameter, including null.
      double defaultValue = (parameter != null && parameter.ToString() == "rotatemargin") ? 10 : 22;
      int videoWidth = System.Convert.ToInt32(value);

      // Bands: up to 384 gives ×1, 385–656 gives ×1.5, 657–984 gives ×2.5, and anything larger
      // gives ×4; e.g. width 800 with "margin" gives 22 × 2.5 = 55.
      if (videoWidth <= 384)
      {
         newScaleValue = defaultValue;
      }
      else if (videoWidth > 384 && videoWidth <= 656)
      {
         newScaleValue = 1.5 * defaultValue;
      }
      else if (videoWidth > 656 && videoWidth <= 984)
      {
         newScaleValue = 2.5 * defaultValue;
      }
      else
      {
         newScaleValue = 4 * defaultValue;
      }

      if (parameter != null && parameter.ToString() == "margin")
      {
         // Shifts up by the scaled amount with a fixed left shift of 10, so width 800 gives
         // Thickness(-10, -55, 0, 0).
         return new Thickness(-10, newScaleValue * -1, 0, 0);
      }

      if (parameter != null && parameter.ToString() == "rotatemargin")
      {
         // Shifts left and up by the same scaled amount.
         return new Thickness(newScaleValue * -1, newScaleValue * -1, 0, 0);
      }

      // Any other parameter returns the scaled number itself.
      return newScaleValue;
   }

   /// <inheritdoc/>
   public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
   {
      throw new NotImplementedException();
   }
}
