/*
 * A host, named by ViewId, that builds configurable child views from a nested view configuration.
 */
namespace DalneTec.UI.Wpf
{
    using DalneTec.Common;
    using DalneTec.Common.Imaging;

    public interface INestedViewHost
    {
        IConfigurableView CreateControl(NestedViewConfiguration config);
        string ViewId { get; }
    }
}
