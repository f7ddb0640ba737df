using DalneTec.Common.Localization;
using DalneTec.Common.Resources;

namespace DalneTec.Common.Enumerations;

/// <summary>
/// For UI readability and user friendliness, this enumeration will replace the
/// integer based alarm type indexes from now on. These values will correspond to
/// actual 'Notice' Tag ids as long as the loaded config file identifies such tags.
/// </summary>
public enum AlarmParameter
{
    /// <summary>
    /// The Max alarm parameter, identifying maximum temperature alarm
    /// </summary>
    [LocalizableDescription("Max", typeof(CommonStrings))]
    Max = 0,

    /// <summary>
    /// The Mean alarm parameter, identifying mean temperature alarm
    /// </summary>
    [LocalizableDescription("Mean", typeof(CommonStrings))]
    Mean = 1,

    /// <summary>
    /// The Min alarm parameter, identifying minimum temperature alarm
    /// </summary>
    [LocalizableDescription("Min", typeof(CommonStrings))]
    Min = 2,

    Temperature = 3,
}
