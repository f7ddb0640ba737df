/*
 * Defines the shared base for region-of-interest shapes drawn with Direct2D over a thermal image
 * layer, plus geometry helpers and conversions between WPF and SharpDX points. Each subclass holds
 * its shape as a list of node vectors. The base class moves those nodes, optionally pushing them
 * back inside an image-sized boundary, and after each move recomputes a cached bounding box and
 * centre through GeometryChanged. GetRenderableFromRoi picks the subclass from a
 * RegionOfInterest's type, loads its nodes with UpdateFromRoi and keeps the source object in
 * LinkedRoi. The nested GeometryHelper supplies row intersection, rotation, rectangle confinement
 * and segment intersection tests for shape code.
 */
using DalneTec.Common.Roi;
using SharpDX;
using SharpDX.Direct2D1;
using System;
using System.Collections.Generic;

namespace DalneTec.UI.Wpf.D2D.Roi
{
    /// <summary>
    /// Class describes and render an arbitrary Roi according to the current colouring scheme
    /// on an associated image layer. This class knows nothing about about how any image displayed
    /// in its parent environment is coloured. It can be reused for each different scheme that is 
    /// applied to the thermal render parent.
    /// </summary>
    abstract class RenderableRoi
    {
        /// <summary>
        /// Node positions owned by the shape. Nodes, and ShapeVertices unless overridden, return
        /// this same list rather than a copy. Edits made through them change the shape but leave
        /// BoundingBox and GeometryCentre stale until GeometryChanged runs.
        /// </summary>
        protected List<Vector2> _nodesList = new List<Vector2>();

        internal abstract bool ShapeClosed { get; }
        internal abstract bool AllowGuidelinesOnDrag { get; }
        internal abstract bool ShowStartMarker { get; set; }
        internal abstract Common.Roi.RoiType CompatibleRoiType { get; }
        internal abstract bool AllowRotation { get; }

        // Only shapes that allow rotation override the rotation members.
        internal virtual Vector2 GetRotationNode(float displayToImageScale) => GeometryCentre;

        internal abstract void DrawRegion(DeviceContext deviceContext, SolidColorBrush regionBrush, ThermalImageLayer thermalImage);
        internal abstract void CreateMove(Vector2 location, SharpDX.Size2 imageSize);
        internal abstract bool CreateNextNodeClick(Vector2 location, float renderToImageScale);
        internal abstract void MoveNode(int nodeIndex, Vector2 location, SharpDX.Size2 imageSize);
        internal abstract bool IsOverRoi(Vector2 location, float renderToImageScale);
        internal virtual void RotateRoi(float angle) { }
        internal virtual void RotateRoiToLocation(Vector2 location) { }
        internal abstract void UpdateFromRoi(RegionOfInterest roi);
        internal abstract void ToRoi(RegionOfInterest roi);

        internal abstract Vector2 GetDefaultLabelLocation(SharpDX.Size2F labelSize, ThermalImageLayer thermalLayer);

        internal List<Vector2> Nodes
        {
            get { return _nodesList; }
        }
        /// <summary>
        /// Subclasses may override this to return vertices that differ from the editable nodes; the
        /// base version returns the node list itself.
        /// </summary>
        internal virtual List<Vector2> ShapeVertices
        {
            get { return _nodesList; }
        }

        internal RegionOfInterest LinkedRoi { get; set; }
        internal RenderableRoiLabel RoiRenderableLabel { get; set; }
        internal Size2 BaseImageSize { get; set; }

        /// <summary>
        /// Held in degrees. Only subclasses write it, and RotationAngle exposes it read-only.
        /// </summary>
        protected float _rotationAngleDegrees;
        internal float RotationAngle
        {
            get { return _rotationAngleDegrees; }
        }

        /// <summary>
        /// Cache filled only by GeometryChanged; both the box and the midpoint read as zero until
        /// it first runs.
        /// </summary>
        private RectangleF _boundingBox;
        private Vector2 _geomMid;
        internal virtual RectangleF BoundingBox
        {
            get { return _boundingBox; }
        }
        internal virtual Vector2 GeometryCentre
        {
            get { return _geomMid; }
        }

        /// <summary>
        /// Scans every node for its minimum and maximum X and Y. Nodes (2,3) and (6,1) give X=2,
        /// Y=1, width 4 and height 2. An empty list gives an all-zero rectangle instead of the
        /// inverted MaxValue/MinValue extremes.
        /// </summary>
        protected void GetBoundingBox(ref RectangleF bounds)
        {
            if (this._nodesList.Count == 0)
            {
                bounds = new RectangleF();
            }
            else
            {
                var minX = float.MaxValue;
                var maxX = float.MinValue;
                var maxY = float.MinValue;
                var minY = float.MaxValue;

                for (int i = 0; i < _nodesList.Count; i++)
                {
                    Vector2 node = _nodesList[i];
                    minX = MathF.Min(minX, node.X);
                    maxX = MathF.Max(maxX, node.X);
                    minY = MathF.Min(minY, node.Y);
                    maxY = MathF.Max(maxY, node.Y);
                }
                bounds = new RectangleF(minX, minY, maxX - minX, maxY - minY);
            }
        }

        /// <summary>
        /// Shifts every node by the same offset with no limit, then refreshes the cached box and
        /// centre.
        /// </summary>
        internal void TranslateNodes(Vector2 offset)
        {
            for (int i =0;i< _nodesList.Count;i++)
            {
                Vector2 node = _nodesList[i];
                _nodesList[i] = node + offset;
            }

            GeometryChanged();
        }

        /// <summary>
        /// Moves the nodes by offset, then pushes the whole shape back so every node lies within
        /// 0..Width and 0..Height of boundary. Only the boundary's size is used, not its X and Y.
        /// Returns the offset actually applied.
        /// </summary>
        internal Vector2 TranslateNodes(Vector2 offset, RectangleF boundary)
        {
            float rxMax = 0, rxMin = 0, ryMax = 0,ryMin = 0;

            for (int i = 0; i < _nodesList.Count; i++)
            {
                Vector2 node = _nodesList[i];
                Vector2 nodeTemp = node + offset;
                // rxMax grows to the largest distance any node lies left of zero, and rxMin falls
                // to the largest negative overshoot past Width. With Width 100 and nodes moved to
                // X=-5 and X=20, rxMax is 5 and rxMin is 0, so the shape is pushed 5 to the right.
                // A shape wider than the boundary gets both terms, which partly cancel.
                rxMax = MathF.Max(rxMax, -nodeTemp.X);
                rxMin = Math.Min(rxMin, boundary.Width - nodeTemp.X);
                ryMax = MathF.Max(ryMax, -(nodeTemp.Y));
                ryMin = Math.Min(ryMin, boundary.Height - (nodeTemp.Y));
                _nodesList[i] = nodeTemp;
            }

            float offsetX = rxMax + rxMin;
            float offsetY = ryMax + ryMin;
            Vector2 totalOffset = new Vector2(offsetX,offsetY);

            // Skips the corrective pass when no node overshoots.
            if(totalOffset.LengthSquared() > 0)
                TranslateNodes(totalOffset);

            GeometryChanged();

            // An offset of (10,0) corrected by (-5,0) returns (5,0), the net movement the nodes
            // received.
            return offset + totalOffset;
        }

        /// <summary>
        /// Virtual so subclasses can refresh extra derived data. An override must still call this
        /// base version, or BoundingBox and GeometryCentre stay stale.
        /// </summary>
        protected virtual void GeometryChanged()
        {
            GetBoundingBox(ref _boundingBox);
            // This is the centre of the box, not the average of the nodes; a box of (2,1,4,2)
            // gives (4,2).
            _geomMid = new Vector2(_boundingBox.X + _boundingBox.Width / 2f, _boundingBox.Y + _boundingBox.Height / 2f);
        }

        /// <summary>
        /// Returns null for a null roi or for a type outside the six handled cases.
        /// </summary>
        internal static RenderableRoi? GetRenderableFromRoi(RegionOfInterest roi)
        {
            if(roi == null) return null;

            RenderableRoi? renderable;
            switch(roi.RoiType)
            {
                case RoiType.Rectangle:
                    renderable = new RectangleRoi();
                    break;
                case RoiType.Ellipse:
                    renderable = new EllipseRoi();
                    break;
                case RoiType.Line:
                    renderable = new LineRoi();
                    // Dynamic line ROIs show their start marker; the flag is set before
                    // UpdateFromRoi loads the nodes.
                    if (roi.IsDynamicRoi)
                        renderable.ShowStartMarker = true;
                    break;
                case RoiType.Polyline:
                    renderable = new MultiLineRoi();
                    break;
                case RoiType.FreeForm:
                    renderable = new PolygonRoi();
                    break;
                case RoiType.Point:
                    renderable = new PointRoi();
                    break;
                default:
                    return null;
            }

            // Nodes are loaded from the roi first, and only then is the roi kept in LinkedRoi.
            renderable.UpdateFromRoi(roi);
            renderable.LinkedRoi = roi;

            return renderable;
        }

        internal static class GeometryHelper
        {
            /// <summary>
            /// Multiplier that converts degrees to radians.
            /// </summary>
            public const float PiOver180 = (float)(Math.PI / 180);

            /// <summary>
            /// Finds where segment p1-p2 crosses the horizontal row y by linear interpolation. For
            /// p1 (0,0), p2 (4,8) and y 2, the fraction is 0.25, giving (1,2). A horizontal
            /// segment, or a row outside the segment's Y range, gives NaN in both components, so
            /// callers must test for NaN.
            /// </summary>
            public static Vector2 IntersectLineWithRow(Vector2 p1, Vector2 p2, float y)
            {
                float x1 = p1.X, x2 = p2.X, y1 = p1.Y, y2 = p2.Y, ys = y;

                // Check if the line is horizontal
                if (y2 - y1 == 0.0f)
                {
                    return new Vector2(float.NaN, float.NaN);
                }

                // get the interpolated distance along the line at which the intersection will occur
                float dy = (ys - y1) / (y2 - y1);
                // check bounds
                if (dy < 0 || dy > 1)
                    return new Vector2(float.NaN, float.NaN);

                float newX = x1 + dy * (x2 - x1);
                // Recomputed from the fraction rather than copied from y, so it can differ from y
                // by float rounding.
                float newY = y1 + dy * (y2 - y1);
                return new Vector2(newX, newY);
            }

            /// <summary>
            /// Works like the overload above, but also returns NaN when the crossing lies right of
            /// xLimit; a crossing exactly at xLimit is kept.
            /// </summary>
            public static Vector2 IntersectLineWithRow(Vector2 p1, Vector2 p2, float y, float xLimit)
            {
                float x1 = p1.X, x2 = p2.X, y1 = p1.Y, y2 = p2.Y, ys = y;

                // Check if the line is horizontal
                if (y2 - y1 == 0.0f)
                {
                    return new Vector2(float.NaN, float.NaN);
                }

                // get the interpolated distance along the line at which the intersection will occur
                float dy = (ys - y1) / (y2 - y1);
                // check bounds
                if (dy < 0 || dy > 1)
                {
                    return new Vector2(float.NaN, float.NaN);
                }

                float newX = x1 + dy * (x2 - x1);

                if(newX > xLimit)
                {
                    return new Vector2(float.NaN, float.NaN);
                }

                float newY = y1 + dy * (y2 - y1);


                return new Vector2(newX, newY);
            }

            /// <summary>
            /// Returns the cosine and sine of the angle, so 0 degrees gives (1,0) and 90 degrees
            /// gives about (0,1).
            /// </summary>
            public static Vector2 GetRotatedUnitVector(float degrees)
            {
                degrees *= PiOver180;
                return new Vector2()
                {
                    X = MathF.Cos(degrees),
                    Y = MathF.Sin(degrees)
                };
            }

            /// <summary>
            /// Applies the 2D rotation matrix to the vector's offset from centre, then adds centre
            /// back. Rotating (2,0) around (0,0) by 90 degrees gives about (0,2).
            /// </summary>
            public static Vector2 RotateVectorAround(Vector2 vector, Vector2 centre, float degrees)
            {
                degrees *= PiOver180;
                Vector2 v = vector - centre;

                return new Vector2
                {
                    X = MathF.Cos(degrees) * v.X - MathF.Sin(degrees) * v.Y,
                    Y = MathF.Sin(degrees) * v.X + MathF.Cos(degrees) * v.Y
                } + centre;
            }

            /// <summary>
            /// Moves a rectangle inside bounds without resizing it. The top-left is corrected first
            /// and the bottom-right second, so a rectangle larger than bounds ends up aligned to
            /// the bottom-right edge and sticks out at the top-left. With bounds 0..100, a
            /// rectangle at X=-3 and width 10 gives offX of -3, and X becomes 0.
            /// </summary>
            public static RectangleF ConfineRectangle(RectangleF rectangle, RectangleF bounds)
            {
                var topLeft = rectangle.TopLeft;
                var offX = Math.Min(topLeft.X - bounds.X, 0f);
                rectangle.X -= offX;
                var offY = Math.Min(topLeft.Y - bounds.Y, 0f);
                rectangle.Y -= offY;

                var bottomRight = rectangle.BottomRight;
                var boundsbottomRight = bounds.BottomRight;
                var newoffX2 = Math.Min(boundsbottomRight.X - bottomRight.X, 0f);
                rectangle.X += newoffX2;
                var newoffY2 = Math.Min(boundsbottomRight.Y - bottomRight.Y, 0f);
                rectangle.Y += newoffY2;

                return rectangle;
            }

            /// <summary>
            /// Runs the orientation test for two segments: they cross when each segment's endpoints
            /// lie on opposite sides of the other. Touching endpoints and overlapping collinear
            /// segments also count as intersecting.
            /// </summary>
            public static bool DoLinesIntersect(Vector2 l1Start, Vector2 l1End, Vector2 l2Start, Vector2 l2End)
            {
                int orientation(Vector2 p, Vector2 q, Vector2 r)
                {
                    // This is the sign of the cross product of pq and qr. Collinear needs an exact
                    // zero, with no tolerance.
                    float val = (q.Y - p.Y) * (r.X - q.X) - (q.X - p.X) * (r.Y - q.Y);
                    if (val == 0) return 0; // Collinear
                    return (val > 0) ? 1 : 2; // Clockwise or counterclockwise
                }

                // Only valid for collinear points. It tests whether q projects between p and r,
                // with dot(pq,pr) in 0..|pr|^2.
                bool onSegment(Vector2 p, Vector2 q, Vector2 r)
                {
                    Vector2 pq = q - p;
                    Vector2 pr = r - p;
                    float temp = Vector2.Dot(pq, pr);
                    return temp >= 0 && temp <= pr.LengthSquared();
                }

                Vector2 p1 = l1Start, q1 = l1End, p2 = l2Start, q2 = l2End;

                int o1 = orientation(p1, q1, p2);
                int o2 = orientation(p1, q1, q2);
                int o3 = orientation(p2, q2, p1);
                int o4 = orientation(p2, q2, q1);

                if (o1 != o2 && o3 != o4)
                    return true;

                // Special Cases - Collinear lines that overlap
                if (o1 == 0 && onSegment(p1, p2, q1)) return true;
                if (o2 == 0 && onSegment(p1, q2, q1)) return true;
                if (o3 == 0 && onSegment(p2, p1, q2)) return true;
                if (o4 == 0 && onSegment(p2, q1, q2)) return true;

                return false; // Doesn't fall in any of the above categories
            }
        }
    }


    /// <summary>
    /// Converts between WPF double-precision points and SharpDX float vectors; converting to
    /// Vector2 narrows each coordinate to float.
    /// </summary>
    internal static class WindowsPointVectorInteropExtensions
    {
        internal static Vector2 ToVector2(this System.Windows.Point point)  => new Vector2((float)point.X, (float)point.Y);

        internal static System.Windows.Point ToWPFPoint(this Vector2 vector) => new System.Windows.Point(vector.X, vector.Y);
    }
}
