/*
 * Two report contracts: one supplies an image frame paired with its ROI configuration, the other
 * is a disposable view rendered to a bitmap.
 */
namespace DalneTec.UI.Wpf
{
    using DalneTec.Common.Imaging;
    using System;
    using System.Windows.Media.Imaging;

    public interface IReportAnalysisConfiguration
    {
        Tuple<ImageFrame, DalneTec.Common.Settings.RoiConfiguration> GetAnalysisConfiguration();
    }

    public interface IReportableView : IDisposable
    {
        BitmapSource GetBitmapSource();
    }
}
