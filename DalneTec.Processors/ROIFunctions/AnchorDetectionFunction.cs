/*
 * Wraps an AnchorBasedProcess, built from the block settings, in an ROI function block of the
 * anchor-based region tracking type, and disposes that process together with the block.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.Processors.Applications.AnchorBasedTrackingProcessor;

namespace DalneTec.Processors.ROIFunctions
{
    /// <summary>
    /// Anchor Detection Function created
    /// </summary>
    public sealed class AnchorDetectionFunction : RoiFunctionBlock
    {
        private readonly AnchorBasedProcess? _anchorBasedProcess;

        /// <summary>
        /// Function Type Anchor
        /// </summary>
        public override ROIFunctionTypes RoiFunctionType => ROIFunctionTypes.AnchorBasedRegionTracking;

        /// <summary>
        /// If settings is null, or building the process throws, _anchorBasedProcess stays null. A
        /// failure is logged rather than rethrown, so construction always completes.
        /// </summary>
        public AnchorDetectionFunction(ROIFunctionBlockSettings settings) : base(settings)
        {
            try
            {
                if (settings != null)
                {
                    _anchorBasedProcess = new AnchorBasedProcess(settings);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "AnchorBasedFunction is required", ex, ".ctor");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional call covers a process that was never created.
                _anchorBasedProcess?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
