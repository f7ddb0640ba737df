using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

using DalneTec.Common.Settings;


namespace DalneTec.DALTATO.PresentationLayer.Common
{

    /// <summary>
    /// Converter for AA Analog Setup: Trigger 
    /// Source dropdown selection highlighting
    /// </summary>
    public class SelectedTriggerSourceToBoolConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert device logging config and tag logging config object
        /// to Boolean value for trigger source highlighting
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            bool isSelectedAsTriggerSource = false;

            // The binding must supply at least two values: the tag configuration first, then the
            // device configuration. Any other types or order give false.
            if (values != null && values[0] != null
                && values[1] != null && values[0] is TagLogConfiguration
                && values[1] is DeviceLogConfiguration)
            {

                var tagLogging = (TagLogConfiguration)values[0];
                var deviceLog = (DeviceLogConfiguration)values[1];

                // A tag counts as a trigger source when any device tag has the same TagName
                // (exact, case-sensitive); the first match is enough.
                if (deviceLog.Tags.FirstOrDefault(tc => tc.TagName == tagLogging.TagName) != null)
                {
                    isSelectedAsTriggerSource = true;
                }
            }

            return isSelectedAsTriggerSource;
        }

        /// <summary>
        /// The ConvertBack method for the SelectedTriggerSourceToBoolConverter class.
        /// Only used in CAL, therefore not yet implemented.
        /// </summary>
        /// <param name="value">The object to convert.</param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The converted value. Converted object type must be the same as the val type.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            // Throws, so bindings using this converter must be OneWay.
            throw new NotImplementedException();
        }
    }

}
