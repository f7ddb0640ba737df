/*
 * Draws an open polyline region. The first MouseDown creates a Polyline connection and registers
 * it with the RoiGraphSource. Each further MouseDown appends the click as an intermediate point,
 * MouseMove drags the end point, and MouseDoubleClick finishes. Finishing adds the region to
 * RoiConfiguration, raises ShapeComplete and clears the connection for the next shape.
 */
using System.Windows;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf.AOI;

public class PolylineShapeTool : ToolBase, IMouseListener
{
    /// <summary>
    /// Null between shapes; MouseDown uses that to tell the starting click from a vertex click.
    /// </summary>
    private RegionOfInterestConnection? _connection;

    public PolylineShapeTool(string name)
        : base(name)
    {
        Name = name;
    }

    public event EventHandler<ShapeCompleteEventArgs>? ShapeComplete;

    public virtual bool MouseDown(PointerArgs e)
    {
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

            // Vertices are kept in click order and lie between StartPoint and EndPoint.
            _connection.ConnectionPoints.Add(e.TransformedPoint);
            return true;
        }

        return false;
    }

    public virtual bool MouseMove(PointerArgs e)
    {
        if (_connection is not null && IsActive)
        {
            _connection.EndPoint = e.TransformedPoint;
            return true;
        }

        return false;
    }

    public virtual bool MouseUp(PointerArgs e)
    {
        return false;
    }

    public bool MouseDoubleClick(PointerArgs e)
    {
        if (IsActive && _connection is not null)
        {
            // With vertices present, the last one becomes the end and leaves the list, so it is
            // not counted twice: points [P1, P2] finish with EndPoint P2 and points [P1].
            if (_connection.ConnectionPoints.Count > 0)
            {
                _connection.EndPoint = _connection.ConnectionPoints[^1];

                _connection.ConnectionPoints.RemoveLast();
            }
            else
            {
                // With no vertices, the line runs straight from the start to the double-click
                // position.
                _connection.EndPoint = e.TransformedPoint;
            }
            
            ShapeCompleted();
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// Requires a polyline in progress, as IsActiveConnection reports.
    /// </summary>
    public void ShapeCompleted()
    {
        if (Graph.GraphSource is RoiGraphSource roiGraphSource)
        {
            roiGraphSource.RoiConfiguration.AddRoi(_connection!.RegionOfInterest);
        }
        
        ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_connection!, Name));
        
        _connection = null;
    }

    public bool IsActiveConnection()
    {
        return IsActive && _connection != null;
    }

    private bool AddConnection(PointerArgs e)
    {
        if (InitialPoint != null)
        {
            if (Graph.GraphSource is RoiGraphSource roiGraphSource)
            {
                Point startPoint = new(InitialPoint.Value.X, InitialPoint.Value.Y);

                RegionOfInterest newRoi = new(Guid.NewGuid().ToString(),
                    roiGraphSource.NextRoiNumber, roiGraphSource.DeviceName, RoiType.Polyline);
                
                _connection = new RegionOfInterestConnection(newRoi)
                {
                    StartPoint = startPoint,
                    EndPoint = startPoint,
                };

                return roiGraphSource.AddRoi(_connection);
            }
        }

        // With no initial point or no RoiGraphSource, nothing is created but true is returned, so
        // the next click retries.
        return true;
    }
}
