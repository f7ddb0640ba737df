/*
 * Turns one frame of deci-Kelvin values into a coloured, rotated bitmap with overlays drawn on it.
 * GetThermalBitmap builds the base palette, then fills the 65536-entry look-up table through
 * GeneratePaletteLUT. That table is kept in _fullPalette and rebuilt on every call. Each source
 * pixel is looked up in the table and placed at its rotated position through ToImage, and the rows
 * are copied into the locked bitmap. ROIs and min/max markers are then drawn in frame coordinates
 * through the matrix from RotationMatrix. The transform is reset before the palette bar, so the
 * bar is drawn in output coordinates at the right edge.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api.Level2;

namespace DalneTec.Common.Imaging
{
    /// <summary>
    /// Turns frames of deci-Kelvin values into coloured images: the 65536-entry palette look-up
    /// table, and a bitmap of a frame turned by its rotation with its ROIs, markers and palette bar.
    /// </summary>
    public class ImageHelper
    {
        /// <summary>
        /// Width in pixels of the palette bar, which is painted over the rightmost columns of the
        /// image rather than beside it.
        /// </summary>
        private const int PaletteBarWidth = 12;
        /// <summary>
        /// Side of the square drawn for a point ROI, and the length of each arm of the min/max
        /// cross.
        /// </summary>
        private const int MarkerSize = 4;

        /// <summary>
        /// Indexed directly by a deci-Kelvin value, so it holds one colour for every possible
        /// ushort.
        /// </summary>
        private int[] _fullPalette = new int[ushort.MaxValue + 1];

        public class ImageGenerationSettings
        {
            /// <summary>
            /// Read without a null check by GetThermalBitmap, so it must be set.
            /// </summary>
            public PaletteSettings PaletteSettings { get; set; }
            /// <summary>
            /// May be null; ROIs are then not drawn even when DrawRois is set.
            /// </summary>
            public RoiConfiguration RoiConfiguration { get; set; }
            public bool DrawRois { get; set; }
            public bool DrawRoiLabel { get; set; }
            public bool DrawPaletteBar { get; set; }
            public bool DrawMinMarker { get; set; } = true;
            public bool DrawMaxMarker { get; set; } = true;
            /// <summary>
            /// Only Rotate90 and Rotate270 swap the output width and height. RotationMatrix uses
            /// the numeric value as the angle in degrees.
            /// </summary>
            public ImageRotation Rotation { get; set; }
            public bool IsImageCropped { get; set; }
            public float DisplayScale { get; set; } = 1;
        }

        public class ImageGenerationArtifacts
        {
            /// <summary>
            /// True when the bitmap passed in was missing or of another size and a new one was made.
            /// </summary>
            public bool BitmapRegenerated { get; set; }
        }

        /// <summary>
        /// Gives every deci-Kelvin value the colour of the base palette at its place in the palette
        /// range, the end colours outside it, then the colour of each enabled isotherm in its band.
        /// </summary>
        public void GeneratePaletteLUT(ref int[] fullPalette, PaletteSettings paletteSettings, int[] basePalette)
        {
            // A null array or one of any other length is replaced, and the caller gets the new one
            // through the ref, so every ushort stays a valid index.
            if (fullPalette == null || fullPalette.Length != ushort.MaxValue + 1)
                fullPalette = new int[ushort.MaxValue + 1];

            int ToDeciK(int celsius) =>
                TemperatureConverter.ConvertCelsiusToDeciKelvin(celsius, paletteSettings.RangeRelativeValues) + paletteSettings.RangeOffsetdK;

            // Both ends of the palette range are turned into deci-Kelvin the same way as the
            // isotherm bounds.
            int min = ToDeciK(paletteSettings.PaletteRangeMinC), max = ToDeciK(paletteSettings.PaletteRangeMaxC);
            var last = basePalette.Length - 1;
            for (var deciK = 0; deciK < fullPalette.Length; deciK++)
            {
                // An empty or reversed range (max <= min) gives a two-colour step at min.
                // Otherwise values are clamped into the range and scaled linearly. With min 2900,
                // max 3000 and 256 entries (last 255), 2950 gives 50*255/100 = 127. 2800 gives
                // entry 0 and 3100 gives entry 255. The long keeps the product from overflowing.
                fullPalette[deciK] = max <= min
                    ? basePalette[deciK < min ? 0 : last]
                    : basePalette[(int)((long)(Math.Clamp(deciK, min, max) - min) * last / (max - min))];
            }

            // Null isotherms are passed over by the property pattern below, as are disabled ones.
            var isotherms = new[] { paletteSettings.IsothermColor1, paletteSettings.IsothermColor2, paletteSettings.IsothermColor3,
                paletteSettings.IsothermColor4, paletteSettings.IsothermColor5 };
            foreach (var isotherm in isotherms.Where(x => x is { IsEnabled: true }))
            {
                // Packed as opaque ARGB, the same layout the bitmap's 32bpp pixels use; the
                // isotherm colour's own alpha is dropped.
                var colour = (int)(0xFF000000 | (uint)(isotherm.Color.R << 16) | (uint)(isotherm.Color.G << 8) | isotherm.Color.B);
                // The band includes both bounds and is clipped to 0..65535. A band whose Min is
                // above its Max colours nothing. Where bands overlap, the later isotherm wins.
                for (var deciK = Math.Max(0, ToDeciK(isotherm.Min)); deciK <= Math.Min(ushort.MaxValue, ToDeciK(isotherm.Max)); deciK++)
                    fullPalette[deciK] = colour;
            }
        }

        /// <summary>
        /// The frame's size after its rotation.
        /// </summary>
        public static Size GetRotatedCroppedImageSize(ImageFrame frame, ImageGenerationSettings settings) =>
            settings.Rotation is ImageRotation.Rotate90 or ImageRotation.Rotate270
                ? new Size(frame.MetaData.FrameHeight, frame.MetaData.FrameWidth)
                : new Size(frame.MetaData.FrameWidth, frame.MetaData.FrameHeight);

        /// <summary>
        /// Reuses the caller's bitmap when its size already matches the rotated frame; otherwise a
        /// new one is given back through the ref.
        /// </summary>
        public ImageGenerationArtifacts GetThermalBitmap(ref Bitmap bitmap, ImageGenerationSettings settings, ImageFrame frame)
        {
            var artifacts = new ImageGenerationArtifacts();
            var size = GetRotatedCroppedImageSize(frame, settings);
            if (bitmap == null || bitmap.Width != size.Width || bitmap.Height != size.Height)
            {
                bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
                artifacts.BitmapRegenerated = true;
            }

            var palette = settings.PaletteSettings;
            // The base palette is built fresh on every call and serves both the look-up table and
            // the palette bar.
            var basePalette = ColorTable.CreatePalette(palette.SelectedPalette, palette.IsPaletteInverted, palette.SplitTopLevel, palette.SplitMidLevel);
            GeneratePaletteLUT(ref _fullPalette, palette, basePalette);

            // The unrotated frame size; the loops walk the source frame, not the output.
            int width = frame.MetaData.FrameWidth, height = frame.MetaData.FrameHeight;
            // Row-major in output layout, one ARGB int per output pixel.
            var pixels = new int[size.Width * size.Height];
            var deciK = frame.FrameData.DeciKValues;
            for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
            {
                // With Rotate90 and a 4x3 frame, source (0,0) lands at (2,0) in the 3x4 output.
                var target = ToImage(new PointF(x, y), settings.Rotation, width, height);
                // The raw deci-Kelvin value is the table index, so no scaling is done per pixel.
                pixels[(int)target.Y * size.Width + (int)target.X] = _fullPalette[deciK[y * width + x]];
            }

            // Stride can be wider than the row, so the copy goes row by row, each at Scan0 plus
            // row*Stride.
            var data = bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (var row = 0; row < size.Height; row++)
                Marshal.Copy(pixels, row * size.Width, data.Scan0 + row * data.Stride, size.Width);
            bitmap.UnlockBits(data);

            using var graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Frame coordinates are drawn through the rotation.
            graphics.Transform = RotationMatrix(settings.Rotation, width, height);
            // Only ROIs with ShowRoi set are drawn.
            if (settings.DrawRois && settings.RoiConfiguration != null)
            {
                foreach (var roi in settings.RoiConfiguration.Rois.Where(x => x.ShowRoi))
                    DrawRoi(graphics, roi, settings.DrawRoiLabel);
            }
            // MinIndex and MaxIndex are flat indexes into the unrotated frame, hence its width
            // here. Min is drawn blue and max red.
            if (settings.DrawMinMarker)
                DrawMarker(graphics, frame.MetaData.MinIndex, width, Color.Blue);
            if (settings.DrawMaxMarker)
                DrawMarker(graphics, frame.MetaData.MaxIndex, width, Color.Red);

            // Later drawing is placed in output pixels, unaffected by the rotation.
            graphics.ResetTransform();
            if (settings.DrawPaletteBar)
            {
                // Hottest colour at the top.
                for (var row = 0; row < size.Height; row++)
                {
                    // Row 0 takes the last palette entry and the bottom row the first. With height
                    // 101 and 256 entries, row 50 gets 50*255/100 = 127. Math.Max avoids a
                    // division by zero for a one-row image. The bar shows the base palette,
                    // without isotherms.
                    using var pen = new Pen(Color.FromArgb(basePalette[(size.Height - 1 - row) * (basePalette.Length - 1) / Math.Max(1, size.Height - 1)]));
                    graphics.DrawLine(pen, size.Width - PaletteBarWidth, row, size.Width - 1, row);
                }
            }

            return artifacts;
        }

        /// <summary>
        /// Rotate90 sends the frame's top-left pixel to the output's top-right, a clockwise quarter
        /// turn with y pointing down; Rotate270 is the reverse.
        /// </summary>
        private static PointF ToImage(PointF point, ImageRotation rotation, int width, int height) =>
            rotation switch
            {
                ImageRotation.Rotate90 => new PointF(height - 1 - point.Y, point.X),
                ImageRotation.Rotate180 => new PointF(width - 1 - point.X, height - 1 - point.Y),
                ImageRotation.Rotate270 => new PointF(point.Y, width - 1 - point.X),
                _ => point
            };

        /// <summary>
        /// Builds the GDI+ transform that matches ToImage, so shapes given in frame coordinates
        /// land on the right output pixels.
        /// </summary>
        private static Matrix RotationMatrix(ImageRotation rotation, int width, int height)
        {
            // The output position of the frame origin, used as the translation.
            var origin = ToImage(PointF.Empty, rotation, width, height);
            var matrix = new Matrix();
            matrix.Translate(origin.X, origin.Y);
            // Matrix methods prepend by default, so a point is rotated first and then moved. For
            // Rotate90 this gives (x,y) to (-y,x) + (height-1,0) = (height-1-y, x), the same as
            // ToImage.
            matrix.Rotate((int)rotation);
            return matrix;
        }

        /// <summary>
        /// Draws in frame coordinates under the transform the caller has set.
        /// </summary>
        private static void DrawRoi(Graphics graphics, RegionOfInterest roi, bool drawLabel)
        {
            var colour = Color.FromArgb(roi.DisplayColor.A, roi.DisplayColor.R, roi.DisplayColor.G, roi.DisplayColor.B);
            using var pen = new Pen(colour);
            PointF ToPoint(System.Windows.Point p) => new PointF((float)p.X, (float)p.Y);
            // The state is saved so the centre translation and ROI rotation below are undone
            // before the label and the next ROI.
            var state = graphics.Save();
            switch (roi.RoiType)
            {
                case RoiType.Point:
                    // A MarkerSize square centred on the point.
                    graphics.DrawRectangle(pen, (float)roi.Position.X - MarkerSize / 2f, (float)roi.Position.Y - MarkerSize / 2f, MarkerSize, MarkerSize);
                    break;
                case RoiType.Line:
                    graphics.DrawLine(pen, ToPoint(roi.ConnectionStartPoint), ToPoint(roi.ConnectionEndPoint));
                    break;
                // A polyline needs at least two points and a free-form polygon three. With fewer
                // points, or any other ROI type, no outline is drawn.
                case RoiType.Polyline when roi.ConnectionPoints.Count > 1:
                    graphics.DrawLines(pen, roi.ConnectionPoints.Select(ToPoint).ToArray());
                    break;
                case RoiType.FreeForm when roi.ConnectionPoints.Count > 2:
                    graphics.DrawPolygon(pen, roi.ConnectionPoints.Select(ToPoint).ToArray());
                    break;
                case RoiType.Rectangle:
                case RoiType.Ellipse:
                    // Position is the top-left of the unrotated box. The origin moves to the box
                    // centre so RotationAngle turns the shape about its middle.
                    graphics.TranslateTransform((float)(roi.Position.X + roi.Width / 2), (float)(roi.Position.Y + roi.Height / 2));
                    graphics.RotateTransform((float)roi.RotationAngle);
                    var bounds = new RectangleF((float)-roi.Width / 2, (float)-roi.Height / 2, (float)roi.Width, (float)roi.Height);
                    if (roi.RoiType == RoiType.Ellipse)
                        graphics.DrawEllipse(pen, bounds);
                    else
                        graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    break;
            }
            graphics.Restore(state);

            // The label is drawn after the restore, so it follows only the frame rotation.
            if (drawLabel)
            {
                using var brush = new SolidBrush(colour);
                // Font size is taken in pixels, not points.
                using var font = new Font(FontFamily.GenericSansSerif, roi.RoiLabel.FontSize, GraphicsUnit.Pixel);
                graphics.DrawString(roi.DisplayName, font, brush, ToPoint(roi.RoiLabel.Position));
            }
        }

        private static void DrawMarker(Graphics graphics, int index, int width, Color colour)
        {
            using var pen = new Pen(colour);
            // Index 650 in a 320-wide frame gives x 10 and y 2, because the division is integer
            // before the value becomes float.
            float x = index % width, y = index / width;
            graphics.DrawLine(pen, x - MarkerSize, y, x + MarkerSize, y);
            graphics.DrawLine(pen, x, y - MarkerSize, x, y + MarkerSize);
        }
    }
}
