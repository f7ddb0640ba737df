/*
 * Draws an ellipse region with two clicks. The first MouseDown creates a 5 by 5 Ellipse shape at
 * the cursor and registers it with the RoiGraphSource. MouseMove then stretches it between the
 * first click and the cursor, and the second MouseDown completes it. Completion adds the region to
 * RoiConfiguration, raises ShapeComplete and clears the shape so the next click starts over.
 * Double-click and mouse-up are reported unhandled.
 */
using System.Windows;
using DalneTec.Common.Roi;
using Telerik.Windows.Diagrams.Core;
using RegionOfInterest = DalneTec.Common.Roi.RegionOfInterest;

namespace DalneTec.UI.Wpf.AOI;

internal class EllipseShapeTool : ToolBase, IMouseListener
{
    private RegionOfInterestShape? _currentShape;
    /// <summary>
    /// Set by the first click and cleared on completion or a failed add; MouseMove resizes only
    /// while it is true.
    /// </summary>
    private bool _canDraw;
    
    public EllipseShapeTool(string name)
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

                if (!AddEllipse(e))
                {
                    _canDraw = false;
                    _currentShape = null;
                    return false;
                }

                return true;
            }

            // A second click finishes the ellipse at the size the last MouseMove gave it; this
            // click's position is not applied.
            ShapeCompleted();

            return true;
        }

        return false;
    }
    
    public void ShapeCompleted()
    {
        // Requires a shape in progress, as IsActiveConnection reports.
        if (Graph.GraphSource is RoiGraphSource roiGraphSource)
        {
            roiGraphSource.RoiConfiguration.AddRoi(_currentShape!.RegionOfInterest);
        }
        
        _canDraw = false;
        ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_currentShape!, Name));
        _currentShape = null;
    }
    
    public bool IsActiveConnection()
    {
        return IsActive && _currentShape != null;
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
    
    private bool AddEllipse(PointerArgs e)
    {
        if (InitialPoint != null)
        {
            if (Graph.GraphSource is RoiGraphSource roiGraphSource)
            {
                RegionOfInterest roi = new(Guid.NewGuid().ToString(),
                    roiGraphSource.NextRoiNumber, roiGraphSource.DeviceName, RoiType.Ellipse);

                _currentShape = new RegionOfInterestShape(roi)
                {
                    Width = 5.0, Height = 5.0,
                    Position = new Point(InitialPoint.Value.X - 0.5, InitialPoint.Value.Y - 0.5),
                };

                return roiGraphSource.AddRoi(_currentShape);
            }
        }

        // With no initial point or no RoiGraphSource, no shape is made but true is returned, so
        // the next click retries.
        return true;
    }

    private void UpdateSize(PointerArgs e)
    {
        if (InitialPoint is not null
            && _currentShape is not null)
        {
            double x = InitialPoint.Value.X;
            double y = InitialPoint.Value.Y;

            // Negative cursor coordinates are clamped to 0, so the shape never extends left of or
            // above the origin.
            double xMouse = e.TransformedPoint.X > 0 ? e.TransformedPoint.X : 0;
            double yMouse = e.TransformedPoint.Y > 0 ? e.TransformedPoint.Y : 0;

            // handle negative values
            if ((xMouse) < x)
            {
                // The top-left is the smaller of start and cursor on each axis, so dragging up or
                // left works: start (100,50) and cursor (40,80) give position (40,50), width 60
                // and height 30.
                x = xMouse;
            }

            if ((yMouse) < y)
            {
                y = yMouse;
            }

            double newWidth = Math.Abs(InitialPoint.Value.X - xMouse);
            double newHeight = Math.Abs(InitialPoint.Value.Y - yMouse);

            double halfWidth = newWidth / 2;
            double halfHeight = newHeight / 2;
            
            // For that 60 by 30 ellipse, halfWidth is 30 and halfHeight is 15, giving a LabelPoint
            // of about (0.39, -19.35).
            double newLabelX = halfWidth - Math.Abs(halfWidth * Math.Cos(4)) + (-10);
            double newLabelY = halfHeight - Math.Abs(halfHeight * Math.Sin(4)) + (-23);

            _currentShape.LabelPoint = new Point(newLabelX, newLabelY);
            _currentShape.Position = new Point(x, y);
            _currentShape.Width = newWidth;
            _currentShape.Height = newHeight;
        }
    }
}
