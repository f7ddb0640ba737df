/*
 * Carries a finished region-of-interest node and the name of the tool that drew it, both fixed at
 * construction.
 */
namespace DalneTec.UI.Wpf.AOI
{
    public class ShapeCompleteEventArgs
    {
        public ShapeCompleteEventArgs(IRegionOfInterestNode shape, string toolName)
        {
            Shape = shape;
            ToolName = toolName;
        }

        public IRegionOfInterestNode Shape { get; }

        public string ToolName { get; }
    }
}
