using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf.Managers;

/// <summary>
/// Dragging service of the video diagrams; the views give it the area of the shown image, where the regions of interest may be dragged.
/// </summary>
public class ROIDraggingService : DraggingService
{
    public ROIDraggingService(IGraph graph) : base(graph)
    {
    }

    public Rect DragAllowedArea { get; set; }
}
