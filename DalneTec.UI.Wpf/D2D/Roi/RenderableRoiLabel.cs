/*
 * Renders a region-of-interest label (a name, an optional temperature and an optional alarm icon)
 * into an offscreen Direct2D bitmap, then draws that bitmap onto a device context at a rotated
 * position kept inside the thermal image. Property setters only raise dirty flags. DrawLabel
 * consumes them in a fixed order: it rebuilds the cache bitmap when the device context changes,
 * rebuilds the text format, redraws the cached label and then draws it. Positions are held in
 * image space and converted through ThermalImageLayer to render space. The static DisplayUnits is
 * shared by every label and sets the unit text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DalneTec.Common.Enumerations;
using DalneTec.Common.TemperatureProcessing;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using Bitmap1 = SharpDX.Direct2D1.Bitmap1;
using Factory = SharpDX.DirectWrite.Factory;
using RectangleF = SharpDX.RectangleF;
using TextAntialiasMode = SharpDX.Direct2D1.TextAntialiasMode;

namespace DalneTec.UI.Wpf.D2D.Roi
{
    /// <summary>
    /// Owns its cache bitmap and text format and releases both on dispose; the DirectWrite factory
    /// is only borrowed.
    /// </summary>
    internal sealed class RenderableRoiLabel : IDisposable
    {
        /// <summary>
        /// Supplied by the constructor and used for every TextFormat and TextLayout this label
        /// creates; it is never disposed here.
        /// </summary>
        private readonly Factory _dwFactory;

        private static TemperatureUnits _s_displayUnits = TemperatureUnits.C;
        /// <summary>
        /// Stays empty until DisplayUnits is assigned, so until then temperatures are formatted
        /// with no unit suffix even though the default unit is C.
        /// </summary>
        private static string UnitText = string.Empty;

        private bool _disposed;

        /// <summary>
        /// Set when the label moves by more than one unit or the cache is redrawn; CheckConfines
        /// clears it once _drawLocation has been recomputed.
        /// </summary>
        private bool _confineCheckRequired;
        /// <summary>
        /// The image-space position after clamping to the image, which is what DrawLabel actually
        /// uses; LabelLocation keeps the requested position.
        /// </summary>
        private Vector2 _drawLocation = Vector2.Zero;
        private Vector2 _labelLocation = Vector2.Zero;

        private string _fontFamilyName = string.Empty;
        private string _nameText = string.Empty;
        private float _fontSize = 5f;
        private AlarmStatus _alarmState;
        /// <summary>
        /// Always stored in Celsius and converted to DisplayUnits only when the text is formatted.
        /// </summary>
        private float _roiTemperatureValueC;
        private bool _showTemperature;
        private bool _showAlarmIcon;

        /// <summary>
        ///     The bitmap the label is cached to. It is created with <see cref="BitmapOptions.Target" /> so it can be rendered to directly.
        /// </summary>
        public Bitmap1? _bitmapCache;
        /// <summary>
        /// Applied to the text brush only when the alarm state is Invalid; other states keep the
        /// colour of their brush.
        /// </summary>
        private Color4 _textColor;
        private LabelRotation _rotation;
        /// <summary>
        /// Compared by reference in DrawLabel so that a new device context triggers a new cache
        /// bitmap.
        /// </summary>
        private DeviceContext? _knownDeviceContext;
        private TextFormat? _textFormat;
        /// <summary>
        /// The part of the cache bitmap filled by the last redraw, starting at 0,0; it is the
        /// source rectangle for drawing and the size of the hit box.
        /// </summary>
        private RectangleF _cacheValidArea;
        public static TemperatureUnits DisplayUnits
        {
            get => _s_displayUnits;
            set
            {
                _s_displayUnits = value;
                // For C this gives "°C" and for K just "K", because kelvin takes no degree sign.
                UnitText = (DisplayUnits != TemperatureUnits.K ? "°" : "") + DisplayUnits.ToString();
            }
        }

        /// <summary>
        /// Example: "Furnace zone 1" with temperature 23.456 gives "Furnace zone 1 (23.5°C)", and a
        /// 20-character name keeps only its first 12 characters plus "...". "N1" rounds to one
        /// decimal using the current culture.
        /// </summary>
        private static string FormatRoiLabelString(string roiName, bool displayTemperature, float temperatureValue = 0f)
        {
            StringBuilder stringBuilder = new StringBuilder(30);

            // Names longer than 15 characters are cut to 12 characters and an ellipsis
            // so the label keeps a bounded width.
            if (roiName.Length > 15)
            {
                stringBuilder.Append(roiName.AsSpan()[..12]);
                stringBuilder.Append("...");
            }
            else
            {
                stringBuilder.Append(roiName);
            }

            if (!displayTemperature)
            {
                return stringBuilder.ToString();
            }
            
            stringBuilder.Append(" (");
            stringBuilder.Append(temperatureValue.ToString("N1"));
            stringBuilder.Append(UnitText);
            stringBuilder.Append(')');
            
            return stringBuilder.ToString();
        }

        public Vector2 LabelLocation
        {
            get => _labelLocation;
            set
            {
                // Moves of one unit or less don't flag a confine check; (10,10) to (10.5,10.5) has
                // length about 0.71, so _drawLocation is left as it was.
                if (Vector2.Abs(_labelLocation - value).Length() > 1f)
                {
                    _confineCheckRequired = true;
                }

                _labelLocation = value;
            }
        }

        public string FontFamilyName
        {
            get => _fontFamilyName;
            set
            {
                _fontFamilyName = value;
                // No equality check here, so every assignment forces both a new text format and a
                // redraw.
                UpdateFormatRequired = true;
                RedrawRequired = true;
            }
        }

        public AlarmStatus AlarmState
        {
            get => _alarmState;
            set
            {
                if (_alarmState == value)
                {
                    return;
                }

                _alarmState = value;
                RedrawRequired = true;
            }
        }

        public string NameText
        {
            get => _nameText;
            set
            {
                if (_nameText == value)
                {
                    return;
                }
                
                _nameText = value;
                RedrawRequired = true;
            }
        }

        public float LabelTemperatureValueC
        {
            get => _roiTemperatureValueC;
            set
            {
                // While the temperature is hidden, incoming values are dropped, so the stored
                // value is the last one accepted while it was shown.
                if (!_showTemperature)
                {
                    return;
                }

                // Changes under 0.05 °C are ignored; for example 21.43 to 21.47 differs by 0.04
                // and causes no redraw.
                if (MathF.Abs(_roiTemperatureValueC - value) < 0.05f)
                {
                    return;
                }

                _roiTemperatureValueC = value;
                RedrawRequired = true;
            }
        }

        public bool ShowTemperature
        {
            get => _showTemperature;
            set
            {
                if (_showTemperature == value)
                {
                    return;
                }
                _showTemperature = value;
                RedrawRequired = true;
            }
        }

        public bool ShowAlarmIcon
        {
            get => _showAlarmIcon;
            set
            {
                if (_showAlarmIcon == value)
                {
                    return;
                }

                _showAlarmIcon = value;
                RedrawRequired = true;
            }
        }

        public Bitmap1? BitmapCache
        {
            get => _bitmapCache;
            set
            {
                // Assigning the current instance returns early, so the bitmap being kept is not
                // disposed.
                if (ReferenceEquals(_bitmapCache, value))
                {
                    return;
                }

                // The setter owns the bitmap: the one it replaces is disposed.
                _bitmapCache?.Dispose();
                _bitmapCache = value;
            }
        }

        public Color4 TextColor
        {
            get => _textColor;
            set
            {
                if (_textColor == value)
                {
                    return;
                }

                _textColor = value;
                RedrawRequired = true;
            }
        }

        public LabelRotation Rotation
        {
            get => _rotation;
            set
            {
                if (_rotation == value)
                {
                    return;
                }

                _rotation = value;
                RedrawRequired = true;
            }
        }

        public float FontSize
        {
            get => _fontSize;
            set
            {
                // Changes under 0.01 count as equal, avoiding a format rebuild for float noise.
                if (MathF.Abs(_fontSize - value) < 0.01f)
                {
                    return;
                }

                _fontSize = value;
                RedrawRequired = true;
                UpdateFormatRequired = true;
            }
        }

        /// <summary>
        /// Lets a caller drop a pending redraw without drawing the label.
        /// </summary>
        public void ClearRedrawRequiredState()
        {
            RedrawRequired = false;
        }

        public RenderableRoiLabel(Factory dwFactory)
        {
            _dwFactory = dwFactory;
        }

        /// <summary>
        /// Starts true so that the first DrawLabel paints the cache.
        /// </summary>
        public bool RedrawRequired { get; private set; } = true;

        public bool UpdateFormatRequired { get; private set; } = true;

        public void DrawLabel(DeviceContext dc, RoiLayerState roiState)
        {
            // A missing cache bitmap does not return here; only a disposed one does.
            if (_disposed || dc == null || _bitmapCache?.IsDisposed is true)
            {
                return;
            }

            Factory? dwFactory = _dwFactory;
            if (dwFactory == null)
            {
                return;
            }

            // Direct2D bitmaps belong to the device context that created them, so a different
            // context needs a new cache; GenerateBitmapCache also flags a redraw.
            if (!ReferenceEquals(dc, _knownDeviceContext))
            {
                // Generate a suitable sized cache bitmap.
                _knownDeviceContext = dc;

                GenerateBitmapCache(
                    dc,
                    dwFactory,
                    _fontFamilyName
                );
            }

            // This must come before the redraw step, because RedrawLabelCache lays text out with
            // _textFormat.
            if (UpdateFormatRequired)
            {
                // Update the DirectWrite format used for labels.
                UpdateFormatRequired = false;

                // A new format needs the label to be redrawn.
                RedrawRequired = true;
                _textFormat?.Dispose();
                _textFormat = new TextFormat(dwFactory, FontFamilyName, FontSize);
            }

            // Cache the label to the bitmap.
            if (RedrawRequired)
            {
                RedrawRequired = false;
                RedrawLabelCache(dc, dwFactory, roiState);

                // Geometry changed must check for confines next actions.
                _confineCheckRequired = true;
            }

            // Push the cached label to the DC and set up with rotation.
            roiState.ThermalImageLayer.GetRenderXYFromImageXY(_drawLocation);
            // GetRenderHitBox runs any pending confine check first, so these bounds start at the
            // clamped _drawLocation.
            RectangleF labelBounds = GetRenderHitBox(roiState.ThermalImageLayer);

            // The rotation value cast to int is used as degrees; for example 90 gives PI/2
            // radians.
            float angle = MathF.PI * (int)_rotation / 180f;
            // When rotated by 90 degrees the label is offset by the cache height.
            float rotationOffset = _rotation == LabelRotation.Rotate90 ? _cacheValidArea.Height : 0; 
            // Scale 1 and rotation are applied about the bitmap's top-left corner, then the result
            // is moved to the label's render position. A quarter turn maps (x, y) to (-y, x),
            // which pushes the bitmap left by its height; rotationOffset moves it back.
            dc.Transform = Matrix3x2.Transformation(1f, 1f, angle, labelBounds.X + rotationOffset, labelBounds.Y);
            // Only the valid area is copied, so unused space in the bitmap, sized for the largest
            // label, is not drawn.
            dc.DrawBitmap(_bitmapCache, 1f, BitmapInterpolationMode.NearestNeighbor, _cacheValidArea);
            // Reset so that later drawing on the same context is not rotated or offset.
            dc.Transform = Matrix3x2.Identity;
        }

        /// <summary>
        /// Returns a render-space rectangle whose origin is the converted label position and whose
        /// size is the valid cache size after rotation with absolute values. When confinedToImage
        /// is false, the raw LabelLocation is used with no clamping.
        /// </summary>
        public RectangleF GetRenderHitBox(ThermalImageLayer thermalLayer, bool confinedToImage = true)
        {
            Vector2 location = LabelLocation;
            if (confinedToImage)
            {
                // Confining is deferred until a hit box is needed, so several moves between draws
                // cost one check.
                if (_confineCheckRequired)
                {
                    CheckConfines(thermalLayer);
                }

                location = _drawLocation;
            }

            Vector2 renderOriginPosition = thermalLayer.GetRenderXYFromImageXY(location);

            Vector2 rotatedDimensions = new Vector2(_cacheValidArea.Width, _cacheValidArea.Height);
            rotatedDimensions = Vector2.Abs(RenderableRoi.GeometryHelper.RotateVectorAround(rotatedDimensions, Vector2.Zero, (int)_rotation));

            return new RectangleF(renderOriginPosition.X, renderOriginPosition.Y, rotatedDimensions.X, rotatedDimensions.Y);
        }

        // Might have side effects as might restrict label bounds
        /// <summary>
        ///     Immediately change the label position.
        /// </summary>
        /// <param name="location">Image space compatible XY of the new label position.</param>
        /// <param name="thermalLayer"></param>
        public void MoveLabelTo(Vector2 location, ThermalImageLayer thermalLayer)
        {
            // Sets the requested position, measures the unconfined hit box, clamps it to the
            // image's render bounds and stores the clamped corner back as the new requested
            // position.
            LabelLocation = location;
            RectangleF renderHitBox = GetRenderHitBox(thermalLayer, false);
            Vector2 baseRenderA = thermalLayer.GetRenderXYFromImageXY(Vector2.Zero);
            Vector2 baseRenderB = thermalLayer.GetRenderXYFromImageXY(
                new Vector2(thermalLayer.BaseImageSize.Width, thermalLayer.BaseImageSize.Height));
            // Min and Abs give a rectangle with positive size and a top-left origin even if the
            // layer's mapping flips an axis.
            Vector2 baseRenderOrigin = Vector2.Min(baseRenderA, baseRenderB);
            Vector2 baseRenderDimensions = Vector2.Abs(baseRenderB - baseRenderA);
            renderHitBox = RenderableRoi.GeometryHelper.ConfineRectangle(renderHitBox,
                new RectangleF(baseRenderOrigin.X, baseRenderOrigin.Y, baseRenderDimensions.X, baseRenderDimensions.Y));

            // This second assignment sets the confine flag again whenever the clamp moved the
            // label by more than one unit.
            LabelLocation = thermalLayer.GetImageXYFromRenderXY(renderHitBox.Location);
        }

        /// <summary>
        ///     Immediately change the label position.
        /// </summary>
        /// <param name="offset">Image space compatible XY that will be added to the current label location.</param>
        /// <param name="thermalLayer"></param>
        public void MoveLabelBy(Vector2 offset, ThermalImageLayer thermalLayer)
        {
            // The offset is added to the requested location, not to the clamped _drawLocation.
            Vector2 newLocation = _labelLocation + offset;
            MoveLabelTo(newLocation, thermalLayer);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gives the unrotated label size. With no redraw pending it returns the cached valid area;
        /// otherwise it measures fresh text the same way RedrawLabelCache does.
        /// </summary>
        internal Size2F GetManualLabelSize()
        {
            if (!RedrawRequired)
            {
                return _cacheValidArea.Size;
            }

            // Converts the stored Celsius value into the shared display units, as RedrawLabelCache
            // does.
            float k = (float)TemperatureConverter.ConvertValue(_roiTemperatureValueC,
                TemperatureUnits.C, DisplayUnits);
            string labelText = FormatRoiLabelString(NameText, _showTemperature, k);

            using DisposableList disposables = new DisposableList();
            TextFormat? textFormat = _textFormat;
            // Only a temporary format is added to the disposables; the cached one is kept.
            if (textFormat == null || UpdateFormatRequired)
            {
                textFormat = new TextFormat(_dwFactory, FontFamilyName, FontSize);
                disposables.Add(textFormat);
            }

            TextLayout textLayout = new(_dwFactory, labelText, textFormat, 1000f, 1000f);
            disposables.Add(textLayout);

            TextMetrics metrics = textLayout.Metrics;
            float height = metrics.Height;
            float width = metrics.Width;

            // The icon takes a square as wide as the text is high; text 80 by 16 with the icon
            // gives 96 by 16.
            return new Size2F((_showAlarmIcon ? height : 0) + width, height);
        }

        private void CheckConfines(ThermalImageLayer thermalLayer)
        {
            // Can't confine before the base image has a size.
            if (thermalLayer.BaseImageSize == Size2.Zero)
            {
                return;
            }

            RectangleF renderHitBox = GetRenderHitBox(thermalLayer, false);
            Vector2 baseRenderA = thermalLayer.GetRenderXYFromImageXY(Vector2.Zero);
            Vector2 baseRenderB = thermalLayer.GetRenderXYFromImageXY(
                new Vector2(thermalLayer.BaseImageSize.Width, thermalLayer.BaseImageSize.Height));
            Vector2 baseRenderOrigin = Vector2.Min(baseRenderA, baseRenderB);
            Vector2 baseRenderDimensions = Vector2.Abs(baseRenderB - baseRenderA);
            renderHitBox = RenderableRoi.GeometryHelper.ConfineRectangle(renderHitBox,
                new RectangleF(baseRenderOrigin.X, baseRenderOrigin.Y, baseRenderDimensions.X, baseRenderDimensions.Y));

            // Only _drawLocation changes, so the requested LabelLocation is kept and the label can
            // return there if the image bounds allow it.
            _drawLocation = thermalLayer.GetImageXYFromRenderXY(renderHitBox.Location);
            _confineCheckRequired = false;
        }

        /// <summary>
        ///     Creates the cache bitmap sized for the largest label and flags <see cref="RedrawRequired" />.
        /// </summary>
        private void GenerateBitmapCache(DeviceContext dc, Factory? directWriteFactory, string fontFamilyName)
        {
            // Throws instead of returning, unlike the null checks in DrawLabel and
            // RedrawLabelCache.
            if (directWriteFactory is null)
            {
                throw new ArgumentException("Factory must not be null");
            }

            using DisposableList disposables = new DisposableList();
            // Size the master bitmap from a label of 15 wide characters and a temperature of 8888.8 with units.
            string labelText = FormatRoiLabelString(string.Empty.PadLeft(15, '‱'), true, 8888.8f);
            // The cache is measured at a fixed size of 18, not at FontSize.
            TextFormat textFormat = new TextFormat(directWriteFactory, fontFamilyName, 18);
            disposables.Add(textFormat);
            TextLayout textLayout = new(directWriteFactory, labelText, textFormat, 1000f, 1000f);
            disposables.Add(textLayout);

            // Set before Metrics is read so the sample is measured on a single line.
            textLayout.WordWrapping = WordWrapping.NoWrap;
            TextMetrics metrics = textLayout.Metrics;
            int width = (int)MathF.Ceiling(metrics.Width);
            int height = (int)MathF.Ceiling(metrics.Height);
            // Example: text measuring 300 by 24 gives a 324 by 24 bitmap.
            width += height; // +1 font unit for the icon

            // 96 DPI makes device-independent units equal to pixels. Premultiplied BGRA is a pixel
            // format Direct2D can render to, and the Target option lets the bitmap be set as
            // dc.Target.
            BitmapProperties1 bitmapProperties = new BitmapProperties1 {
                DpiX = 96,
                DpiY = 96,
                PixelFormat = new(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied),
                BitmapOptions = BitmapOptions.Target
            };
            // Goes through the property so any previous cache bitmap is disposed.
            BitmapCache = new Bitmap1(dc, new Size2(width, height), bitmapProperties); 

            RedrawRequired = true;
        }
        
        /// <summary>
        ///     Redraws the cached bitmap for drawing.
        /// </summary>
        private void RedrawLabelCache(DeviceContext dc, Factory directWriteFactory,
            RoiLayerState roiState)
        {
            if (dc == null)
            {
                return;
            }

            if (directWriteFactory == null)
            {
                return;
            }

            if (_bitmapCache == null)
            {
                return;
            }

            float k = (float)TemperatureConverter.ConvertValue(_roiTemperatureValueC,
                TemperatureUnits.C, DisplayUnits);
            string labelText = FormatRoiLabelString(NameText, _showTemperature, k);

            using DisposableList disposables = new DisposableList();
            // Uses the shared _textFormat, which DrawLabel has rebuilt first when it was out of
            // date.
            TextLayout textLayout = new(directWriteFactory, labelText, _textFormat, 1000f, 1000f);
            disposables.Add(textLayout);

            // Make sure the target is set. (Here we switch back whatever target might have been assigned prior to any future drawing)
            Image? prevTarget = dc.Target;
            dc.Target = _bitmapCache;

            // The text brush is chosen by alarm state from the layer state's brush set.
            SolidColorBrush roiTextBrush = roiState.RoiLineBrushes[AlarmState];

            // Dirty fix to persist custom font colors.
            if (AlarmState == AlarmStatus.Invalid)
            {
                roiTextBrush.Color = _textColor;
            }

            // Draw label to cache
            dc.Clear(Color.Transparent);
            TextMetrics metrics = textLayout.Metrics;
            float height = metrics.Height;
            float width = metrics.Width;
            textLayout.WordWrapping = WordWrapping.NoWrap;
            dc.TextAntialiasMode = TextAntialiasMode.Grayscale;
            // Leave room for the alarm icon in front of the text.
            float spacing = _showAlarmIcon ? height : 0;
            Vector2 textPosition = new Vector2(spacing, 0);
            dc.DrawTextLayout(textPosition, textLayout, roiTextBrush);

            // Example: height 24 gives half-size 9 and centre (12,12), leaving a 3-unit margin on
            // each side of the icon.
            float iconWidth = (height - 6) / 2;
            float width2 = height / 2;

            SolidColorBrush iconBrush = roiState.RoiIconBrushes[AlarmState];
            // Draw the alarm icon to the cache
            if (_showAlarmIcon)
            {
                if (_alarmState == AlarmStatus.Invalid)
                {
                    // The Invalid state draws a filled circle, which looks the same at any
                    // rotation.
                    Ellipse ellipse = new Ellipse(new Vector2(width2, width2), iconWidth, iconWidth);
                    dc.FillEllipse(ellipse, iconBrush);
                }
                else
                {
                    // The arrows are turned against the label rotation.
                    dc.Transform = Matrix3x2.Transformation(1f, 1f, MathF.PI * ((int)Rotation) / -180f, width2, width2);
                    Vector2 top;
                    Vector2 left;
                    Vector2 right;
                    // High alarm and saturation draw an upward triangle about the centre; every
                    // other state draws it downward.
                    if (AlarmState == AlarmStatus.HighAlarm || AlarmState == AlarmStatus.Saturation)
                    {
                        top = new Vector2(0, -iconWidth);
                        left = new Vector2(-iconWidth, iconWidth);
                        right = new Vector2(iconWidth, iconWidth);
                    }
                    else // lo.
                    {
                        top = new Vector2(0, iconWidth);
                        left = new Vector2(-iconWidth, -iconWidth);
                        right = new Vector2(iconWidth, -iconWidth);
                    }

                    PathGeometry pathGeometry = new PathGeometry(dc.Factory);
                    disposables.Add(pathGeometry);
                    // The sink must be closed before the geometry can be filled.
                    GeometrySink sink = pathGeometry.Open();
                    disposables.Add(sink);
                    sink.BeginFigure(top, FigureBegin.Filled);
                    sink.AddLine(left);
                    sink.AddLine(right);
                    sink.EndFigure(FigureEnd.Closed);
                    sink.Close();

                    dc.FillGeometry(pathGeometry, iconBrush);

                    // Reset before the target is restored so that the rotation does not carry over
                    // to later drawing.
                    dc.Transform = Matrix3x2.Identity;
                }
            }

            // Example: text 80 by 24 with the icon gives a valid area of 104 by 24 at the origin.
            _cacheValidArea = new RectangleF(0, 0, spacing + width, height);
            dc.Target = prevTarget;
        }

        /// <summary>
        /// Guarded by _disposed so repeated calls are harmless; disposing and finalizing take the
        /// same path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            DisposeD2DResources();

            _disposed = true;
        }
        
        ~RenderableRoiLabel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Frees only the resources this label created; the DirectWrite factory is left to its
        /// owner.
        /// </summary>
        private void DisposeD2DResources()
        {
            _bitmapCache?.Dispose();
            _textFormat?.Dispose();
        }

        /// <summary>
        /// Collects temporary resources inside a method and disposes them in the order they were
        /// added when the using scope ends.
        /// </summary>
        private class DisposableList : List<IDisposable>, IDisposable
        {
            public void Dispose()
            {
                foreach (IDisposable disposable in this)
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
