/*
 * Draws a closed free-form region of interest one click per vertex. The first MouseDown creates a
 * FreeForm connection and registers it with the RoiGraphSource. Each later MouseDown appends the
 * click as a vertex, MouseMove drags the end point, and MouseDoubleClick finishes the shape.
 * Finishing snaps the end back onto the start, adds the region to RoiConfiguration, raises
 * ShapeComplete and clears both connection fields for the next shape.
 */
using System.Windows;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf.AOI;

public class CustomShapeTool : ToolBase, IMouseListener
{

    /// <summary>
    /// The shape in progress; null between shapes, which is how MouseDown tells a first click from
    /// a vertex click.
    /// </summary>
    private RegionOfInterestConnection? _connection;
    /// <summary>
    /// Companion connection with the same start point and region number and IsDrawLine set;
    /// MouseMove keeps its end point equal to _connection's.
    /// </summary>
    private RegionOfInterestConnection? _endConnection;
    
    public CustomShapeTool(string name)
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
                // If AddRoi rejects the region, both fields are cleared and the click is reported
                // unhandled, so no half-built shape remains.
                if (!AddConnection(e))
                {
                    _connection = null;
                    _endConnection = null;
                    return false;
                }
                return true;
            }

            // Clicks at (10,10), (50,10) and (50,40) give start (10,10) and points [(50,10),
            // (50,40)].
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
            _endConnection!.EndPoint = _connection.EndPoint;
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
            ShapeCompleted();
            return true;
        }
        
        return false;
    }
    
    public void ShapeCompleted()
    {
        // Requires a shape in progress, as IsActiveConnection reports; setting the end to the
        // start closes the outline.
        _connection!.EndPoint = _connection.StartPoint;

        if (Graph.GraphSource is RoiGraphSource roiSource)
        {
            roiSource.RoiConfiguration.AddRoi(_connection.RegionOfInterest);
        }
        
        ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_connection, Name));
        
        _connection = null;
        _endConnection = null;
    }

    public bool IsActiveConnection()
    {
        return IsActive && _connection != null;
    }

    private bool AddConnection(PointerArgs e)
    {
        // With no initial point or no RoiGraphSource, nothing is created but true is returned, so
        // _connection stays null and the next click tries again.
        if (InitialPoint != null)
        {
            if (Graph.GraphSource is RoiGraphSource roiGraphSource)
            {
                Point startPoint = new(InitialPoint.Value.X, InitialPoint.Value.Y);

                RegionOfInterest newRoi = new(Guid.NewGuid().ToString(),
                    roiGraphSource.NextRoiNumber, roiGraphSource.DeviceName, RoiType.FreeForm);
                
                _connection = new RegionOfInterestConnection(newRoi)
                {
                    StartPoint = startPoint,
                    EndPoint = startPoint,
                };

                RegionOfInterest endRoi = new(Guid.NewGuid().ToString(), 
                    newRoi.Number, newRoi.DeviceName, RoiType.FreeForm);
                
                _endConnection = new RegionOfInterestConnection(endRoi)
                {
                    StartPoint = startPoint,
                    EndPoint = startPoint,
                    IsDrawLine = true,
                };

                return roiGraphSource.AddRoi(_connection);
            }
        }

        return true;
    }
}
