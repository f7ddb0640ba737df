/*
 * Tree node holding a name and an optional parent, both fixed at construction; the parent is null
 * for a top-level node.
 */
namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class NodeBase
    {
        public NodeBase(string name, NodeBase parent = null)
        {
            Name = name;
            Parent = parent;
        }

        public NodeBase Parent { get; }
        public string Name { get; }
    }
}
