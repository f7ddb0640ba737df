/*
 * Supplies analysis input as one pair: an image frame with its ROI configuration.
 */
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using System;

namespace DalneTec.UI.Wpf.Views
{
    public interface IReportAnalysisConfiguration
    {
        Tuple<ImageFrame, RoiConfiguration> GetAnalysisConfiguration();
    }
}
