/*
 * Alarm parameters valued 0 to 2. Each one carries a LocalizableDescription whose key is the bare
 * member name, read from CommonStrings.
 */
using DalneTec.DALTATO.Common.Resources;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An enum describing alarm parameters
    /// </summary>
    public enum AlarmParameter
    {
        [LocalizableDescription("Max", typeof(CommonStrings))]
        Max = 0,
        [LocalizableDescription("Mean", typeof(CommonStrings))]
        Mean = 1,
        [LocalizableDescription("Min", typeof(CommonStrings))]
        Min = 2
    }
}
