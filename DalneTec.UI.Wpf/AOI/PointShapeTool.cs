/*
 * Places one point region per click while this is the active tool. MouseDown records the cursor,
 * and AddPoint at once builds a Point shape, adds it to the graph source and raises ShapeComplete.
 * There is no in-progress state. Keyboard, move, up and double-click input are reported unhandled.
 */
using System.Windows;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.Converters;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;
using RegionOfInterest = DalneTec.Common.Roi.RegionOfInterest;

namespace DalneTec.UI.Wpf.AOI;
internal class PointShapeTool : ToolBase, IMouseListener, IKeyboardListener
{
    /// <summary>
    /// Holds only the latest click; it is overwritten before each AddPoint call.
    /// </summary>
    private Point _lastPoint;
        
    public PointShapeTool(string name)
        : base(name)
    {
        Name = name;
    }
    public event EventHandler<ShapeCompleteEventArgs>? ShapeComplete;

    public bool KeyDown(KeyArgs key)
    {
        return false;
    }

    public bool KeyUp(KeyArgs key)
    {
        return false;
    }

    public bool MouseDoubleClick(PointerArgs e)
    {
        return false;
    }

    public bool MouseDown(PointerArgs e)
    {
        if (IsActive && Equals(ToolService.ActiveTool))
        {
            _lastPoint = e.TransformedPoint;
            
            AddPoint();

            return true;
        }
        return false;
    }

    protected override void OnActivated()
    {
        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        base.OnDeactivated();
    }

    public bool MouseMove(PointerArgs e)
    {
        return false;
    }

    public bool MouseUp(PointerArgs e)
    {
        return false;
    }

    private void AddPoint()
    {
        if (Graph.GraphSource is RoiGraphSource roiGraphSource)
        {
            // Requires Graph to be a RadDiagram, because its ActualWidth sets the point size.
            var diagram = (RadDiagram)Graph;
            
            // VideoWidthToROIScaleConverter with the "pointSize" parameter turns the diagram's
            // current width into the side length, so points scale with the view.
            double pointSize = (double)VideoWidthToROIScaleConverter
                .Convert(diagram.ActualWidth, typeof(PointShapeTool), "pointSize");

            var shape = new RegionOfInterestShape(new RegionOfInterest(Guid.NewGuid().ToString(),
                roiGraphSource.NextRoiNumber, 
                roiGraphSource.DeviceName, 
                RoiType.Point))
            {
                // Convert.ToInt32 rounds to the nearest integer with ties to even: 12.5 becomes 12
                // and 13.5 becomes 14.
                Width = pointSize, 
                Height = pointSize,
                Position = new Point(Convert.ToInt32(_lastPoint.X), 
                    Convert.ToInt32(_lastPoint.Y))
            };
            
            ((GraphSourceBase<RegionOfInterestShape, RegionOfInterestConnection>)roiGraphSource).AddNode(shape);
            // Raised once for each click, right after the shape is added.
            ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(shape, Name));
        }
    }
}
