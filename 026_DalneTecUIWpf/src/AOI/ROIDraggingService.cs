using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf.AOI;

/// <summary>
/// The diagram's dragging service with the area, set from the visible viewport, that regions of
/// interest may be dragged in.
/// </summary>
public class ROIDraggingService : DraggingService
{
    public ROIDraggingService(IGraph graph) : base(graph)
    {
    }

    public Rect DragAllowedArea { get; set; } = Rect.Empty;
}
