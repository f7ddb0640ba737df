/*
 * Draws a straight-line region by click, move, click. The first MouseDown creates a Line
 * connection with start and end at the cursor and registers it with the RoiGraphSource. MouseMove
 * drags the end point. The next MouseDown adds the region to RoiConfiguration, raises
 * ShapeComplete and clears the connection.
 */
using System.Windows;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf.AOI;

internal class LineShapeTool : ToolBase, IMouseListener
{
    private RegionOfInterestConnection? _connection;
    
    public LineShapeTool(string name)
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
        // Clicks count only while this tool is active and is the tool service's active tool.
        if (IsActive && Equals(ToolService.ActiveTool))
        {
            if (_connection is null)
            {
                InitialPoint = e.TransformedPoint;
                if (!AddConnection(e))
                {
                    _connection = null;
                    return false;
                }
                return true;
            }
            // The finished line ends where the last MouseMove put it; this click's coordinates are
            // not written.
            ShapeCompleted();
            return true;
        }
        return false;
    }

    public void ShapeCompleted()
    {
        if (Graph.GraphSource is RoiGraphSource roiGraphSource)
        {
            // Requires a line in progress, as IsActiveConnection reports.
            roiGraphSource.RoiConfiguration.AddRoi(_connection!.RegionOfInterest);
        }
        
        ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_connection!, Name));
        _connection = null;
    }

    public bool IsActiveConnection()
    {
        return IsActive && _connection != null;
    }

    public bool MouseMove(PointerArgs e)
    {
        if (_connection is not null && IsActive)
        {
            // Coordinates below zero are clamped, so a cursor at (-5, 30) puts the end at (0, 30).
            double x = e.TransformedPoint.X > 0 ? e.TransformedPoint.X : 0;
            double y = e.TransformedPoint.Y > 0 ? e.TransformedPoint.Y : 0;
            _connection.EndPoint = new Point(x, y);
            return true;
        }

        return false;
    }

    public bool MouseUp(PointerArgs e)
    {
        return false;
    }

    private bool AddConnection(PointerArgs e)
    {
        if (InitialPoint != null)
        {
            if (Graph.GraphSource is RoiGraphSource roiGraphSource)
            {
                Point startPoint = new(InitialPoint.Value.X, InitialPoint.Value.Y);

                RegionOfInterest newRoi = new(Guid.NewGuid().ToString(),
                    roiGraphSource.NextRoiNumber, roiGraphSource.DeviceName, RoiType.Line);
                
                _connection = new RegionOfInterestConnection(newRoi)
                {
                    StartPoint = startPoint,
                    EndPoint = startPoint,
                };
                
                return roiGraphSource.AddRoi(_connection);
            }
        }

        // With no initial point or no RoiGraphSource, nothing is created but true is returned,
        // leaving _connection null so the next click retries.
        return true;
    }
}
