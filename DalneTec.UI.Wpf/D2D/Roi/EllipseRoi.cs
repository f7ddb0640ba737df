/*
 * Draws an elliptical region using the inherited rectangle's corner nodes and rotation, and keeps
 * a 25-vertex polygon that approximates the ellipse for hit testing. DrawRegion builds an
 * axis-aligned ellipse at the origin in render space, then uses the device context transform to
 * rotate it and move it into place. GeometryChanged rebuilds the polygon from Width, Height,
 * RotationAngle and GeometryCentre. IsOverRoi tests a point against that polygon with an even-odd
 * crossing count, so it depends on GeometryChanged having run since the last node change.
 */
using DalneTec.UI.Wpf.D2D;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using System.Collections.Generic;

namespace DalneTec.UI.Wpf.D2D.Roi;

/// <summary>
/// Implements an elliptical region
/// </summary>
internal sealed class EllipseRoi : RectangleRoi
{
    /// <summary>
    /// The vertex count of the approximating polygon. Together with the angle step of 0.25132 rad
    /// used in GeometryChanged, 25 steps cover about 6.283 rad, which is one full turn.
    /// </summary>
    private const int CircleSegments = 25;

    private readonly List<Vector2> _shapeVertices = [];

    #region Public mutators

    internal override Common.Roi.RoiType CompatibleRoiType => Common.Roi.RoiType.Ellipse;

    internal override List<Vector2> ShapeVertices => _shapeVertices;

    internal override bool ShapeClosed => true;

    #endregion Public mutators

    #region Methods

    internal override void DrawRegion(DeviceContext deviceContext, SolidColorBrush regionBrush, ThermalImageLayer thermalImage)
    {
        // Nodes 0 and 2 are read below as opposite corners, so fewer than four nodes draws
        // nothing.
        if (_nodesList.Count < 4)
        {
            return;
        }

        _ = thermalImage.ScaleImageToDraw;

        var renderCentre = thermalImage.GetRenderXYFromImageXY(GeometryCentre);
        var renderTopLeft = thermalImage.GetRenderXYFromImageXY(_nodesList[0]);
        var renderBottomRight = thermalImage.GetRenderXYFromImageXY(_nodesList[2]);

        // Half the corner-to-corner diagonal, measured in render space. That diagonal is rotated
        // with the region, so the next step rotates it back by the negative angle to recover the
        // radii. For example, unrotated corners at (10,20) and (50,40) give (40,20), which halves
        // to radii (20,10).
        Vector2 renderWH = renderBottomRight - renderTopLeft;
        renderWH *= 0.5f;

        renderWH = RenderableRoi.GeometryHelper.RotateVectorAround(renderWH, Vector2.Zero, -_rotationAngleDegrees);


        var ellipse = new Ellipse(
            new RawVector2(),
            renderWH.X,
            renderWH.Y);

        // Rotates by the region angle, converted from degrees to radians, and then translates to
        // the render centre, so the origin-centred ellipse is drawn in place.
        var baseTransform = deviceContext.Transform = SharpDX.Matrix3x2.Transformation(1,1, _rotationAngleDegrees * (System.MathF.PI/180f),
            renderCentre.X, renderCentre.Y);
        deviceContext.DrawEllipse(ellipse, regionBrush, 2f);

        // Resets the transform so that later drawing on this shared context is not rotated or
        // shifted.
        deviceContext.Transform = SharpDX.Matrix3x2.Identity;
    }

    protected override void GeometryChanged()
    {
        base.GeometryChanged();

        // The polygon is rebuilt from scratch on every geometry change.
        _shapeVertices.Clear();

        float halfw = Width / 2f;
        float halfh = Height / 2f;

        Vector2 origin = new Vector2();
        for (int i = 0; i < CircleSegments; ++i)
        {
            // Vertex i sits at i × 0.25132 rad on the unrotated ellipse. Vertex 0 is (halfw, 0).
            var angle = i * 0.25132f;
            var vx = halfw * System.MathF.Cos(angle);
            var vy = halfh * System.MathF.Sin(angle);
            // Each vertex is rotated about the ellipse's own origin first, and only then offset to
            // the centre in image coordinates.
            _shapeVertices.Add(RenderableRoi.GeometryHelper.RotateVectorAround(new Vector2(vx, vy), origin, RotationAngle) + GeometryCentre);
        }
    }

    internal override bool IsOverRoi(Vector2 location, float renderToImageScale)
    {
        // Fast rejection: a point outside the bounding box cannot be inside the ellipse.
        if (!BoundingBox.Contains(location))
            return false;

        var lastVertex = _shapeVertices.Count - 1;
        int cnt = 0;

        // Counts the polygon edges i→i+1 for which IntersectLineWithRow reports a crossing with
        // the row through location, shown by a non-NaN X.
        for (int i = 0; i < lastVertex; ++i)
        {
            Vector2 intersection = RenderableRoi.GeometryHelper.IntersectLineWithRow(_shapeVertices[i], _shapeVertices[i + 1], location.Y, location.X);
            if (!float.IsNaN(intersection.X))
            {
                cnt++;
            }
        }

        // The closing edge, from the last vertex back to the first, completes the ring.
        Vector2 closingIntersection = RenderableRoi.GeometryHelper.IntersectLineWithRow(_shapeVertices[0], _shapeVertices[lastVertex], location.Y, location.X);
        if (!float.IsNaN(closingIntersection.X))
        {
            cnt++;
        }


        // Even-odd rule: an odd number of crossings means the point lies inside.
        return (cnt & 1) == 1; // true if odd else false
    }

    #endregion Methods
}
