using DalneTec.Common.Roi;

namespace DalneTec.Common.Settings;

/// <summary>
/// A region added to, removed from or changed in a RoiConfiguration.
/// </summary>
public class RoiConfigurationChangedEventArgs : EventArgs
{
    public RoiConfigurationChangedEventArgs(RegionOfInterest roi, RoiChangeType roiChangeType)
    {
        Roi = roi;
        RoiChangeType = roiChangeType;
    }

    public RegionOfInterest Roi { get; }
    public RoiChangeType RoiChangeType { get; }
}
