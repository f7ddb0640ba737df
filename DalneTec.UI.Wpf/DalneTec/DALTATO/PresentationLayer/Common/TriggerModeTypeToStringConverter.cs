/*
 * Translates TriggerCondition values to localized display strings from CommonStrings and back, so
 * a trigger mode can be shown and picked as text. Convert and ConvertBack check the same six
 * resource strings in the same pairing. Anything unrecognized yields null in either direction.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.Resources;

namespace DalneTec.DALTATO.PresentationLayer.Common
{

    /// <summary>
    /// Converter for trigger mode TriggerCondition Enum to String
    /// </summary>
    public class TriggerModeTypeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert device trigger mode condition to string
        /// </summary>
        /// <param name="value"></param>
        /// <returns>String of Trigger Mode</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast to a nullable gives null both for null input and for any value that is
            // not a TriggerCondition.
            var deviceTriggerMode = value as TriggerCondition?;
            if (deviceTriggerMode != null)
            {
                // Each case returns at once, so no default branch is needed; unmatched values fall
                // through to the final return.
                switch (deviceTriggerMode)
                {
                    case TriggerCondition.HighThreshold:
                        return CommonStrings.TriggerModeType_HighThreshold;
                    case TriggerCondition.LowThreshold:
                        return CommonStrings.TriggerModeType_LowThreshold;
                    case TriggerCondition.InsideRange:
                        return CommonStrings.TriggerModeType_InsideRange;
                    case TriggerCondition.OutsideRange:
                        return CommonStrings.TriggerModeType_OutsideRange;
                    case TriggerCondition.EqualsTo:
                        return CommonStrings.TriggerModeType_EqualsTo;
                    case TriggerCondition.NotEqualTo:
                        return CommonStrings.TriggerModeType_NotEqualTo;
                }
            }

            // Reached for null, for other types, and for a TriggerCondition outside the six
            // handled members, such as an undefined numeric value.
            return null;
        }

        /// <summary>
        /// Convert trigger mode string to TriggerCondition Enum
        /// </summary>
        /// <param name="value"></param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input, as well as null, empty or whitespace text, falls through to null.
            string triggerMode = value as string;
            if (!string.IsNullOrWhiteSpace(triggerMode))
            {
                // Comparison is exact and case-sensitive against the current resource strings, so
                // text that differs only in case or spacing is not matched.
                if (triggerMode == CommonStrings.TriggerModeType_HighThreshold)
                    return TriggerCondition.HighThreshold;

                if (triggerMode == CommonStrings.TriggerModeType_LowThreshold)
                    return TriggerCondition.LowThreshold;

                if (triggerMode == CommonStrings.TriggerModeType_InsideRange)
                    return TriggerCondition.InsideRange;

                if (triggerMode == CommonStrings.TriggerModeType_OutsideRange)
                    return TriggerCondition.OutsideRange;

                if (triggerMode == CommonStrings.TriggerModeType_EqualsTo)
                    return TriggerCondition.EqualsTo;

                if (triggerMode == CommonStrings.TriggerModeType_NotEqualTo)
                    return TriggerCondition.NotEqualTo;
            }

            return null;
        }
    }
}
