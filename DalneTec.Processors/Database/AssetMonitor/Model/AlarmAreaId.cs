namespace DalneTec.Database.AssetMonitor.Model
{
    /// <summary>
    /// Area an alarm belongs to: the whole image, ROI 1 to 4 (ROI index + 1) or the overview.
    /// </summary>
    public enum AlarmAreaId
    {
        Image,
        Roi1,
        Roi2,
        Roi3,
        Roi4,
        Overview
    }
}
