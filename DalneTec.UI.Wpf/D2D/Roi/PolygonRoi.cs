/*
 * Holds a closed free-form polygon as a list of image-space nodes, with an implied edge from the
 * last node back to the first. While it is being created, the last node is a floating node that
 * CreateMove drags with the cursor. Each click fixes that node and appends a new one, and a click
 * close to the last fixed node ends creation. IsOverRoi uses a bounding-box check followed by an
 * edge-crossing parity count. ToRoi and UpdateFromRoi map node 0 to ConnectionStartPoint and the
 * other nodes to ConnectionPoints, so the two are inverses.
 */
using System;
using System.Linq;
using DalneTec.Common.Roi;

using System.Windows;

using SharpDX;
using SharpDX.Direct2D1;

namespace DalneTec.UI.Wpf.D2D.Roi
{
    internal sealed class PolygonRoi : RenderableRoi
    {
        internal override bool AllowGuidelinesOnDrag => false;
        internal override RoiType CompatibleRoiType => RoiType.FreeForm;
        internal override bool AllowRotation => false;
        internal override bool ShapeClosed => true;
        internal override bool ShowStartMarker { get; set; }

        /// <summary>
        /// Finish distance in render pixels; CreateNextNodeClick scales it into image space with
        /// renderToImageScale.
        /// </summary>
        private const float DISP_PROXIMITY_PIXELS = 3.0f;

        /// <summary>
        /// Only the floating last node follows the cursor; with one node or none, nothing moves.
        /// </summary>
        internal override void CreateMove(Vector2 location, Size2 imageSize)
        {
            if (_nodesList.Count > 1)
                MoveNode(_nodesList.Count - 1, location, imageSize);
        }
        /// <summary>
        /// Returns true only when the polygon is finished, and false while creation continues or
        /// after it is discarded.
        /// </summary>
        internal override bool CreateNextNodeClick(Vector2 location, float renderToImageScale)
        {
            // The first click adds one node and then falls through to the code below, which leaves
            // two: the fixed start and a floating copy.
            if (_nodesList.Count == 0)
            {
                _nodesList.Add(location);
            }
            else
            {
                double paceMeasureDistanceThreshold = DISP_PROXIMITY_PIXELS * renderToImageScale;

                // Count - 2 is the last fixed node, since Count - 1 is the floating one. Clicking
                // within the threshold of it ends creation; with scale 2, that means a click
                // within 6 image pixels.
                if ((_nodesList[_nodesList.Count - 2] - location).Length() < paceMeasureDistanceThreshold)
                {
                    // The floating node is dropped before the count check. Nodes [A, floating]
                    // become [A], which is too few, so the list is cleared.
                    _nodesList.RemoveAt(_nodesList.Count - 1);

                    // Too few points to make a polygon - discard and start again
                    if (_nodesList.Count <= 1)
                    {
                        _nodesList.Clear();
                        return false;
                    }

                    return true;
                }
            }
            // Fixes the floating node at the click and appends a new floating node at the same
            // spot.
            _nodesList[_nodesList.Count - 1] = location;
            _nodesList.Add(location);
            GeometryChanged();

            return false;
        }

        /// <summary>
        /// Draws each consecutive edge, then the closing edge from the last node to the first;
        /// fewer than two nodes draws nothing. During creation the floating node takes part, so the
        /// outline follows the cursor.
        /// </summary>
        internal override void DrawRegion(DeviceContext deviceContext, SolidColorBrush regionBrush, ThermalImageLayer thermalImage)
        {
            int ints = _nodesList.Count - 1;

            if (ints < 1)
                return;

            for (int i = 0; i < ints; i++)
            {
                var p0 = thermalImage.GetRenderXYFromImageXY(_nodesList[i]);
                var p1 = thermalImage.GetRenderXYFromImageXY(_nodesList[i + 1]);
                deviceContext.DrawLine(p0, p1, regionBrush, 2);
            }

            var first = thermalImage.GetRenderXYFromImageXY(_nodesList[0]);
            var last = thermalImage.GetRenderXYFromImageXY(_nodesList[ints]);
            deviceContext.DrawLine(first, last, regionBrush, 2); //first and last point
        }

        /// <summary>
        /// Anchors the label's top-left at the node drawn highest on screen. On a tie in Y the
        /// earlier node wins, because only a strictly smaller Y replaces it.
        /// </summary>
        internal override Vector2 GetDefaultLabelLocation(Size2F labelSize, ThermalImageLayer thermalLayer)
        {
            if (_nodesList.Count <= 1)
                return new Vector2(0, 0);

            var topMostPointInRenderSpace = thermalLayer.GetRenderXYFromImageXY(_nodesList[0]);
            int topMostPointIndex = 0;

            for (int ptIndex = 1; ptIndex < _nodesList.Count; ++ptIndex)
            {
                // Window space, so Y increases down the screen
                var thisLocationInRenderSpace = thermalLayer.GetRenderXYFromImageXY(_nodesList[ptIndex]);
                if (thisLocationInRenderSpace.Y >= topMostPointInRenderSpace.Y)
                    continue;
                topMostPointIndex = ptIndex;
                topMostPointInRenderSpace = thisLocationInRenderSpace;
            }

            // The label size is given in render units and is turned into image units so it can be
            // combined with the image-space node.
            var labelSizeImageSpace = new Vector2(labelSize.Width, labelSize.Height);
            labelSizeImageSpace *= thermalLayer.ScaleDrawToImage;

            var labelLocationImageSpaceRect = new RectangleF(_nodesList[topMostPointIndex].X,
                _nodesList[topMostPointIndex].Y,
                labelSizeImageSpace.X, labelSizeImageSpace.Y);

            // GeometryHelper.ConfineRectangle is given the label rectangle and the image bounds,
            // and the top-left of its result is returned.
            labelLocationImageSpaceRect = GeometryHelper.ConfineRectangle(labelLocationImageSpaceRect,
                new RectangleF(0, 0, thermalLayer.BaseImageSize.Width - 1, thermalLayer.BaseImageSize.Height - 1));

            return labelLocationImageSpaceRect.TopLeft;
        }
        internal override bool IsOverRoi(Vector2 location, float renderToImageScale)
        {
            // Cheap rejection before the crossing count.
            if (!BoundingBox.Contains(location))
                return false;

            int ints = _nodesList.Count - 1;
            int intCount = 0;

            for (int i = 0; i < ints; ++i)
            {
                // A NaN X from GeometryHelper.IntersectLineWithRow means that edge did not count
                // as a crossing for the row at location.Y and location.X.
                var intersection = GeometryHelper.IntersectLineWithRow(_nodesList[i], _nodesList[i + 1], location.Y, location.X);
                if (!float.IsNaN(intersection.X)) intCount++;
            }

            // The closing edge from the last node to the first is tested separately, since the
            // list does not repeat node 0.
            var finalIntersection = GeometryHelper.IntersectLineWithRow(_nodesList[0], _nodesList[ints], location.Y, location.X);
            if (!float.IsNaN(finalIntersection.X)) intCount++;

            // If the number of intersections is odd, we're in the polygon
            return (intCount & 0x01) == 0x01;
        }
        /// <summary>
        /// Sets the node directly with no clamping to the image; indices at or beyond the count are
        /// ignored.
        /// </summary>
        internal override void MoveNode(int nodeIndex, Vector2 location, Size2 imageSize)
        {
            if (nodeIndex >= _nodesList.Count)
                return;

            _nodesList[nodeIndex] = location;
            GeometryChanged();
        }
        /// <summary>
        /// Writes the polygon into roi: nodes [A, B, C] give ConnectionStartPoint A,
        /// ConnectionPoints [B, C], ConnectionEndPoint A and Position A. RoiType is set even when
        /// fewer than two nodes leave the rest untouched.
        /// </summary>
        internal override void ToRoi(RegionOfInterest roi)
        {
            roi.RoiType = CompatibleRoiType;

            if (_nodesList.Count < 2) { return; }

            // N ConnectionPoints (but they're the area perimeter so 1 less than the ROI pts)
            // Final pt
            // = Count - 1 connection pts
            var polyLength = _nodesList.Count - 1;

            // Ensure correct size
            while (roi.ConnectionPoints.Count > polyLength)
                roi.ConnectionPoints.RemoveAt(roi.ConnectionPoints.Count - 1);

            // The existing ConnectionPoints list is trimmed or padded in place to Count - 1
            // entries before being overwritten.
            while (roi.ConnectionPoints.Count < polyLength)
                roi.ConnectionPoints.Add(new System.Windows.Point());

            for (int ptIndex = 0; ptIndex < polyLength; ++ptIndex)
                roi.ConnectionPoints[ptIndex] = _nodesList[ptIndex + 1].ToWPFPoint();

            // First = start [and end]
            roi.ConnectionStartPoint = _nodesList[0].ToWPFPoint();
            roi.ConnectionEndPoint = roi.ConnectionStartPoint;

            // Bounding Box. SharpDX uses Min and Max, WPF size
            roi.Width = BoundingBox.Width;
            roi.Height = BoundingBox.Height;

            // Position is the start node, not the bounding-box corner, so it need not line up with
            // Width and Height.
            roi.Position = roi.ConnectionStartPoint;
        }

        /// <summary>
        /// Rebuilds the nodes from roi, start point first and then each connection point, undoing
        /// ToRoi. A null or differently typed roi leaves the nodes untouched.
        /// </summary>
        internal override void UpdateFromRoi(RegionOfInterest roi)
        {
            if (roi is null)
                return;

            if (roi.RoiType != CompatibleRoiType)
                return;

            //1 less than length, but need the start pt back too
            _nodesList.Clear();

            _nodesList.Add(roi.ConnectionStartPoint.ToVector2());
            for (int ptIndex = 0; ptIndex < roi.ConnectionPoints.Count; ++ptIndex)
                _nodesList.Add(roi.ConnectionPoints[ptIndex].ToVector2());

            GeometryChanged();
        }
    }
}
