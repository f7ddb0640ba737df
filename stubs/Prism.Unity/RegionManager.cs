// Small working replacement for Prism's region manager (Prism.Regions); not the vendor's code.
// SpotPro's shell takes one but defines no regions, so it holds none.
namespace Prism.Regions
{
    public interface IRegionManager
    {
    }

    public class RegionManager : IRegionManager
    {
    }
}
