/*
 * Pairs an ROI's internal name with the text shown for it, and maps a name to that display text.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels.ROIFunctions
{
    public class TargetRoiConfiguration
    {
        public string Name { set; get; }
        public string DisplayName { set; get; }

        /// <summary>
        /// Returns the DisplayName of the first entry whose Name matches exactly, or the name
        /// itself when nothing matches or the DisplayName is null; a null name gives an empty
        /// string.
        /// </summary>
        public static string GetDisplayName(IEnumerable<TargetRoiConfiguration> rois, string name)
        {
            if (string.IsNullOrEmpty(name) || rois == null)
                return name ?? string.Empty;

            return rois.FirstOrDefault(r => r.Name == name)?.DisplayName ?? name;
        }
    }
}
