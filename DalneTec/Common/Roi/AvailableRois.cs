using System.Runtime.Serialization;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Roi
{
    /// <summary>
    /// A region offered for an ROI group, by name; checked to join a group and disabled while it
    /// belongs to one.
    /// </summary>
    public class AvailableRois
    {
        public string Name { get; set; }

        [IgnoreDataMember]
        public RegionOfInterest ROI { get; set; }

        public bool IsChecked { get; set; }
        public bool IsDisabled { get; set; }
        public RoiApplicationType RoiApplicationType => ROI?.RoiApplicationType ?? default;
    }
}
