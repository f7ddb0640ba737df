/*
 * Stamps the cached max and min markers at two image pixel positions on each draw, rebuilding the
 * cache first when flagged. Pixel positions are mapped to render coordinates through the image
 * layer, and both blits are clipped to the image's drawing area.
 */
using DBitmapInterpolationMode = SharpDX.Direct2D1.BitmapInterpolationMode;
using DAntialiasMode = SharpDX.Direct2D1.AntialiasMode;
using DBitmap = SharpDX.Direct2D1.Bitmap;
using DBitmap1 = SharpDX.Direct2D1.Bitmap1;
using DBitmapOptions = SharpDX.Direct2D1.BitmapOptions;
using DBitmapProperties1 = SharpDX.Direct2D1.BitmapProperties1;
using DCapStyle = SharpDX.Direct2D1.CapStyle;
using DDashStyle = SharpDX.Direct2D1.DashStyle;
using DDeviceContext = SharpDX.Direct2D1.DeviceContext;
using DImage = SharpDX.Direct2D1.Image;
using DMatrix3x2 = SharpDX.Matrix3x2;
using DPixelFormat = SharpDX.Direct2D1.PixelFormat;
using DRectangleF = SharpDX.RectangleF;
using DRenderTarget = SharpDX.Direct2D1.RenderTarget;
using DSolidColorBrush = SharpDX.Direct2D1.SolidColorBrush;
using DStrokeStyle = SharpDX.Direct2D1.StrokeStyle;
using DStrokeStyleProperties = SharpDX.Direct2D1.StrokeStyleProperties;
using DVector2 = SharpDX.Vector2;
using DVector3 = SharpDX.Vector3;

namespace DalneTec.UI.Wpf.D2D
{
    /// <summary>
    /// Integer image-pixel positions; the layer draws nothing while MinMaxPoints is null.
    /// </summary>
    public class MinMaxPoint
    {
        public SharpDX.Point MinPoint { get; set; }
        public SharpDX.Point MaxPoint { get; set; }

        public MinMaxPoint(SharpDX.Point minPoint, SharpDX.Point maxPoint)
        {
            MinPoint = minPoint;
            MaxPoint = maxPoint;
        }
    }

    internal sealed class MinMaxMarkerLayer : MinMaxMarkerBaseLayer
    {
        public MinMaxPoint MinMaxPoints { get; set; }

        internal override void D2DDraw(DDeviceContext deviceContext)
        {
            if (_redrawMarkers)
            {
                _redrawMarkers = false;
                DisposeResources();
                DrawMarkers(deviceContext);
            }

            // must have been removed from a collection
            if (_markerCache == null || MinMaxPoints == null)
            {
                return;
            }

            // translation values represent the upper-left corner of the marker cell
            int midMarkerSize = MarkerSize / 2;
            // Adding 0.5 aims at the pixel centre, and subtracting half the marker then centres
            // the cell on it: for pixel (10, 4) and size 21, the cell's corner is the render
            // position of (10.5, 4.5) minus (10, 10).
            DVector2 translation = new DVector2((float)MinMaxPoints.MaxPoint.X + 0.5f, (float)MinMaxPoints.MaxPoint.Y + 0.5f);
            DVector2 translation2 = new DVector2((float)MinMaxPoints.MinPoint.X + 0.5f, (float)MinMaxPoints.MinPoint.Y + 0.5f);
            DVector2 half = new DVector2(midMarkerSize, midMarkerSize);
            translation = _imageLayer.GetRenderXYFromImageXY(translation) - half;
            translation2 = _imageLayer.GetRenderXYFromImageXY(translation2) - half;

            // draw max marker first & then min over the top - make them the same visually if they intersect
            deviceContext.PushAxisAlignedClip(_imageLayer.DrawingLocation, DAntialiasMode.Aliased);
            deviceContext.Transform = DMatrix3x2.Translation(translation);
            // Only a translation is set and no destination rectangle is given, so the cell is
            // copied unscaled; nearest-neighbour keeps its edges sharp.
            deviceContext.DrawBitmap(_markerCache, 1f, DBitmapInterpolationMode.NearestNeighbor, _maxMarkerSource);
            deviceContext.Transform = DMatrix3x2.Translation(translation2);
            deviceContext.DrawBitmap(_markerCache, 1f, DBitmapInterpolationMode.NearestNeighbor, _minMarkerSource);
            // Reset before popping the clip so the context is left untransformed for other layers.
            deviceContext.Transform = DMatrix3x2.Identity;
            deviceContext.PopAxisAlignedClip();
            _renderRequired = false;
        }
    }
}
