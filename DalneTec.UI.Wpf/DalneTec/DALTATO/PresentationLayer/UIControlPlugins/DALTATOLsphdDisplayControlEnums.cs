/*
 * Settings enums for the Lsphd display control: distance, temperature and width-scale units,
 * scan-line processing and trigger mode. Each member carries a LocalizableDescription whose key is
 * looked up in DALTATOLsphdDisplayControlStrings, so every key used here has to exist in that
 * resource. No member has an explicit value, so each is numbered from 0 in declaration order, and
 * reordering members changes their numbers.
 */
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// Defines unit types
    /// </summary>
    public enum DistanceUnitsEnum
    {
        /// <summary>
        /// mm is 0 and inches is 1 here, but inches is 2 in WidthScaleUnitsEnum, so an integer cast
        /// from this enum to that one maps inches to degree.
        /// </summary>
        [LocalizableDescription("DistanceUnitsEnum_mm", typeof(DALTATOLsphdDisplayControlStrings))]
        mm,
        [LocalizableDescription("DistanceUnitsEnum_inches", typeof(DALTATOLsphdDisplayControlStrings))]
        inches
    }

    /// <summary>
    /// Defines temperature unit types
    /// </summary>
    public enum TemperatureUnitsEnum
    {
        [LocalizableDescription("TemperatureUnitsEnum_C", typeof(DALTATOLsphdDisplayControlStrings))]
        C,
        [LocalizableDescription("TemperatureUnitsEnum_F", typeof(DALTATOLsphdDisplayControlStrings))]
        F
    }

    /// <summary>
    /// Defines Width scale unit types
    /// </summary>
    public enum WidthScaleUnitsEnum
    {
        [LocalizableDescription("DistanceUnitsEnum_mm", typeof(DALTATOLsphdDisplayControlStrings))]
        mm,
        /// <summary>
        /// The Degree key has no enum prefix, while mm and inches reuse the DistanceUnitsEnum keys
        /// and so share their text.
        /// </summary>
        [LocalizableDescription("Degree", typeof(DALTATOLsphdDisplayControlStrings))]
        degree,
        [LocalizableDescription("DistanceUnitsEnum_inches", typeof(DALTATOLsphdDisplayControlStrings))]
        inches
    }

    /// <summary>
    /// Defines Scanline Processing enum
    /// </summary>
    public enum ScanLineProcessingEnum
    {
        [LocalizableDescription("ScanLineProcessingEnum_Off", typeof(DALTATOLsphdDisplayControlStrings))]
        Off,
        [LocalizableDescription("ScanLineProcessingEnum_Average", typeof(DALTATOLsphdDisplayControlStrings))]
        Average,
        [LocalizableDescription("ScanLineProcessingEnum_PeakPicking", typeof(DALTATOLsphdDisplayControlStrings))]
        PeakPicking
    }

    /// <summary>
    /// Defines the trigger mode
    /// </summary>
    public enum TriggerModesEnum
    {
        [LocalizableDescription("TriggerModesEnum_HotEdge", typeof(DALTATOLsphdDisplayControlStrings))]
        HotEdge,
        [LocalizableDescription("TriggerModesEnum_Threshold", typeof(DALTATOLsphdDisplayControlStrings))]
        Threshold
    }
}
