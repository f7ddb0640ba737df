using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.Resources;

namespace DalneTec.DALTATO.PresentationLayer.Common
{

    /// <summary>
    /// Invisible trigger mode for differnt trigger condition
    /// </summary>
    public class TriggerModeTypeToVisiblityConverter :IValueConverter
    {
        /// <summary>
        /// To decide visibility of UI controls based on trigger mode
        /// </summary>
        public string TriggerModeforInvisibility { get; set; }

        /// <summary>
        /// Convert device log trigger condition and to visibility
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast yields null for any value that is not a TriggerCondition, including a
            // boxed int.
            TriggerCondition? deviceTriggerCondition = value as TriggerCondition?;
            // With TriggerModeforInvisibility unset or empty, the result is always Visible, even
            // for EqualsTo and NotEqualTo.
            if (deviceTriggerCondition != null && !string.IsNullOrEmpty(TriggerModeforInvisibility))
            {
                // Matches the enum member name against the property text. EqualsTo and NotEqualTo
                // collapse whenever the property is set, whatever its text.
                if (deviceTriggerCondition.ToString() == TriggerModeforInvisibility
                    || deviceTriggerCondition == TriggerCondition.EqualsTo
                    || deviceTriggerCondition == TriggerCondition.NotEqualTo)
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
           // Throws, so this converter only suits OneWay bindings.
           throw new NotImplementedException();
        }
    }
}
