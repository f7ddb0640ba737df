/*
 * Defines a class whose constructor accepts ROI function block settings and does nothing with
 * them.
 */
using DalneTec.Common;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.Processors.Resources;
using System.Windows;

namespace DalneTec.Processors.Applications.WedgeProcessor
{
    internal class TubeTrackingProcess
    {
        public TubeTrackingProcess(ROIFunctionBlockSettings rOIFunctionBlockSettings)
        {

        }
    }
}
