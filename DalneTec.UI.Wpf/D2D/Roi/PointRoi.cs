/*
 * Represents a single-pixel point region. It holds one node in image space, kept at a pixel centre
 * (integer + 0.5), and draws it as a crosshair with a gap and a small centre square. Creation
 * finishes on the first click, and CreateMove then snaps that node through MoveNode. ToRoi
 * truncates the node to its integer pixel and UpdateFromRoi adds 0.5 back, so a point survives a
 * round trip through RegionOfInterest unchanged.
 */
using DalneTec.Common.Roi;

using System.Windows;

using SharpDX;
using SharpDX.Mathematics.Interop;
using SharpDX.Direct2D1;

namespace DalneTec.UI.Wpf.D2D.Roi
{
    // Point Roi
    internal class PointRoi : RenderableRoi
    {
        internal override bool AllowGuidelinesOnDrag => false;
        internal override RoiType CompatibleRoiType => RoiType.Point;
        internal override bool AllowRotation => false;
        internal override bool ShapeClosed => false;
        internal override bool ShowStartMarker { get; set; }


        /// <summary>
        /// Arm length and gap are in render units, because DrawRegion draws after translating to
        /// the render-space centre. IsOverRoi reuses MarkerSize, scaled into image space, as its
        /// hit radius.
        /// </summary>
        const int MarkerSize = 12;
        const int CentreGap = 4;
        internal override void CreateMove(Vector2 location, Size2 imageSize)
        {
            if (_nodesList.Count == 0)
                return;

            MoveNode(0, location, imageSize);
        }
        /// <summary>
        /// Always replaces any existing node with the clicked location and returns true, so a point
        /// is finished after one click. The node is not snapped here, only by a later MoveNode.
        /// </summary>
        internal override bool CreateNextNodeClick(Vector2 location, float renderToImageScale)
        {
            _nodesList.Clear();
            _nodesList.Add(location);

            GeometryChanged();

            return true; // Finished
        }
        internal override void DrawRegion(DeviceContext deviceContext, SolidColorBrush regionBrush, ThermalImageLayer thermalImage)
        {
            if (_nodesList.Count == 0) return;

            // Left and top arms: each runs from MarkerSize to CentreGap units away from the
            // centre, leaving a gap around it.
            Vector2 p0 = new Vector2(-MarkerSize, 0);
            Vector2 p1 = new Vector2(-CentreGap, 0);
            Vector2 p2 = new Vector2(0, -MarkerSize);
            Vector2 p3 = new Vector2(0, -CentreGap);

            // The node's render position, offset by half a unit, becomes the origin through a
            // translation transform, so the arm offsets are relative to it.
            var centreXY = thermalImage.GetRenderXYFromImageXY(_nodesList[0]);

            // Need to nudge display
            deviceContext.Transform = SharpDX.Matrix3x2.Translation(centreXY + 0.5f);

            deviceContext.DrawLine(p0, p1, regionBrush, 2);
            deviceContext.DrawLine(p2, p3, regionBrush, 2);

            // Right and bottom arms, mirroring the first pair.
            p0 = new Vector2(MarkerSize, 0);
            p1 = new Vector2(CentreGap, 0);
            p2 = new Vector2(0, MarkerSize);
            p3 = new Vector2(0, CentreGap);

            deviceContext.DrawLine(p0, p1, regionBrush, 2);
            deviceContext.DrawLine(p2, p3, regionBrush, 2);

            // Central pixel
            deviceContext.DrawRectangle(new RectangleF(-0.5f, -0.5f, 1f, 1f), regionBrush, 2);

            // Restores the identity transform so later drawing on the same context is not shifted
            // to this point.
            deviceContext.Transform = SharpDX.Matrix3x2.Identity;
        }

        /// <summary>
        /// Places the label so its bottom edge sits at the point in render space. If converting
        /// back to image space gives a negative Y, the label is put at the point itself instead.
        /// </summary>
        internal override Vector2 GetDefaultLabelLocation(Size2F labelSize, ThermalImageLayer thermalLayer)
        {
            if (_nodesList.Count == 0)
                return new Vector2(0, 0);

            var thisLocationInRenderSpace = thermalLayer.GetRenderXYFromImageXY(_nodesList[0]);

            var labelLocationInRenderSpace = new Vector2(thisLocationInRenderSpace.X, thisLocationInRenderSpace.Y - labelSize.Height);

            var labelLocation = thermalLayer.GetImageXYFromRenderXY(labelLocationInRenderSpace);

            if (labelLocation.Y < 0)
                labelLocation = thermalLayer.GetImageXYFromRenderXY(new Vector2(thisLocationInRenderSpace.X, thisLocationInRenderSpace.Y));

            return labelLocation;
        }
        /// <summary>
        /// Hit test by distance in image space. The radius is MarkerSize render units scaled to
        /// image units, compared squared to skip a square root. With renderToImageScale 0.5 the
        /// radius is 6 image pixels, so a click 5 pixels away hits and one 7 away does not.
        /// </summary>
        internal override bool IsOverRoi(Vector2 location, float renderToImageScale)
        {
            float d2 = MarkerSize * renderToImageScale;
            if ((location - _nodesList[0]).LengthSquared() < d2 * d2)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Indices at or beyond the node count are ignored. For example, location (10.7, 3.2)
        /// becomes (10.5, 3.5).
        /// </summary>
        internal override void MoveNode(int nodeIndex, Vector2 location, Size2 imageSize)
        {
            if (_nodesList.Count > 0 && _nodesList.Count > nodeIndex)
            {
                // When in image space (newly added) - move the points to be at the pixel centre
                // When in region editing - they're already at pixel centre so the nudge will be lost in truncation
                _nodesList[nodeIndex] = new Vector2((int)location.X, (int)location.Y) + 0.5f;
            }
        }
        /// <summary>
        /// RoiType is written even with no node. Otherwise the pixel-centre node is truncated back
        /// to its integer pixel, so (10.5, 3.5) gives Position (10, 3), with a 1x1 size.
        /// </summary>
        internal override void ToRoi(RegionOfInterest roi)
        {
            roi.RoiType = CompatibleRoiType;
            if (_nodesList.Count == 0) return;

            var pt = new Vector2((int)(_nodesList[0].X), (int)(_nodesList[0].Y));

            roi.Position = pt.ToWPFPoint();
            roi.Width = 1;
            roi.Height = 1;
        }
        /// <summary>
        /// Ensures exactly one node, then restores the pixel centre by adding 0.5 to the stored
        /// integer position, the inverse of ToRoi. ROIs of another type are ignored.
        /// </summary>
        internal override void UpdateFromRoi(RegionOfInterest roi)
        {
            if (roi.RoiType != CompatibleRoiType)
                return;

            if (_nodesList.Count != 1)
            {
                _nodesList.Clear();
                _nodesList.Add(new Vector2());
            }

            _nodesList[0] = roi.Position.ToVector2() + 0.5f;

            GeometryChanged();
        }
    }
}
