/*
 * Draws a rectangle region with two clicks. The first MouseDown calls the overridable AddRectangle
 * to create a small shape at the cursor and register it with the RoiGraphSource. MouseMove
 * stretches it between the first click and the cursor, and the next MouseDown completes it.
 * Completion adds the region to RoiConfiguration, raises ShapeComplete and clears the shape.
 * DetectorShapeTool reuses this flow by overriding AddRectangle and setting the protected
 * _currentShape.
 */
using System.Windows;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;
using RegionOfInterest = DalneTec.Common.Roi.RegionOfInterest;

namespace DalneTec.UI.Wpf.AOI;

internal class RectangleShapeTool : ToolBase, IMouseListener
{
    /// <summary>
    /// Protected so an AddRectangle override can set it; non-null means a rectangle is being drawn.
    /// </summary>
    protected RegionOfInterestShape? _currentShape;
    /// <summary>
    /// True from the first click until completion or a failed add; MouseMove resizes only while it
    /// is set.
    /// </summary>
    private bool _canDraw;
    
    public RectangleShapeTool(string name)
        : base(name)
    {
        Name = name;
    }
    
    public event EventHandler<ShapeCompleteEventArgs>? ShapeComplete;

    public bool MouseDoubleClick(PointerArgs e)
    {
        return false;
    }
        
    public bool MouseDown(PointerArgs e)
    {
        if (IsActive)
        {
            if (_currentShape is null)
            {
                _canDraw = true;
                InitialPoint = e.TransformedPoint;

                // If AddRectangle returns false, the state is cleared and the click is reported
                // unhandled.
                if (!AddRectangle(e))
                {
                    _canDraw = false;
                    _currentShape = null;
                    return false;
                }
            }
            else
            {
                // The finished rectangle keeps the size from the last MouseMove; this click's
                // position is not applied.
                ShapeCompleted();
            }
            return true;
        }

        return false;
    }
    
    public void ShapeCompleted()
    {
        if (Graph.GraphSource is RoiGraphSource roiGraphSource)
        {
            // Requires a rectangle in progress, as IsActiveConnection reports.
            roiGraphSource.RoiConfiguration.AddRoi(_currentShape!.RegionOfInterest);
        }
        
        _canDraw = false;
        ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_currentShape!, Name));
        _currentShape = null;
    }
    
    public bool IsActiveConnection()
    {
        return IsActive && _currentShape is not null;
    }

    public bool MouseMove(PointerArgs e)
    {
        if (IsActive)
        {
            if (!_canDraw)
            {
                return false;
            }

            UpdateSize(e);
            return true;
        }

        return false;
    }

    public bool MouseUp(PointerArgs e)
    {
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
    
    protected virtual bool AddRectangle(PointerArgs e)
    {
        if (InitialPoint != null)
        {
            if (Graph.GraphSource is RoiGraphSource roiGraphSource)
            {
                RegionOfInterest roi = new(Guid.NewGuid().ToString(),
                    roiGraphSource.NextRoiNumber, roiGraphSource.DeviceName, RoiType.Rectangle);

                // Starts as a 5 by 5 placeholder offset 0.5 up and left of the click until the
                // first move resizes it.
                _currentShape = new RegionOfInterestShape(roi)
                {
                    Width = 5.0, Height = 5.0,
                    Position = new Point(InitialPoint.Value.X - 0.5, InitialPoint.Value.Y - 0.5),
                };

                return roiGraphSource.AddRoi(_currentShape);
            }
        }

        // With no initial point or no RoiGraphSource, nothing is created but true is returned,
        // leaving _currentShape null so the next click retries.
        return true;
    }

    private void UpdateSize(PointerArgs e)
    {
        if (InitialPoint is not null
            && _currentShape is not null)
        {
            double x = InitialPoint.Value.X;
            double y = InitialPoint.Value.Y;

            // Negative cursor coordinates are clamped to 0, keeping the rectangle at or beyond the
            // origin.
            double xMouse = e.TransformedPoint.X > 0 ? e.TransformedPoint.X : 0;
            double yMouse = e.TransformedPoint.Y > 0 ? e.TransformedPoint.Y : 0;

            // handle negative values
            if ((xMouse) < x)
            {
                // The top-left is the smaller coordinate on each axis: start (100,50) and cursor
                // (130,20) give position (100,20) and a 30 by 30 size.
                x = xMouse;
            }

            if ((yMouse) < y)
            {
                y = yMouse;
            }
            
            _currentShape.Position = new Point(x, y);
            _currentShape.Width = Math.Abs(InitialPoint.Value.X - xMouse);
            _currentShape.Height = Math.Abs(InitialPoint.Value.Y - yMouse);
        }
    }
}
