using DalneTec.UI.Wpf.Managers;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// The DALTATO name of the region dragging service.
    /// </summary>
    public class AOIDraggingService : ROIDraggingService
    {
        public AOIDraggingService(IGraph graph) : base(graph)
        {
        }
    }
}
