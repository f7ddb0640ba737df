/*
 * Tree node for a camera whose Regions list holds its region nodes; ToString shows only the node's
 * name.
 */
using System.Collections.Generic;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class CameraNode : NodeBase
    {
        public List<RegionNode> Regions { get; } = new List<RegionNode>();

        public CameraNode(string name)
            : base(name)
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
