/*
 * UpdateAllRois returns false and has no other effect.
 */
namespace DalneTec.Processors.Applications.AnchorBasedTrackingProcessor
{
    internal static class AnchorBasedDetection
    {
        public static bool UpdateAllRois()
        {
            return false;
        }
    }
}
