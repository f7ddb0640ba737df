/*
 * Region node under a camera; ToString joins the parent's name and its own, so camera "Cam 1" with
 * region "ROI 1" gives "Cam 1 ROI 1".
 */
using System.Collections.Generic;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class RegionNode : NodeBase
    {
        public List<TemperatureNode> Temperatures { get; } = new List<TemperatureNode>();

        public RegionNode(string name, CameraNode parent)
            : base(name, parent)
        {
        }

        public override string ToString()
        {
            return Parent.Name + " " + Name;
        }
    }
}
