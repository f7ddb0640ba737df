/*
 * Distinguishes three alarm kinds: Camera, Image and ROI.
 */
namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public enum AlarmType
    {
        Camera,
        Image,
        ROI
    }
}
