/*
 * Draws one dashed green cross marker at every image pixel listed in ProfilePoints, on top of a
 * ThermalImageLayer. It follows the same scheme as the min/max marker layers: a two-cell cache
 * bitmap is built on the first draw or after a size, width or render-target change, and each point
 * blits from it with a translation, clipped to the image area. UpdateProfileMarkers turns a linear
 * pixel index into a point and appends it; RedrawNow asks for a render. D2DRenderTargetChanged
 * must run before drawing, since it supplies the image layer or throws.
 */
using System;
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
using SharpDX;
using SharpDX.Mathematics.Interop;
using System.Collections.Generic;
using SharpDX.DXGI;

namespace DalneTec.UI.Wpf.D2D
{
    internal sealed class ProfilelineMarkerLayer : D2DLayer
    {
        /// <summary>
        /// Image pixel coordinates; UpdateProfileMarkers only appends, so points build up until the
        /// list is cleared or replaced through this property.
        /// </summary>
        public List<Point> ProfilePoints { get; set; } = new();

        internal bool _redrawMarkers = true;
        internal DBitmap1 _markerCache;
        private Size2 _cacheBitmapSize;
        internal RectangleF _profileLineMarkerSource;

        internal ThermalImageLayer _imageLayer;
        internal bool _renderRequired = false;

        private int _markerSize = 21;
        public int MarkerSize
        {
            get { return _markerSize; }
            set
            {
                // Forced odd so the marker has a centre pixel: 20 and 21 both give 21.
                _markerSize = 2 * (value >> 1) + 1;
                _redrawMarkers = true;
            }
        }

        private float _markerLineWidth = 3f;
        public float MarkerLineWidth
        {
            get { return _markerLineWidth; }
            set
            {
                _markerLineWidth = value;
                _redrawMarkers = true;
            }
        }

        public override bool RequiresRender
        {
            get { return _renderRequired; }
        }

        public override bool Visible { get; set; }

        private void DisposeResources()
        {
            _markerCache?.Dispose();
            _markerCache = null;
        }

        public override void Dispose()
        {
            DisposeResources();
        }

        internal override void D2DDraw(DDeviceContext deviceContext)
        {

            if (_redrawMarkers)
            {
                _redrawMarkers = false;
                DisposeResources();
                DrawMarkers(deviceContext);
            }

            // must have been removed from a collection
            if (_markerCache == null)
            {
                return;
            }

            // clip to the area where the image is actually rendered
            deviceContext.PushAxisAlignedClip(_imageLayer.DrawingLocation, SharpDX.Direct2D1.AntialiasMode.Aliased);
            // MarkerSize is odd, so halving it (10 for 21) gives the offset from the cell corner
            // to its centre pixel.
            int halfMarkerSize = MarkerSize / 2;
            DVector2 half = new DVector2(halfMarkerSize, halfMarkerSize);

            for (int i = 0; i < ProfilePoints.Count; ++i)
            {
                // Adding 0.5 targets the pixel centre before mapping to render space; subtracting
                // half then puts the marker's centre there, e.g. pixel (3, 7) maps (3.5, 7.5) and
                // shifts by (-10, -10) for size 21.
                DVector2 translation = new DVector2((float)ProfilePoints[i].X + 0.5f, (float)ProfilePoints[i].Y + 0.5f);
                translation = _imageLayer.GetRenderXYFromImageXY(translation) - half;
                deviceContext.Transform = DMatrix3x2.Translation(translation);
                // No destination rectangle is given, so the source region is copied unscaled at
                // the translated origin.
                deviceContext.DrawBitmap(_markerCache, 1f, DBitmapInterpolationMode.NearestNeighbor, _profileLineMarkerSource);
            }
            // Reset after the loop so the last translation does not affect later drawing.
            deviceContext.Transform = DMatrix3x2.Identity;

            deviceContext.PopAxisAlignedClip();
            _renderRequired = false;
        }

        /// <summary>
        /// The cache is bound to the old device context, so it is released and rebuilt on the next
        /// draw; the image layer is looked up again and its absence throws.
        /// </summary>
        internal override void D2DRenderTargetChanged(DDeviceContext deviceContext)
        {
            DisposeResources();
            _redrawMarkers = true;
            _imageLayer = GetLayerFromCollection<ThermalImageLayer>();
            if (_imageLayer == null)
            {
                throw new Exception("This layer requires ThermalImageLayer in the stack");
            }
            _renderRequired = true;
        }

        internal override void OnMouseEvent(MouseEvent mouseEvent)
        {
            // this layer does not process mouse events
        }

        /// <summary>
        /// position is a row-major index, y * frameWidth + x; negative values are ignored, and
        /// frameWidth must be non-zero or the integer division throws.
        /// </summary>
        internal void UpdateProfileMarkers(int position, int frameWidth)
        {
            if (position < 0)
            {
                return;
            }

            Point hotSpot = new Point();
            // Integer division: with frameWidth 320, position 650 gives Y = 2 and X = 650 - 640 =
            // 10.
            hotSpot.Y = position / frameWidth;
            hotSpot.X = position - hotSpot.Y * frameWidth;
            // Appends without checking duplicates and without requesting a render.
            ProfilePoints.Add(hotSpot);
        }

        /// <summary>
        /// Builds a cache twice MarkerSize wide, a white cross in the left cell and a black cross
        /// with green dashed arms in the right, drawing into it by switching the context's target.
        /// </summary>
        private void DrawMarkers(DDeviceContext deviceContext)
        {
            // create a cache bitmap to hold the marker bitmaps
            DBitmapProperties1 bitmapProperties = new()
            {
                BitmapOptions = DBitmapOptions.Target,
                DpiX = 96.0f,
                DpiY = 96.0f,
                PixelFormat = new DPixelFormat(Format.B8G8R8A8_UNorm, SharpDX.Direct2D1.AlphaMode.Premultiplied)
            };
            _cacheBitmapSize.Width = 2 * _markerSize;
            _cacheBitmapSize.Height = _markerSize;

            // create a marker cache holding the horizontal and vertical components of the marker
            _markerCache = new DBitmap1(deviceContext, _cacheBitmapSize, bitmapProperties);
            DImage oldTarget = deviceContext.Target;
            deviceContext.Target = _markerCache;

            deviceContext.Clear(SharpDX.Color.Transparent);
            using var blackBrush = new DSolidColorBrush(deviceContext, new RawColor4(0, 0, 0, 1));
            using var whiteBrush = new DSolidColorBrush(deviceContext, new RawColor4(1, 1, 1, 1));
            using var greenBrush = new DSolidColorBrush(deviceContext, new RawColor4(0, 1, 0, 1));

            DStrokeStyleProperties strokeStyleProperties = new()
            {
                StartCap = DCapStyle.Round,
                EndCap = DCapStyle.Round,
                DashCap = DCapStyle.Flat,
                DashOffset = 0f,
                DashStyle = DDashStyle.Custom
            };

            // Dash lengths scale with stroke width, so {1, 2} gives dashes one width long and gaps
            // two; the round start and end caps apply to line ends while dash ends stay flat.
            using var strokeStyle = new DStrokeStyle(deviceContext.Factory, strokeStyleProperties, new[] { 1f, 2f });

            // draw markers
            int midMarkerSize = _markerSize / 2;
            // Vertical bar at column mid over the full cell height; for size 21 that is x = 10, y
            // from 0 to 21.
            DVector2 vectorStart = new DVector2(midMarkerSize, 0);
            DVector2 vectorEnd = new DVector2(midMarkerSize, _cacheBitmapSize.Height);

            // width of line is not precise, compensate
            float lineWidthFine = _markerLineWidth - 0.5f;

            // cell to hold full marker size
            deviceContext.DrawLine(vectorStart, vectorEnd, whiteBrush, _markerLineWidth);
            vectorStart.X += _markerSize;
            vectorEnd.X += _markerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, blackBrush, _markerLineWidth);

            // cell to hold first line of marker
            vectorStart.X = 0;
            // vectorStart.Y stays at mid, so the green arms below start from the cell centre.
            vectorStart.Y = midMarkerSize;
            vectorEnd.X = _markerSize;
            vectorEnd.Y = midMarkerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, whiteBrush, _markerLineWidth);
            vectorStart.X += _markerSize;
            vectorEnd.X += _markerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, blackBrush, _markerLineWidth);
            // draw second cell with symbol
            deviceContext.Transform = DMatrix3x2.Translation(_markerSize, 0f);
            // The translation set just before this moves these coordinates into the right cell,
            // where four green dashed arms run from the centre to each edge midpoint over the
            // black cross.
            vectorStart.X = midMarkerSize;
            vectorEnd.Y = midMarkerSize;
            vectorEnd.X = 0;
            vectorEnd.Y = midMarkerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, greenBrush, lineWidthFine, strokeStyle);
            vectorEnd.X = midMarkerSize;
            vectorEnd.Y = 0;
            deviceContext.DrawLine(vectorStart, vectorEnd, greenBrush, lineWidthFine, strokeStyle);
            vectorEnd.X = _markerSize;
            vectorEnd.Y = midMarkerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, greenBrush, lineWidthFine, strokeStyle);
            vectorEnd.X = midMarkerSize;
            vectorEnd.Y = _markerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, greenBrush, lineWidthFine, strokeStyle);

            // Reset before restoring the target so later drawing is not shifted by one cell.
            deviceContext.Transform = DMatrix3x2.Identity;
            _profileLineMarkerSource = new DRectangleF(_markerSize, 0f, _markerSize * 2, _markerSize);
            // Drawing into the cache ends here; later drawing goes to the caller's target again.
            deviceContext.Target = oldTarget;
        }

        /// <summary>
        /// Only flags a render; RequiresRender then reports true until the next D2DDraw clears it.
        /// </summary>
        internal void RedrawNow()
        {
            _renderRequired = true;
        }
    }
}
