/*
 * Draws a min and a max marker for every entry in MinMaxPoints, turning image pixel positions into
 * render positions. Both markers come from one cached bitmap, selected by separate source
 * rectangles. The cache is rebuilt only when _redrawMarkers is set. GetRoiMinAndMaxPoint turns
 * flat pixel indices into points and appends them.
 */
namespace DalneTec.UI.Wpf.D2D
{
    using System.Collections.Generic;
    using SharpDX;
    using SharpDX.Direct2D1;
    using SharpDX.Mathematics.Interop;
    /// <summary>
    /// The ROI minimum & maximum marker layer
    /// </summary>
    internal sealed class RoiMinMaxMarkerLayer : MinMaxMarkerBaseLayer
    {
        public List<MinMaxPoint> MinMaxPoints
        {
            get;
            set;
        } = [];

        #region Custom Drawing

        internal override void D2DDraw(DeviceContext deviceContext)
        {
            // Clearing the flag before rebuilding means the marker bitmap is rebuilt once per
            // request, not on every frame.
            if (_redrawMarkers)
            {
                _redrawMarkers = false;
                DisposeResources();

                DrawMarkers(deviceContext);
            }

            // With no cached bitmap there is nothing to draw.
            if (_markerCache is null)
                return;

            // Clip the drawing
            deviceContext.PushAxisAlignedClip(_imageLayer.DrawingLocation, AntialiasMode.PerPrimitive);

            // Location is relative to the control canvas
            float halfWidth = MarkerSize / 2;

            for (int i = 0; i < MinMaxPoints.Count; i++)
            {
                // Adding 0.5 aims at the pixel centre, not its top-left corner.
                Vector2 maxPoint = new Vector2(MinMaxPoints[i].MaxPoint.X + 0.5f, MinMaxPoints[i].MaxPoint.Y + 0.5f);
                Vector2 minPoint = new Vector2(MinMaxPoints[i].MinPoint.X + 0.5f, MinMaxPoints[i].MinPoint.Y + 0.5f);
                Vector2 halfsize = new Vector2(halfWidth, halfWidth);

                // Subtracting half the marker size centres the bitmap on the point.
                maxPoint = _imageLayer.GetRenderXYFromImageXY(maxPoint) - halfsize;
                minPoint = _imageLayer.GetRenderXYFromImageXY(minPoint) - halfsize;

                deviceContext.Transform = Matrix3x2.Translation(maxPoint);
                deviceContext.DrawBitmap(_markerCache, 1.0f, BitmapInterpolationMode.NearestNeighbor, _maxMarkerSource);

                deviceContext.Transform = Matrix3x2.Translation(minPoint);
                deviceContext.DrawBitmap(_markerCache, 1.0f, BitmapInterpolationMode.NearestNeighbor, _minMarkerSource);
            }

            // Resets the transform before popping the clip so later drawing on this context is not
            // offset.
            deviceContext.Transform = Matrix3x2.Identity;
            deviceContext.PopAxisAlignedClip();

            _renderRequired = false;
        }

        /// <summary>
        /// Converts row-major indices with row = index / width and column = remainder. Example:
        /// width 640, index 1285 gives Y=2, X=5. Each call appends, so points build up across
        /// calls.
        /// </summary>
        internal void GetRoiMinAndMaxPoint(int minIndex, int maxIndex, int frameWidth)
        {
            SharpDX.Point minPoint = new SharpDX.Point();
            minPoint.Y = minIndex / frameWidth;
            minPoint.X = (minIndex - (minPoint.Y * frameWidth));
            SharpDX.Point maxPoint = new SharpDX.Point();
            maxPoint.Y = maxIndex / frameWidth;
            maxPoint.X = (maxIndex - (maxPoint.Y * frameWidth));

            MinMaxPoints.Add(new MinMaxPoint(minPoint, maxPoint));
        }
        #endregion
    }
}
