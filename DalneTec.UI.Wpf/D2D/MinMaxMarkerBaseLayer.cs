/*
 * Builds and owns a small offscreen bitmap holding a max marker and a min marker, for subclasses
 * that stamp them over a ThermalImageLayer. The bitmap is twice MarkerSize wide and MarkerSize
 * high: the left cell is a black cross with red dashed arms, the right a white cross with blue
 * dashed arms, and _maxMarkerSource and _minMarkerSource select them. Subclasses call DrawMarkers
 * when _redrawMarkers is set, which changing MarkerSize, MarkerLineWidth or the render target
 * does. D2DRenderTargetChanged must run before drawing, since it finds the image layer and throws
 * if the stack has none.
 */
using System;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using DBitmapInterpolationMode = SharpDX.Direct2D1.BitmapInterpolationMode;
using DAntialiasMode = SharpDX.Direct2D1.AntialiasMode;
using DBitmap = SharpDX.Direct2D1.Bitmap;
using DBitmap1 = SharpDX.Direct2D1.Bitmap1;
using DBitmapOptions = SharpDX.Direct2D1.BitmapOptions;
using DBitmapProperties1 = SharpDX.Direct2D1.BitmapProperties1;
using DCapStyle = SharpDX.Direct2D1.CapStyle;
using DDashStyle = SharpDX.Direct2D1.DashStyle;
using DDeviceContext = SharpDX.Direct2D1.DeviceContext;
using DFormat = SharpDX.DXGI.Format;
using DImage = SharpDX.Direct2D1.Image;
using DMatrix3x2 = SharpDX.Matrix3x2;
using DPixelFormat = SharpDX.Direct2D1.PixelFormat;
using DRectangleF = SharpDX.RectangleF;
using DRenderTarget = SharpDX.Direct2D1.RenderTarget;
using DSolidColorBrush = SharpDX.Direct2D1.SolidColorBrush;
using DStrokeStyle = SharpDX.Direct2D1.StrokeStyle;
using DStrokeStyleProperties = SharpDX.Direct2D1.StrokeStyleProperties;
using DVector2 = SharpDX.Vector2;
using DSize2 = SharpDX.Size2;
using DColor = SharpDX.Color;

namespace DalneTec.UI.Wpf.D2D
{
    public abstract class MinMaxMarkerBaseLayer : D2DLayer
    {
        /// <summary>
        /// Offscreen target bitmap created by DrawMarkers and tied to the device context it was
        /// made with; null until the first rebuild and after DisposeResources.
        /// </summary>
        internal DBitmap1 _markerCache;

        private DSize2 _cacheBitmapSize;
        internal DRectangleF _maxMarkerSource;
        internal DRectangleF _minMarkerSource;
        internal ThermalImageLayer _imageLayer;
        /// <summary>
        /// Starts true so the first draw builds the cache; subclasses clear it before rebuilding.
        /// </summary>
        internal bool _redrawMarkers = true;
        /// <summary>
        /// Returned by RequiresRender; set by D2DRenderTargetChanged and cleared by subclasses
        /// after drawing.
        /// </summary>
        internal bool _renderRequired = false;

        private int _markerSize = 21;
        public int MarkerSize
        {
            get { return _markerSize; }
            set
            {
                // Forces an odd size so the marker has a single centre pixel with equal arms on
                // each side: 20 and 21 both give 21, 0 gives 1.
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

        /// <summary>
        /// Nulling the field after disposing lets draw code detect a missing cache and keeps a
        /// second call from disposing again.
        /// </summary>
        protected void DisposeResources()
        {
            _markerCache?.Dispose();
            _markerCache = null;
        }

        public override void Dispose()
        {
            DisposeResources();
        }

        protected void DrawMarkers(DDeviceContext deviceContext)
        {
            // create a cache bitmap to hold the marker bitmaps
            DBitmapProperties1 bitmapProperties = new (){
                BitmapOptions = DBitmapOptions.Target,
                DpiX = 96.0f,
                DpiY = 96.0f,
                PixelFormat = new DPixelFormat(Format.B8G8R8A8_UNorm, SharpDX.Direct2D1.AlphaMode.Premultiplied)
            };
            // Two square cells side by side; with the default 21 the cache is 42 by 21.
            _cacheBitmapSize.Width = 2 * _markerSize;
            _cacheBitmapSize.Height = _markerSize;

            // create a marker cache holding the horizontal and vertical components of the marker
            _markerCache = new DBitmap1(deviceContext, _cacheBitmapSize, bitmapProperties);
            // Drawing goes to whatever Target is set, so the caller's target is saved here and put
            // back at the end.
            DImage oldTarget = deviceContext.Target;
            deviceContext.Target = _markerCache;

            // Transparent background so only the strokes show when cells are blitted over the
            // image.
            deviceContext.Clear(DColor.Transparent);
            using var whiteBrush = new DSolidColorBrush(deviceContext, new RawColor4(1f, 1f, 1f, 1f));
            using var blackBrush = new DSolidColorBrush(deviceContext, new RawColor4(0f, 0f, 0f, 1f));
            using var redBrush = new DSolidColorBrush(deviceContext, new RawColor4(1f, 0f, 0f, 1f));

            DStrokeStyleProperties strokeStyleProperties = new()
            {
                StartCap = DCapStyle.Flat,
                EndCap = DCapStyle.Flat,
                DashCap = DCapStyle.Flat,
                DashOffset = 0f,
                DashStyle = DDashStyle.Custom
            };
            // Direct2D custom dash lengths are multiples of the stroke width, so {1, 1} gives
            // dashes and gaps each one width long, 2.5 px with the default line width.
            using var strokeStyle = new DStrokeStyle(deviceContext.Factory, strokeStyleProperties, new[] { 1f, 1f });

            // draw markers - start with max
            int midMarkerSize = _markerSize / 2;
            // First pair of lines: a vertical bar at column mid spanning the full cell height,
            // e.g. x = 10 from y = 0 to 21 for size 21.
            DVector2 vectorStart = new DVector2(midMarkerSize, 0);
            DVector2 vectorEnd = new DVector2(midMarkerSize, _cacheBitmapSize.Height);

            // width of line is not precise, compensate
            float lineWidthFine = _markerLineWidth - 0.5f;

            // cell to hold full marker size
            deviceContext.DrawLine(vectorStart, vectorEnd, blackBrush, _markerLineWidth);
            // Same vertical bar one cell to the right, in white, for the min marker.
            vectorStart.X += _markerSize;
            vectorEnd.X += _markerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, whiteBrush, _markerLineWidth);

            // cell to hold first line of marker
            vectorStart.X = 0;
            // vectorStart.Y stays at mid from here, so the dashed arms below start from the cell
            // centre.
            vectorStart.Y = midMarkerSize;
            vectorEnd.X = _markerSize;
            vectorEnd.Y = midMarkerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, blackBrush, _markerLineWidth);
            vectorStart.X += _markerSize;
            vectorEnd.X += _markerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, whiteBrush, _markerLineWidth);

            // red lines for max cell
            vectorStart.X = midMarkerSize;
            vectorEnd.Y = midMarkerSize;
            vectorEnd.X = 0;
            vectorEnd.Y = midMarkerSize;
            // Four dashed red arms run from the centre (mid, mid) to the middle of each cell edge,
            // narrower than the black cross so black shows beside and between the dashes.
            deviceContext.DrawLine(vectorStart, vectorEnd, redBrush, lineWidthFine, strokeStyle);
            vectorEnd.X = midMarkerSize;
            vectorEnd.Y = 0;
            deviceContext.DrawLine(vectorStart, vectorEnd, redBrush, lineWidthFine, strokeStyle);
            vectorEnd.X = _markerSize;
            vectorEnd.Y = midMarkerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, redBrush, lineWidthFine, strokeStyle);
            vectorEnd.X = midMarkerSize;
            vectorEnd.Y = _markerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, redBrush, lineWidthFine, strokeStyle);
            _maxMarkerSource = new DRectangleF(0f, 0f, _markerSize, _markerSize);

            // draw markers - min
            deviceContext.Transform = DMatrix3x2.Translation(_markerSize, 0f);
            // The translation set just before this moves the same coordinates into the right cell,
            // and the reused brush becomes opaque blue, giving blue arms over the white cross.
            redBrush.Color = new RawColor4(0, 0, 1, 1f);
            vectorStart.X = midMarkerSize;
            vectorEnd.Y = midMarkerSize;
            vectorEnd.X = 0;
            vectorEnd.Y = midMarkerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, redBrush, lineWidthFine, strokeStyle);
            vectorEnd.X = midMarkerSize;
            vectorEnd.Y = 0;
            deviceContext.DrawLine(vectorStart, vectorEnd, redBrush, lineWidthFine, strokeStyle);
            vectorEnd.X = _markerSize;
            vectorEnd.Y = midMarkerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, redBrush, lineWidthFine, strokeStyle);
            vectorEnd.X = midMarkerSize;
            vectorEnd.Y = _markerSize;
            deviceContext.DrawLine(vectorStart, vectorEnd, redBrush, lineWidthFine, strokeStyle);
            // Reset so the transform does not carry over to drawing on the restored target.
            deviceContext.Transform = DMatrix3x2.Identity;
            // SharpDX RectangleF takes a width here, not a right edge, so this spans x from size
            // to 2*size, the right cell of the cache.
            _minMarkerSource = new DRectangleF(_markerSize, 0f, _markerSize, _markerSize);
            // Put the caller's target back; without it later drawing would land in the cache
            // bitmap.
            deviceContext.Target = oldTarget;

            // dispose
            whiteBrush.Dispose();
            blackBrush.Dispose();
            redBrush.Dispose();
            strokeStyle.Dispose();
        }

        /// <summary>
        /// The old cache belongs to the previous device context, so it is dropped and flagged for
        /// rebuilding on the next draw.
        /// </summary>
        internal override void D2DRenderTargetChanged(DDeviceContext deviceContext)
        {
            DisposeResources();
            _redrawMarkers = true;
            // Also refreshes the image layer used for coordinate conversion and clipping.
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
    }
}
