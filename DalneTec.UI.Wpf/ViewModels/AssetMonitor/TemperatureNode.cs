namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    /// <summary>
    /// Leaf of the camera and region tree: one temperature reading of a region.
    /// </summary>
    public class TemperatureNode : NodeBase
    {
        public TemperatureNode(string name, RegionNode parent)
            : base(name, parent)
        {
        }

        public override string ToString()
        {
            return Parent + " " + Name;
        }
    }
}
