using System.IO;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common
{
    public static class Helper
    {
        /// <summary>
        /// True for a UNC path or a path on a mapped network drive.
        /// </summary>
        public static bool IsNetworkDrive(string path)
        {
            if (path.StartsWith(@"\\"))
                return true;
            var root = Path.GetPathRoot(path);
            return !string.IsNullOrEmpty(root) && new DriveInfo(root).DriveType == DriveType.Network;
        }

        /// <summary>
        /// The temperature unit of a tag's data context; Celsius for any other context.
        /// </summary>
        public static TemperatureUnits ConvertToTemperatureUnit(this TagDataContext dataContext) =>
            dataContext switch
            {
                TagDataContext.TemperatureF => TemperatureUnits.F,
                TagDataContext.TemperatureK => TemperatureUnits.K,
                _ => TemperatureUnits.C
            };

        /// <summary>
        /// The value's description text, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value) => value.ToFriendlyString();
    }
}
