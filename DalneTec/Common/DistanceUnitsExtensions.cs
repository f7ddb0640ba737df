using DalneTec.Common.Enumerations;
using DalneTec.Common.Resources;

namespace DalneTec.Common
{
    public static class DistanceUnitsExtensions
    {
        /// <summary>
        /// The unit's name in the current language, or its short symbol (e.g. "m") when asked.
        /// </summary>
        public static string ToLocalisedString(this DistanceUnits units, bool isShort) =>
            CommonStrings.ResourceManager.GetString($"DistanceUnits_{units}{(isShort ? "Short" : string.Empty)}", CommonStrings.Culture);
    }
}
