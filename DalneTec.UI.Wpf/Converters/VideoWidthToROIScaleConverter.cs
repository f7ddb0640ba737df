/*
 * Turns a video width into a size for ROI drawing elements. It picks a base size from the
 * parameter name and multiplies it by a factor for the width band. The static overload lets code
 * call the conversion without a binding.
 */
namespace DalneTec.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Utility class to convert video width to ROI scale value
/// </summary>

public class VideoWidthToROIScaleConverter : IValueConverter
{
   /// <inheritdoc/>
   public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
   {
      double newScaleValue;
      // A null or unrecognised parameter keeps the base at 1, as does "border"; the test at 123
      // starts a separate if-chain.
      double defaultValue = 1;

      if (parameter != null)
      {

         if (parameter.ToString() == "border")
         {
            defaultValue = 1;
         }
         if (parameter.ToString() == "minMaxMarker" || parameter.ToString() == "point")
         {
            defaultValue = 5;
         }
         else if (parameter.ToString() == "fontSize")
         {
            defaultValue = 10;
         }
         else if (parameter.ToString() == "markerHeight")
         {
            defaultValue = 8;
         }

         else if (parameter.ToString() == "markerWidth")
         {
            defaultValue = 10;
         }

         else if (parameter.ToString() == "pointSize")
         {
            defaultValue = 3;
         }
      }

      // Convert.ToInt32 rounds a fractional width to the nearest integer before the band is
      // chosen.
      int videoWidth = System.Convert.ToInt32(value);

      // These are the same bands as the margin converter, but the second band uses ×1.7; e.g.
      // width 1000 with "fontSize" gives 10 × 4 = 40.
      if (videoWidth <= 384)
      {
         newScaleValue = defaultValue;
      }
      else if (videoWidth > 384 && videoWidth <= 656)
      {
         newScaleValue = 1.7 * defaultValue;
      }
      else if (videoWidth > 656 && videoWidth <= 984)
      {
         newScaleValue = 2.5 * defaultValue;
      }
      else
      {
         newScaleValue = 4 * defaultValue;
      }

      return newScaleValue;
   }

   /// <inheritdoc/>
   public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
   {
      throw new NotImplementedException();
   }

   /// <inheritdoc/>
   public static object Convert(object value, Type targetType, object parameter)
   {
      // Builds a new instance and runs its conversion with the current culture, which the
      // conversion does not use.
      return new VideoWidthToROIScaleConverter().Convert(value, targetType, parameter, CultureInfo.CurrentCulture);
   }
}
