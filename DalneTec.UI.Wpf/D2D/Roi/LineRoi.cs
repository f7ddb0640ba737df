/*
 * Implements a two-node straight segment region in image coordinates. Creation starts when the
 * first click places both nodes on the same point. CreateMove then drags node 1, and the next
 * click fixes it, or discards the line if that click lands within tolerance of the start.
 * GeometryChanged derives the rotation angle from the segment's direction. Hit testing projects
 * the point onto the segment using a tolerance given in display pixels. ToRoi and UpdateFromRoi
 * map the two nodes to a RegionOfInterest's start and end points.
 */
using DalneTec.Common.Roi;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using System;
using System.Linq;
using System.Windows;

namespace DalneTec.UI.Wpf.D2D.Roi;

/// <summary>
/// Implements a line segment
/// </summary>
internal sealed class LineRoi : RenderableRoi
{
    /// <summary>
    /// The pick and close tolerance in display pixels. Multiplying it by renderToImageScale
    /// converts it to image units; for example, a scale of 2 gives 6 image units.
    /// </summary>
    private const float DISP_PROXIMITY_PIXELS = 3;

    public LineRoi()
    {
    }

    #region Public properties

    internal override bool AllowGuidelinesOnDrag => true;

    internal override RoiType CompatibleRoiType => RoiType.Line;

    internal override bool ShapeClosed => false;

    internal override bool AllowRotation => false;    

    #endregion Public properties

    #region Methods

    internal override void CreateMove(Vector2 location, SharpDX.Size2 imageSize)
    {
        MoveNode(1, location, imageSize);
    }

    internal override bool ShowStartMarker { get; set; }

    internal override bool CreateNextNodeClick(Vector2 location, float renderToImageScale)
    {
        // First click: both endpoints start at the click point, so that CreateMove can drag node 1
        // away from node 0. It returns false, unlike a completing click, which returns true.
        if (_nodesList.Count == 0)
        {
            _nodesList.Add(location);
            _nodesList.Add(location);
            return false;
        }

        _nodesList[1] = location;
        float rtoProx = DISP_PROXIMITY_PIXELS * renderToImageScale;

        // With two nodes, _nodesList[^2] is the start node. A second click within tolerance of the
        // start removes node 1, which leaves a single node. The list is then cleared and the
        // near-zero-length line is discarded.
        if ((_nodesList[^2] - location).Length() < rtoProx)
        {
            // Second of final node pair clicked by user within proximity threshold - remove last node pair
            _nodesList.RemoveAt(_nodesList.Count - 1);

            if (_nodesList.Count <= 1)
            {
                _nodesList.Clear();
                return false;
            }
        }

        // Completing the line recomputes the rotation angle from the final endpoints.
        GeometryChanged();
        return true;
    }

    internal override void DrawRegion(DeviceContext deviceContext, SolidColorBrush regionBrush
        , ThermalImageLayer thermalImage)
    {
        if (_nodesList.Count < 2)
        {
            return;
        }

        var prStart = thermalImage.GetRenderXYFromImageXY(_nodesList[0]);
        var prEnd = thermalImage.GetRenderXYFromImageXY(_nodesList[1]);

        deviceContext.DrawLine(prStart
        , prEnd
        , regionBrush, 2f);

        // The optional start marker is a filled circle of radius 6 render pixels at node 0.
        if (ShowStartMarker)
        {
            deviceContext.FillEllipse(new Ellipse(prStart, 6, 6), regionBrush);
        }
    }

    /// <summary>
    /// A line has no separate rotation handle, so the start node is reported instead.
    /// </summary>
    internal override Vector2 GetRotationNode(float displayToImageScale)
    {
        return _nodesList[0];
    }

    internal override bool IsOverRoi(Vector2 location, float renderToImageScale)
    {
        // Projects the point onto the unit direction u. The point is a hit when its distance along
        // the segment lies within tolerance beyond either end and its perpendicular distance is
        // below tolerance. Example: start (0,0), end (10,0), tolerance 3. The point (5,2) has
        // along 5 and perpendicular 2, so it hits. The point (14,0) has along 14, which is beyond
        // 13, so it misses.
        Vector2 sToPt = location - _nodesList[0];
        Vector2 end = _nodesList[1];
        Vector2 start = _nodesList[0];
        float segLength = System.MathF.Sqrt((end.X - start.X) * (end.X - start.X) + (end.Y - start.Y) * (end.Y - start.Y));

        float invlength = 1 / segLength;
        Vector2 u = new((end.X - start.X) * invlength, (end.Y - start.Y) * invlength);

        float alongDist = Vector2.Dot(u, sToPt);
        float thresholdDist = DISP_PROXIMITY_PIXELS * renderToImageScale;

        if (alongDist > -thresholdDist && alongDist < segLength + thresholdDist)
        {
            if ((u * alongDist - sToPt).LengthSquared() < thresholdDist * thresholdDist)
            {
                return true;
            }
        }

        return false;
    }

    internal override void MoveNode(int nodeIndex, Vector2 location, SharpDX.Size2 imageSize)
    {
        // An out-of-range node index is ignored silently.
        if (nodeIndex >= _nodesList.Count)
        {
            return;
        }                

        _nodesList[nodeIndex] = location;
        GeometryChanged();
    }

    protected override void GeometryChanged()
    {
        base.GeometryChanged();
        
        var lengthVector = _nodesList[1] - _nodesList[0];

        // The angle in degrees, from Atan2, lies in the range -180 to 180. For example,
        // (0,0)→(0,10) gives 90.
        _rotationAngleDegrees = (180 / System.MathF.PI) * System.MathF.Atan2(lengthVector.Y, lengthVector.X);        
    }


    internal override void ToRoi(RegionOfInterest roi)
    {
        roi.RoiType = CompatibleRoiType;
        roi.ConnectionStartPoint = _nodesList[0].ToWPFPoint();
        roi.ConnectionEndPoint = _nodesList[1].ToWPFPoint();
        // Position mirrors the start point, and ConnectionPoints is emptied because a straight
        // line has no interior points.
        roi.Position = roi.ConnectionStartPoint;

        roi.ConnectionPoints.Clear();
    }


    internal override void UpdateFromRoi(RegionOfInterest roi)
    {
        // A RegionOfInterest of any other type leaves this line unchanged.
        if (roi.RoiType == CompatibleRoiType)
        {
            // Makes sure exactly two slots exist before the indexed writes below.
            if (_nodesList.Count != 2)
            {
                _nodesList.Clear();
                _nodesList.Add(new Vector2());
                _nodesList.Add(new Vector2());
            }

            _nodesList[0] = roi.ConnectionStartPoint.ToVector2();
            _nodesList[1] = roi.ConnectionEndPoint.ToVector2();

            GeometryChanged();
        }
    }

    internal override Vector2 GetDefaultLabelLocation(Size2F labelSize, ThermalImageLayer thermalLayer)
    {
        // Without both endpoints, the label defaults to the origin.
        if (_nodesList.Count <= 1)
        {
            return new Vector2();
        }

        Vector2 imageSizeF = new(labelSize.Width, labelSize.Height);

        // Converts the label size from draw units to image units. The label is then anchored at
        // the start node and confined within the image bounds, which can shift it away from the
        // start near an edge.
        imageSizeF *= thermalLayer.ScaleDrawToImage;

        RectangleF labelRect = new(_nodesList[0].X, _nodesList[0].Y, imageSizeF.X, imageSizeF.Y);

        labelRect = RenderableRoi.GeometryHelper.ConfineRectangle(labelRect, new RectangleF(0, 0, thermalLayer.BaseImageSize.Width - 1, thermalLayer.BaseImageSize.Height - 1));
        return labelRect.TopLeft;
    }

    #endregion Methods
}
