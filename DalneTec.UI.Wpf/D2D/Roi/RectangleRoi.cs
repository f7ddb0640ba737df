/*
 * Holds a rotatable rectangle as four image-space corners, kept in the order top-left, top-right,
 * bottom-right, bottom-left relative to its own rotated axes, plus a width, a height and a
 * rotation angle in degrees. Creation starts with a 5x5 rectangle and a fifth anchor node at the
 * first click. CreateMove keeps one corner on that anchor and drags the opposite one, and the
 * second click drops the anchor. Corner drags go through MoveNodes, which keeps the opposite
 * corner fixed and enforces the minimum size. ToRoi stores the unrotated top-left plus size and
 * angle, and UpdateFromRoi rebuilds the corners from them and rotates about the centre.
 */
using System;
using System.Linq;
using System.Windows;

using SharpDX;
using DalneTec.Common.Roi;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;

namespace DalneTec.UI.Wpf.D2D.Roi
{
    internal class RectangleRoi : RenderableRoi
    {
        /// <summary>
        /// Smallest width and height in image units; MoveNodes clamps to them, and a new rectangle
        /// starts at this size.
        /// </summary>
        const float MinRectWidth = 5;
        const float MinRectHeight = 5;

        private float _width = MinRectWidth;
        private float _height = MinRectHeight;

        internal float Width { get => _width; set { _width = value; } }
        internal float Height { get => _height; set { _height = value; } }

        /// <summary>
        /// Rotation is refused while the rectangle has no nodes or when LinkedRoi.IsTargetRoi is
        /// true.
        /// </summary>
        internal override bool AllowRotation => (_nodesList.Count == 0 || this.LinkedRoi.IsTargetRoi == true) ? false : true;
        internal override bool AllowGuidelinesOnDrag => (_nodesList.Count == 0) ? false : true;

        internal override bool ShapeClosed => true;

        internal override RoiType CompatibleRoiType => RoiType.Rectangle;
        internal override bool ShowStartMarker { get; set; }

        /// <summary>
        /// Returns the rotation handle: the midpoint of the top edge (node 0 plus half the width
        /// along the rotated right axis), moved 18 display units against the down axis and scaled
        /// into image space. At angle 0, with node 0 at (10, 10), width 20 and scale 0.5, this
        /// gives (20, 1).
        /// </summary>
        internal override Vector2 GetRotationNode(float displayToImageScale)
        {
            var rotationQuat = Quaternion.RotationYawPitchRoll(0, 0, _rotationAngleDegrees * (float)(Math.PI / 180.0));
            var rotVector = Vector2.Transform(new Vector2(1, 0), rotationQuat);
            var vectorOut = new Vector2(-rotVector.Y, rotVector.X);

            if (_nodesList.Count == 0) return new Vector2();

            return _nodesList[0] + rotVector * _width * 0.5f - vectorOut * 18 * displayToImageScale;
        }

        /// <summary>
        /// Takes the smallest X and the smallest Y over all nodes in render space separately, which
        /// is the top-left of the axis-aligned bounds and not always a corner once rotated. It puts
        /// the label just above that point, passes the label rectangle and image bounds to
        /// GeometryHelper.ConfineRectangle, and returns the top-left of the result.
        /// </summary>
        internal override Vector2 GetDefaultLabelLocation(Size2F labelSize, ThermalImageLayer thermalLayer)
        {
            var topLeftInRenderSpace = thermalLayer.GetRenderXYFromImageXY(_nodesList[0]);
            for (int pointIndex = 1; pointIndex < _nodesList.Count; ++pointIndex)
            {
                var renderSpacePtN = thermalLayer.GetRenderXYFromImageXY(_nodesList[pointIndex]);
                topLeftInRenderSpace = Vector2.Min(topLeftInRenderSpace, renderSpacePtN);
            }

            var labelLocationInImageSpace = thermalLayer.GetImageXYFromRenderXY(new Vector2(topLeftInRenderSpace.X, topLeftInRenderSpace.Y - labelSize.Height));

            // Compute the label size in image space
            var labelSizeImageSpace = new Vector2(labelSize.Width, labelSize.Height);
            labelSizeImageSpace *= thermalLayer.ScaleDrawToImage;

            var labelLocationImageSpaceRect = new RectangleF(labelLocationInImageSpace.X, labelLocationInImageSpace.Y,
                labelSizeImageSpace.X, labelSizeImageSpace.Y);

            labelLocationImageSpaceRect = GeometryHelper.ConfineRectangle(labelLocationImageSpaceRect,
                new RectangleF(0, 0, thermalLayer.BaseImageSize.Width - 1, thermalLayer.BaseImageSize.Height - 1));

            return labelLocationImageSpaceRect.TopLeft;
        }

        /// <summary>
        /// Acts only during creation, when node 4 holds the first click. The cursor's quadrant
        /// relative to that anchor decides which corner sits on the anchor, and the diagonally
        /// opposite corner is dragged to the cursor, so indices keep their corner roles whichever
        /// way the user drags. Below-right of the anchor pins node 0 and drags node 2; above-left
        /// pins node 2 and drags node 0.
        /// </summary>
        internal override void CreateMove(Vector2 location, Size2 imageSize)
        {
            if (_nodesList.Count == 5)
            {
                int selectedNode = 0;
                int oppositeNode = 2;

                Vector2 lockNode = _nodesList[4];

                if (location.X < lockNode.X)
                {
                    if (location.Y < lockNode.Y)
                    {
                        selectedNode = 2;
                        oppositeNode = 0;
                    }
                    else
                    {
                        selectedNode = 1;
                        oppositeNode = 3;
                    }
                }
                else
                {
                    if (location.Y < lockNode.Y)
                    {
                        selectedNode = 3;
                        oppositeNode = 1;
                    }
                }

                _nodesList[selectedNode] = lockNode;
                MoveNodes(oppositeNode, location);
            }
        }

        /// <summary>
        /// Corner indices go clockwise on screen at angle 0, so bottom-right is 2 and bottom-left
        /// is 3.
        /// </summary>
        const int NodeTopLeft = 0;
        const int NodeTopRight = 1;
        const int NodeBottomLeft = 3;
        const int NodeBottomRight = 2;

        /// <summary>
        /// Moves corner selectedNode towards location while the diagonally opposite corner stays
        /// fixed, then recomputes the other two corners and the stored size. The offset from the
        /// fixed corner is projected onto the rotated axes and clamped to the minimum size; for a
        /// left or top corner the projection must be negative, hence the Min against the negated
        /// minimum. At angle 0, dragging node 2 to (12, 30) with node 0 at (10, 10) gives width 5
        /// (clamped from 2) and height 20.
        /// </summary>
        private void MoveNodes(int selectedNode, Vector2 location)
        {
            // A roll about Z by the angle gives the rotated right axis, and (-y, x) of it is the
            // rotated down axis, which is (0, 1) at angle 0 since image Y grows downwards.
            var rotationQuat = Quaternion.RotationYawPitchRoll(0, 0, _rotationAngleDegrees * (float)Math.PI / 180.0f);
            var vectorToRight = Vector2.Transform(new Vector2(1, 0), rotationQuat);
            var vectorDown = new Vector2(-vectorToRight.Y, vectorToRight.X);

            int oppositeNode = 0;
            int widthNode = 0;
            int heightNode = 0;
            bool negX = false;
            bool negY = false;

            switch (selectedNode)
            {
                case NodeTopLeft:
                    oppositeNode = NodeBottomRight;
                    widthNode = NodeBottomLeft;
                    heightNode = NodeTopRight;
                    negX = true;
                    negY = true;
                    break;
                case NodeTopRight:
                    oppositeNode = NodeBottomLeft;
                    widthNode = NodeBottomRight;
                    heightNode = NodeTopLeft;
                    negY = true;
                    break;
                case NodeBottomLeft:
                    oppositeNode = NodeTopRight;
                    widthNode = NodeTopLeft;
                    heightNode = NodeBottomRight;
                    negX = true;
                    break;
                case NodeBottomRight:
                    oppositeNode = NodeTopLeft;
                    widthNode = NodeTopRight;
                    heightNode = NodeBottomLeft;
                    break;
            }

            var newVector = (location - (_nodesList[oppositeNode]));

            float newWidth = negX ? Math.Min(-MinRectWidth, Vector2.Dot(vectorToRight, newVector)) : Math.Max(MinRectWidth, Vector2.Dot(vectorToRight, newVector));
            float newHeight = negY ? Math.Min(-MinRectHeight, Vector2.Dot(vectorDown, newVector)) : Math.Max(MinRectHeight, Vector2.Dot(vectorDown, newVector));

            // Width and height keep their sign here so the recomputed corners land on the correct
            // side of the fixed corner; only the stored _width and _height take absolute values.
            _nodesList[widthNode] = _nodesList[oppositeNode] + newWidth * vectorToRight;
            _nodesList[heightNode] = _nodesList[oppositeNode] + newHeight * vectorDown;
            _nodesList[selectedNode] = _nodesList[oppositeNode] + newHeight * vectorDown + newWidth * vectorToRight;

            var newDims = Vector2.Abs(new Vector2(newWidth, newHeight));

            _width = newDims.X;
            _height = newDims.Y;
            GeometryChanged();
        }

        /// <summary>
        /// The first click builds a 5x5 rectangle at the location and appends a fifth node copying
        /// it as the anchor for CreateMove, returning false so creation continues. The second click
        /// removes the anchor and returns true; the size is whatever the last CreateMove left.
        /// </summary>
        internal override bool CreateNextNodeClick(Vector2 location, float renderToImageScale)
        {
            if (_nodesList.Count == 0)
            {
                _nodesList.Add(location);
                _nodesList.Add(new Vector2(location.X + MinRectWidth, location.Y));
                _nodesList.Add(new Vector2(location.X + MinRectWidth, location.Y + MinRectHeight));
                _nodesList.Add(new Vector2(location.X, location.Y + MinRectHeight));
                _nodesList.Add(location);
                GeometryChanged();

                return false;
            }
            else
            {
                _nodesList.RemoveAt(4);

                GeometryChanged();

                return true;
            }
        }

        /// <summary>
        /// Draws the four corner-to-corner edges in render space; node 4, present only during
        /// creation, is not drawn.
        /// </summary>
        internal override void DrawRegion(DeviceContext deviceContext, SolidColorBrush regionBrush, ThermalImageLayer thermalImage)
        {
            if (_nodesList.Count < 4) return;

            Span<Vector2> lineArray = stackalloc Vector2[5];

            lineArray[0] = thermalImage.GetRenderXYFromImageXY(_nodesList[0]);
            lineArray[1] = thermalImage.GetRenderXYFromImageXY(_nodesList[1]);
            lineArray[2] = thermalImage.GetRenderXYFromImageXY(_nodesList[2]);
            lineArray[3] = thermalImage.GetRenderXYFromImageXY(_nodesList[3]);

            deviceContext.DrawLine(lineArray[0], lineArray[1], regionBrush, 2);
            deviceContext.DrawLine(lineArray[1], lineArray[2], regionBrush, 2);
            deviceContext.DrawLine(lineArray[2], lineArray[3], regionBrush, 2);
            deviceContext.DrawLine(lineArray[3], lineArray[0], regionBrush, 2);
        }

        /// <summary>
        /// Tries the move, and if the new BoundingBox is not wholly inside the image rectangle,
        /// repeats the move with the node's previous position to undo it.
        /// </summary>
        internal override void MoveNode(int nodeIndex, Vector2 location, Size2 imageSize)
        {
            var lastLocation = _nodesList[nodeIndex];

            MoveNodes(nodeIndex, location);
            RectangleF boundingBox = this.BoundingBox;
            RectangleF imageRect = new RectangleF(0, 0, imageSize.Width, imageSize.Height);
            imageRect.Contains(ref boundingBox, out bool contains);
            if (contains == false)
                MoveNodes(nodeIndex, lastLocation);
        }
        /// <summary>
        /// Adds angle to the stored angle and wraps it, then turns every node about GeometryCentre
        /// by the whole stored angle rather than by angle alone. UpdateFromRoi depends on this: it
        /// first lays the corners out unrotated with the angle at 0, so the full angle is applied
        /// once.
        /// </summary>
        internal override void RotateRoi(float angle)
        {
            _rotationAngleDegrees += angle;

            CorrectRotationAngle();

            var rotationQuat = Quaternion.RotationYawPitchRoll(0, 0, _rotationAngleDegrees * (float)(Math.PI / 180.0));

            var origin = GeometryCentre;

            for (int i = 0; i < _nodesList.Count; i++)
            {
                _nodesList[i] = Vector2.Transform(_nodesList[i] - origin, rotationQuat) + origin;
            }
            GeometryChanged();
        }

        /// <summary>
        /// Sets the angle so the top edge faces the cursor: Atan2(dx, -dy) is 0 with the cursor
        /// straight above the centre and grows clockwise on screen. The result is snapped to the
        /// nearest 5 degrees (16.7 becomes 15), and the nodes are turned only by the change from
        /// the previous angle.
        /// </summary>
        internal override void RotateRoiToLocation(Vector2 location)
        {
            var origin = GeometryCentre;
            var newAngle = MathF.Atan2((location.X - origin.X), (origin.Y - location.Y)) * 180f / MathF.PI;
            //snap to nearest 5
            int snappedAngle = (int)MathF.Floor(0.5f + newAngle / 5f) * 5;

            newAngle = snappedAngle;

            var angleChange = newAngle - _rotationAngleDegrees;
            _rotationAngleDegrees = newAngle;

            CorrectRotationAngle();

            var rotationQuat = Quaternion.RotationYawPitchRoll(0, 0, angleChange * (float)(Math.PI / 180.0));

            for (int i = 0; i < _nodesList.Count; i++)
            {
                _nodesList[i] = Vector2.Transform(_nodesList[i] - origin, rotationQuat) + origin;
            }
            GeometryChanged();
        }

        /// <summary>
        /// Wraps the angle towards -180 to 180 with a single 360 step, so 190 becomes -170.
        /// </summary>
        private void CorrectRotationAngle()
        {
            if (_rotationAngleDegrees < -180) _rotationAngleDegrees += 360;
            if (_rotationAngleDegrees > 180) _rotationAngleDegrees -= 360;
        }

        /// <summary>
        /// Counts how many of the four edges give a non-NaN Y from
        /// GeometryHelper.IntersectLineWithRow for the row at location.Y and location.X, and
        /// reports a hit only when exactly one does.
        /// </summary>
        internal override bool IsOverRoi(Vector2 location, float renderToImageScale)
        {
            var l1 = GeometryHelper.IntersectLineWithRow(_nodesList[0], _nodesList[1], location.Y, location.X);
            var l2 = GeometryHelper.IntersectLineWithRow(_nodesList[1], _nodesList[2], location.Y, location.X);
            var l3 = GeometryHelper.IntersectLineWithRow(_nodesList[2], _nodesList[3], location.Y, location.X);
            var l4 = GeometryHelper.IntersectLineWithRow(_nodesList[3], _nodesList[0], location.Y, location.X);

            var intCount = (!float.IsNaN(l1.Y) ? 1 : 0) + (!float.IsNaN(l2.Y) ? 1 : 0) + (!float.IsNaN(l3.Y) ? 1 : 0) + (!float.IsNaN(l4.Y) ? 1 : 0);

            if (intCount == 1)
                return true;

            return false;
        }
        /// <summary>
        /// Lays the four corners out axis-aligned, with roi.Position as the top-left and roi's
        /// width and height, resets the angle to 0, then lets RotateRoi turn them about the centre
        /// by roi.RotationAngle. A fifth creation anchor is dropped, because the list is rebuilt
        /// unless it holds exactly four nodes.
        /// </summary>
        internal override void UpdateFromRoi(RegionOfInterest roi)
        {
            if (roi.RoiType != CompatibleRoiType)
                return;

            _width = (float)roi.Width;
            _height = (float)roi.Height;

            if (_nodesList.Count != 4)
            {
                _nodesList.Clear();
                _nodesList.Add(new Vector2());
                _nodesList.Add(new Vector2());
                _nodesList.Add(new Vector2());
                _nodesList.Add(new Vector2());
            }

            //make vectors pointing right and down
            Vector2 testDir = new Vector2(1, 0);
            Vector2 outDir = new Vector2(-testDir.Y, testDir.X);

            //build a rectangle pointing right
            _nodesList[0] = new Vector2((float)roi.Position.X, (float)roi.Position.Y);
            _nodesList[1] = _nodesList[0] + _width * testDir;
            _nodesList[3] = _nodesList[0] + _height * outDir;
            _nodesList[2] = _nodesList[0] + _height * outDir + _width * testDir;
            _rotationAngleDegrees = 0;
            GeometryChanged();

            RotateRoi((float)(roi.RotationAngle));
            //this wil set the nodes to our rectangle rotated by rotationAngle
        }
        /// <summary>
        /// GeometryChanged runs before GeometryCentre is read. Size and angle are written, then the
        /// unrotated top-left: node 0 turned back by the angle about GeometryCentre, which is the
        /// Position UpdateFromRoi expects. Any node count other than four, such as during creation,
        /// gives Position (0, 0).
        /// </summary>
        internal override void ToRoi(RegionOfInterest roi)
        {
            GeometryChanged();

            roi.RoiType = CompatibleRoiType;
            roi.Width = _width;
            roi.Height = _height;
            roi.RotationAngle = _rotationAngleDegrees;
            if (_nodesList.Count != 4) { roi.Position = new System.Windows.Point(); return; }

            Vector2 offset = GeometryHelper.RotateVectorAround(_nodesList[0], GeometryCentre, -_rotationAngleDegrees);
            roi.Position = new System.Windows.Point(offset.X, offset.Y);
        }
    }
}
