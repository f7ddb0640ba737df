/*
 * Implements an open polyline region whose nodes are joined in order by segments. During creation,
 * the last node floats under the cursor through CreateMove, and each click fixes it and appends a
 * new floating node. A click within tolerance of the last fixed node drops the floating node and
 * finishes the shape. Hit testing checks each segment with a point-to-segment tolerance test. For
 * storage, the first node maps to ConnectionStartPoint, the last node to ConnectionEndPoint and
 * the nodes between them to ConnectionPoints, in order.
 */
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.D2D;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using System;
using System.Linq;
using System.Windows;

namespace DalneTec.UI.Wpf.D2D.Roi;

/// <summary>
/// Implements a multiline made of connected line segments.
/// </summary>
internal sealed class MultiLineRoi : RenderableRoi
{
    /// <summary>
    /// The tolerance in display pixels, scaled to image units by renderToImageScale.
    /// </summary>
    private const float DISP_PROXIMITY_PIXELS = 3.0f;

    #region Public mutators

    internal override bool AllowGuidelinesOnDrag => false;
    internal override RoiType CompatibleRoiType => RoiType.Polyline;

    internal override bool ShapeClosed => false;

    internal override bool AllowRotation => false;

    #endregion Public mutators

    #region Methods

    internal override bool ShowStartMarker { get; set; }

    internal override void DrawRegion(DeviceContext deviceContext, SolidColorBrush regionBrush
                                    , ThermalImageLayer thermalImage)
    {
        if (_nodesList.Count < 2)
        {
            return;
        }

        // i stays fixed at the last index while j walks every segment j→j+1, from 0 up to Count-2.
        for (int i = _nodesList.Count - 1, j = 0; j < i; ++j)
        {
            var prStart = thermalImage.GetRenderXYFromImageXY(_nodesList[j]);
            var prEnd = thermalImage.GetRenderXYFromImageXY(_nodesList[j + 1]);
            deviceContext.DrawLine(prStart
                                , prEnd
                                , regionBrush, 2f);
        }
    }

    internal override void CreateMove(Vector2 location, SharpDX.Size2 imageSize)
    {
        // Moves only the trailing floating node, which is the one being placed.
        if (_nodesList.Count > 0)
        {
            MoveNode(_nodesList.Count - 1, location, imageSize);
        }
    }

    internal override bool CreateNextNodeClick(Vector2 location, float renderToImageScale)
    {
        // Node Count-2 is the last fixed node, and node Count-1 follows the cursor. Clicking near
        // the last fixed node ends creation: the floating node is removed and the method returns
        // true. If only one node would remain, the shape is cleared and the method returns false
        // instead.
        if (_nodesList.Count > 1)
        {
            float rtoProx = DISP_PROXIMITY_PIXELS * renderToImageScale;

            var proxDiff = (_nodesList[_nodesList.Count - 2] - location).Length();
            if (proxDiff < rtoProx)
            {
                // Second of final node pair clicked by user within proximity threshold - remove last node pair
                _nodesList.RemoveAt(_nodesList.Count - 1);

                if (_nodesList.Count <= 1)
                {
                    _nodesList.Clear();
                    return false;
                }
                return true;
            }
        }

        // On the first click, an extra node gives a fixed start plus a floating end. Example:
        // clicking A gives [A,A]. After the floating node moves to B and B is clicked, the list
        // becomes [A,B,B]. Clicking near B again gives [A,B] and returns true.
        if (_nodesList.Count == 0)
        {
            _nodesList.Add(location);
        }
        // Each click that does not finish the shape appends a new floating node at the click point
        // and returns false.
        _nodesList.Add(location);

        GeometryChanged();
        return false;
    }

    internal override void MoveNode(int nodeIndex, Vector2 location, SharpDX.Size2 imageSize)
    {
        if (nodeIndex >= _nodesList.Count)
        {
            return;
        }

        _nodesList[nodeIndex] = location;
        GeometryChanged();
    }

    internal override bool IsOverRoi(Vector2 location, float renderToImageScale)
    {
        // Returns true on the first segment within tolerance, so the cost is at most one test per
        // segment.
        for (int i = _nodesList.Count - 1, j = 0; j < i; ++j)
        {
            if (IsOverLineSegment(j, location, renderToImageScale))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same projection test as a single line: the distance along the segment must lie
    /// within tolerance beyond either end, and the perpendicular distance must be below tolerance.
    /// </summary>
    private bool IsOverLineSegment(int seg, Vector2 location, float renderToImageScale)
    {
        Vector2 sToPt = location - _nodesList[seg];
        Vector2 start = _nodesList[seg];

        Vector2 end = _nodesList[seg + 1];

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


    internal override void UpdateFromRoi(RegionOfInterest roi)
    {
        if (roi.RoiType != CompatibleRoiType)
            return;

        // Rebuilds the nodes from scratch as start, then each connection point in order, then end,
        // so the node count equals ConnectionPoints.Count + 2.
        _nodesList.Clear();
        _nodesList.Add(roi.ConnectionStartPoint.ToVector2());

        for (int i = 0; i < roi.ConnectionPoints.Count; ++i)
        {
            _nodesList.Add(roi.ConnectionPoints[i].ToVector2());
        }

        _nodesList.Add(roi.ConnectionEndPoint.ToVector2());

        GeometryChanged();
    }

    internal override void ToRoi(RegionOfInterest roi)
    {
        // The type is written even when there are too few nodes, in which case the point fields
        // are left as they were.
        roi.RoiType = CompatibleRoiType;

        if (_nodesList.Count < 2)
        {
            return;
        }

        roi.ConnectionStartPoint = _nodesList[0].ToWPFPoint();
        roi.Position = roi.ConnectionStartPoint;


        // Example: 5 nodes give lastConnection 4 and three connection points, which are taken from
        // nodes 1 to 3.
        var lastConnection = _nodesList.Count - 1;
        var requiredConnectionPointCount = lastConnection - 1;
        roi.ConnectionEndPoint = _nodesList[lastConnection].ToWPFPoint();
        // Resizes the existing ConnectionPoints list in place to the required count, then
        // overwrites every entry below.
        while (roi.ConnectionPoints.Count > requiredConnectionPointCount)
        {
            roi.ConnectionPoints.RemoveAt(roi.ConnectionPoints.Count - 1);
        }

        while (roi.ConnectionPoints.Count < requiredConnectionPointCount)
        {
            roi.ConnectionPoints.Add(new System.Windows.Point());
        }

        for (int i = 0; i < requiredConnectionPointCount; ++i)
        {
            roi.ConnectionPoints[i] = _nodesList[i + 1].ToWPFPoint();
        }

    }

    internal override Vector2 GetDefaultLabelLocation(Size2F labelSize, ThermalImageLayer thermalLayer)
    {
        // Without at least one segment, the label defaults to the origin.
        if (_nodesList.Count <= 1)
        {
            return new Vector2();
        }

        Vector2 imageSizeF = new(labelSize.Width, labelSize.Height);

        // Converts the label size from draw units to image units, anchors the label at the first
        // node and confines it within the image bounds.
        imageSizeF *= thermalLayer.ScaleDrawToImage;

        RectangleF labelRect = new(_nodesList[0].X, _nodesList[0].Y, imageSizeF.X, imageSizeF.Y);

        labelRect = RenderableRoi.GeometryHelper.ConfineRectangle(labelRect, new RectangleF(0, 0, thermalLayer.BaseImageSize.Width - 1, thermalLayer.BaseImageSize.Height - 1));
        return labelRect.TopLeft;
    }

    #endregion Methods
}
