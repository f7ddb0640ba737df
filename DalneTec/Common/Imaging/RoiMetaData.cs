using DalneTec.Common.Roi;

namespace DalneTec.Common.Imaging
{
    /// <summary>
    /// The readings of one region of interest, with the region they belong to.
    /// </summary>
    public class RoiMetaData : FrameMetaData
    {
        public RoiMetaData(RegionOfInterest roi)
        {
            Roi = roi;
            RoiName = roi.Name;
        }

        /// <summary>
        /// A copy of the readings that still names the same region.
        /// </summary>
        public RoiMetaData(RoiMetaData other) : base(other)
        {
            Roi = other.Roi;
            RoiName = other.RoiName;
        }

        public RegionOfInterest Roi { get; }

        public string RoiName { get; set; }
    }
}
