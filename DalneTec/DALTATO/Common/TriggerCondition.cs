using DalneTec.DALTATO.Common.Resources;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Values are fixed explicitly from zero to six so a stored number keeps meaning the same
    /// condition if members are reordered. Each member's display text comes from the CommonStrings
    /// resource key named in its attribute, so renaming a key needs the matching resource entry
    /// too.
    /// </summary>
    public enum TriggerCondition
    {
        /// <summary>
        /// Trigger on high threshold.
        /// </summary>
        [LocalizableDescription("TriggerModeType_HighThreshold", typeof(CommonStrings))]
        HighThreshold = 0,

        /// <summary>
        /// Trigger on low threshold.
        /// </summary>
        [LocalizableDescription("TriggerModeType_LowThreshold", typeof(CommonStrings))]
        LowThreshold = 1,

        /// <summary>
        /// Trigger on Inside range.
        /// </summary>
        [LocalizableDescription("TriggerModeType_InsideRange", typeof(CommonStrings))]
        InsideRange = 2,

        /// <summary>
        /// Trigger on Outside range.
        /// </summary>
        [LocalizableDescription("TriggerModeType_OutsideRange", typeof(CommonStrings))]
        OutsideRange = 3,

        /// <summary>
        /// Trigger when values are equal to.
        /// </summary>
        [LocalizableDescription("TriggerModeType_EqualsTo", typeof(CommonStrings))]
        EqualsTo = 4,

        /// <summary>
        /// Trigger when values are not equal to.
        /// </summary>
        [LocalizableDescription("TriggerModeType_NotEqualTo", typeof(CommonStrings))]
        NotEqualTo = 5,

        /// <summary>
        /// Trigger when value changes.
        /// </summary>
        [LocalizableDescription("TriggerModeType_ValueChanged", typeof(CommonStrings))]
        ValueChanged = 6,
    }
}
