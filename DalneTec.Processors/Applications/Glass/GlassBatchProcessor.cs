/*
 * Gets frames from the furnace camera's video receiver and runs one measurement per frame under a
 * lock; the update events are raised only after the lock is released. Measure copies the batch
 * polygon's bounding box into a temperature grid and derives the batch and foam limits from the
 * area mean. In one pass it fills the per-cell Cell statistics, the per-row shares and the wall
 * temperatures. It then publishes these as properties, a frozen overlay bitmap and a BatchResults
 * set, which the Get*Stats methods search. Cell limits from the furnace settings add warning and
 * alarm flags.
 */
using CommonServiceLocator;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings.Glass;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalneTec.Processors.Applications.Glass
{
    /// <summary>
    /// Measures the batch, the raw material still floating on the melt, in the batch area of the
    /// furnace camera. A pixel of the area is batch when it is more than BatchOffsetC below the
    /// area's mean temperature, and foam when it lies within BatchRangeC above that limit. The
    /// area's bounding box is split into RowCount by ColCount cells; after each frame the cells',
    /// rows' and columns' statistics, the batch share of each pixel row, the batchline (the first
    /// pixel row from the charging end whose batch share is below BatchLinePercent) and the
    /// temperatures along both walls are given. Positions are pixel rows from the top of the area.
    /// </summary>
    public class GlassBatchProcessor : IVideoObserver, IDisposable
    {
        public static string ProcessorName = "GlassBatchProcessor";

        public event Action BatchlineYPosChanged;
        public event Action MarkerlinesUpdated;
        public event Action ReversalFrameNameChanged;
        public event Action UpdateTimeFromLastFrameChanged;

        /// <summary>
        /// Serialises Measure calls, so the properties of one frame are written together.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Times the gap between accepted frames. Frames that Measure rejects at its first check
        /// neither read nor restart it.
        /// </summary>
        private readonly Stopwatch _sinceLastFrame = new Stopwatch();
        private readonly GlassFurnaceSettings _furnaceSettings;
        private readonly IDisposable _videoReceiver;
        private BatchResults _results = new BatchResults();
        /// <summary>
        /// The flame reversal direction last seen. When the settings report a different one, a new
        /// reversal frame name is made.
        /// </summary>
        private GlassFlameDirection _lastReversalDirection;
        /// <summary>
        /// Counts reversals since construction; the count numbers the generated frame names
        /// starting at 1.
        /// </summary>
        private int _reversalCount;

        public GlassBatchProcessor(VideoService videoService)
        {
            _furnaceSettings = ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();
            _lastReversalDirection = _furnaceSettings.LastFlameReversalDirection;
            // If no receiver exists for the camera name, _videoReceiver stays null and no frames
            // arrive. Dispose allows for this.
            _videoReceiver = videoService.GetVideoReceiver(_furnaceSettings.CameraName)?.SubscribeObserver(this);
        }

        public Color OverlayColorBatch { get; set; } = Colors.Blue;
        public WriteableBitmap OverlayImage { get; private set; }
        public int ImageWidth { get; private set; }
        public int ImageHeight { get; private set; }
        public int OutputImageHeight { get; private set; }
        public double TotalBatchPercent { get; private set; }
        public float ExceededBatchPercent { get; private set; }
        public Point[] BatchPercentRow { get; private set; }
        public int YPosBatchline { get; private set; }
        public Point StartPointBatchline { get; private set; }
        public Point EndPointBatchline { get; private set; }
        public float TransformedTargetBatchYPos { get; private set; }
        public ObservableCollection<float> TransformedMarkerYpos { get; private set; } = new ObservableCollection<float>();
        public int[] LeftWallTemps { get; private set; }
        public int[] RightWallTemps { get; private set; }
        public Point[] LeftWallTempGraph { get; private set; }
        public Point[] RightWallTempGraph { get; private set; }
        public float MaxTempLeftWall { get; private set; }
        public float MaxTempRightWall { get; private set; }
        public int MaxTempLeftWallPos { get; private set; }
        public int MaxTempRightWallPos { get; private set; }
        public double LastFrameTimeAlternating { get; private set; }
        public string ReversalFrameName { get; private set; }

        /// <summary>
        /// When no matching result exists, for example before the first frame or for an index
        /// outside the grid, an empty item with only the row and column set is returned.
        /// </summary>
        public BatchResultsItem GetCellStats(int row, int column) =>
            _results.CellResults.FirstOrDefault(c => c.Row == row && c.Column == column) ?? new BatchResultsItem { Row = row, Column = column };

        /// <summary>
        /// Row items carry Column -1 and column items carry Row -1, as Combine is called.
        /// </summary>
        public BatchResultsItem GetRowStats(int row) =>
            _results.RowResults.FirstOrDefault(c => c.Row == row) ?? new BatchResultsItem { Row = row };

        public BatchResultsItem GetColumnStats(int column) =>
            _results.ColumnResults.FirstOrDefault(c => c.Column == column) ?? new BatchResultsItem { Column = column };

        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            lock (_lock)
            {
                // A rejected frame raises no event, and the properties keep the values of the last
                // accepted frame.
                if (!Measure(imageFrame))
                {
                    return;
                }
            }

            UpdateTimeFromLastFrameChanged?.Invoke();
            BatchlineYPosChanged?.Invoke();
            MarkerlinesUpdated?.Invoke();
        }

        private bool Measure(ImageFrame frame)
        {
            int width = frame.MetaData.FrameWidth;
            int height = frame.MetaData.FrameHeight;
            List<Point> area = _furnaceSettings.BatchArea;
            // A polygon needs at least three points. Frames failing this check leave every
            // property untouched.
            if (frame.FrameData == null || area.Count < 3 || width <= 0 || height <= 0)
            {
                return false;
            }

            ImageWidth = width;
            ImageHeight = height;
            // The first accepted frame gives 0 because the stopwatch has not been started yet.
            LastFrameTimeAlternating = _sinceLastFrame.IsRunning ? _sinceLastFrame.Elapsed.TotalSeconds : 0;
            _sinceLastFrame.Restart();

            // The bounding box is clamped to the frame, so polygon points outside the image only
            // widen it to the edge.
            int left = Math.Clamp((int)area.Min(p => p.X), 0, width - 1);
            int right = Math.Clamp((int)area.Max(p => p.X), 0, width - 1);
            int top = Math.Clamp((int)area.Min(p => p.Y), 0, height - 1);
            int bottom = Math.Clamp((int)area.Max(p => p.Y), 0, height - 1);
            int areaRows = bottom - top + 1;
            OutputImageHeight = areaRows;

            // The temperatures of the pixels inside the area, NaN outside it.
            ushort[] deciK = frame.FrameData.DeciKValues;
            // The grid is indexed relative to the box's top-left corner. A box from x 10 to 19 and
            // y 5 to 8 gives 4 rows by 10 columns.
            var temps = new float[areaRows, right - left + 1];
            double sum = 0;
            int count = 0;
            for (int y = top; y <= bottom; y++)
            {
                for (int x = left; x <= right; x++)
                {
                    float t = float.NaN;
                    if (RegionOfInterest.IsInsidePolygon(area, x, y))
                    {
                        // deciK is indexed with the full frame width, so the value array is read
                        // row by row.
                        t = TemperatureConverter.ConvertDeciKelvinToCelsius(deciK[y * width + x], frame.IsOffset);
                        sum += t;
                        count++;
                    }

                    temps[y - top, x - left] = t;
                }
            }

            // If no pixel lies inside the polygon, the mean cannot be taken and the frame is
            // rejected. The timer, image size and OutputImageHeight have already been updated by
            // then.
            if (count == 0)
            {
                return false;
            }

            // For example, with a mean of 1400 °C, BatchOffsetC 50 and BatchRangeC 30, pixels
            // below 1350 are batch, pixels from 1350 to below 1380 are foam, and pixels at 1380 or
            // above are neither.
            double batchLimit = sum / count - _furnaceSettings.BatchOffsetC;
            double foamLimit = batchLimit + _furnaceSettings.BatchRangeC;
            // Zero or negative counts from the settings are treated as one row or column.
            int rows = Math.Max(1, _furnaceSettings.RowCount);
            int cols = Math.Max(1, _furnaceSettings.ColCount);
            var cells = new Cell[rows, cols];
            // The overlay covers the whole frame and stays all zero, which is transparent in
            // Bgra32, except at batch pixels. This keeps it aligned with the camera image.
            var overlay = new byte[width * height * 4];
            var rowShare = new Point[areaRows];
            var leftWall = new int[areaRows];
            var rightWall = new int[areaRows];
            int batchPixels = 0, batchBeyondTarget = 0;
            int batchline = -1;
            // TargetBatchLine is compared with r, the row counted from the area top, so it is read
            // as an area row.
            TransformedTargetBatchYPos = _furnaceSettings.TargetBatchLine;

            for (int r = 0; r < areaRows; r++)
            {
                int rowPixels = 0, rowBatch = 0;
                for (int c = 0; c <= right - left; c++)
                {
                    float t = temps[r, c];
                    if (float.IsNaN(t))
                    {
                        continue;
                    }

                    // The first and last pixels inside the polygon on each row give the wall
                    // temperatures, truncated to whole degrees. A row with no pixel inside keeps 0
                    // for both.
                    if (rowPixels == 0)
                    {
                        leftWall[r] = (int)t;
                    }

                    rightWall[r] = (int)t;
                    rowPixels++;
                    bool isBatch = t < batchLimit;
                    // Rows and columns are spread evenly over the grid. With 100 area rows and
                    // RowCount 4, rows 0 to 24 go to cell row 0, rows 25 to 49 to cell row 1, and
                    // so on. Cells are created on first use, so a cell with no pixel inside the
                    // polygon stays null.
                    Cell cell = cells[r * rows / areaRows, c * cols / (right - left + 1)] ??= new Cell();
                    cell.Add(t, isBatch, !isBatch && t < foamLimit);
                    if (isBatch)
                    {
                        rowBatch++;
                        batchPixels++;
                        // Batch pixels on rows below the target (larger r) count as beyond it.
                        // ExceededBatchPercent is their share of all batch pixels.
                        batchBeyondTarget += r > TransformedTargetBatchYPos ? 1 : 0;
                        // The box offset is added back to give frame coordinates, at 4 bytes per
                        // pixel in B, G, R, A order.
                        int i = ((r + top) * width + c + left) * 4;
                        overlay[i] = OverlayColorBatch.B;
                        overlay[i + 1] = OverlayColorBatch.G;
                        overlay[i + 2] = OverlayColorBatch.R;
                        overlay[i + 3] = OverlayColorBatch.A;
                    }
                }

                // A row with no pixel inside the polygon counts as 0 % batch, so it stops the
                // batchline search whenever BatchLinePercent is above 0. For example, with a limit
                // of 50, rows at 100, 80 and 40 % put the batchline at row 2.
                double share = rowPixels == 0 ? 0 : 100.0 * rowBatch / rowPixels;
                rowShare[r] = new Point(r, share);
                if (batchline < 0 && share < _furnaceSettings.BatchLinePercent)
                {
                    batchline = r;
                }
            }

            // When no row falls below the limit, the batchline is placed on the last row of the
            // area.
            YPosBatchline = batchline < 0 ? areaRows - 1 : batchline;
            // Both points are in frame coordinates and span the box width.
            StartPointBatchline = new Point(left, top + YPosBatchline);
            EndPointBatchline = new Point(right, top + YPosBatchline);
            BatchPercentRow = rowShare;
            // This is a share of the pixels inside the polygon, not of the whole bounding box.
            TotalBatchPercent = 100.0 * batchPixels / count;
            ExceededBatchPercent = batchPixels == 0 ? 0 : 100f * batchBeyondTarget / batchPixels;
            // A new collection is made on each accepted frame, holding the marker distances
            // exactly as they are in the settings.
            TransformedMarkerYpos = new ObservableCollection<float>(_furnaceSettings.MarkerLinesDistances);
            SetWalls(leftWall, rightWall);
            _results = BuildResults(cells, rows, cols);

            // A frozen bitmap can be read from other threads. Bgra32 matches the overlay buffer's
            // 4 bytes per pixel and its width * 4 stride.
            var bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            bitmap.WritePixels(new Int32Rect(0, 0, width, height), overlay, width * 4, 0);
            bitmap.Freeze();
            OverlayImage = bitmap;

            // Changes to the reversal direction are picked up only on accepted frames. The counter
            // is raised before the name is made, so the first reversal is numbered 1, and only the
            // file name part is kept.
            if (_furnaceSettings.LastFlameReversalDirection != _lastReversalDirection)
            {
                _lastReversalDirection = _furnaceSettings.LastFlameReversalDirection;
                ReversalFrameName = Path.GetFileName(CreateFilenameForLoggingBatchFrame.GenerateRecordingFileName(
                    string.Empty, "png", _lastReversalDirection, 'B', ++_reversalCount));
                // This event is raised while the lock is still held, unlike the three events in
                // OnVideoUpdate.
                ReversalFrameNameChanged?.Invoke();
            }

            return true;
        }

        /// <summary>
        /// Graph points are (area row, temperature). Each maximum position is the first row holding
        /// the highest value. Rows outside the polygon count as 0, so they can be chosen only when
        /// every wall temperature is 0 or lower.
        /// </summary>
        private void SetWalls(int[] leftWall, int[] rightWall)
        {
            LeftWallTemps = leftWall;
            RightWallTemps = rightWall;
            LeftWallTempGraph = leftWall.Select((t, r) => new Point(r, t)).ToArray();
            RightWallTempGraph = rightWall.Select((t, r) => new Point(r, t)).ToArray();
            MaxTempLeftWallPos = Array.IndexOf(leftWall, leftWall.Max());
            MaxTempRightWallPos = Array.IndexOf(rightWall, rightWall.Max());
            MaxTempLeftWall = leftWall[MaxTempLeftWallPos];
            MaxTempRightWall = rightWall[MaxTempRightWallPos];
        }

        /// <summary>
        /// Every grid cell is emitted row by row, including cells with no pixels, which report all
        /// zeros. Flags are set only where the settings grid has a non-ignored entry at that index,
        /// so a smaller settings grid leaves the outer cells unflagged. The comparisons use &gt;=,
        /// so a cell exactly at a limit triggers it.
        /// </summary>
        private BatchResults BuildResults(Cell[,] cells, int rows, int cols)
        {
            var results = new BatchResults { RowCount = rows, ColCount = cols };
            BatchCell[,] limits = _furnaceSettings.BatchCells;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    BatchResultsItem item = (cells[r, c] ?? new Cell()).ToItem(r, c);
                    BatchCell limit = r < limits.GetLength(0) && c < limits.GetLength(1) ? limits[r, c] : null;
                    if (limit != null && !limit.IsCellIgnored)
                    {
                        item.BatchWarning = item.BatchPc >= limit.BatchWarningPercent;
                        item.BatchAlarm = item.BatchPc >= limit.BatchAlarmPercent;
                        item.FoamWarning = item.FoamPc >= limit.FoamWarningPercent;
                        item.FoamAlarm = item.FoamPc >= limit.FoamAlarmPercent;
                    }

                    results.CellResults.Add(item);
                }
            }

            // Row and column totals merge the raw cell counts, so their percentages are weighted
            // by pixel count rather than averaged over cells. They carry no warning flags.
            for (int r = 0; r < rows; r++)
            {
                results.RowResults.Add(Combine(Enumerable.Range(0, cols).Select(c => cells[r, c]), r, -1));
            }

            for (int c = 0; c < cols; c++)
            {
                results.ColumnResults.Add(Combine(Enumerable.Range(0, rows).Select(r => cells[r, c]), -1, c));
            }

            return results;
        }

        /// <summary>
        /// The index passed as -1 marks the dimension the item does not belong to.
        /// </summary>
        private static BatchResultsItem Combine(IEnumerable<Cell> cells, int row, int column)
        {
            var total = new Cell();
            foreach (Cell cell in cells.Where(c => c != null))
            {
                total.Merge(cell);
            }

            return total.ToItem(row, column);
        }

        public void Dispose()
        {
            _videoReceiver?.Dispose();
        }

        /// <summary>
        /// Running statistics for one cell. Min and max start at the extreme values so the first
        /// Add sets both, and ToItem reports zeros while the count is 0.
        /// </summary>
        private class Cell
        {
            private double _min = double.MaxValue, _max = double.MinValue, _sum;
            private int _count, _batch, _foam;

            public void Add(double t, bool isBatch, bool isFoam)
            {
                _min = Math.Min(_min, t);
                _max = Math.Max(_max, t);
                _sum += t;
                _count++;
                _batch += isBatch ? 1 : 0;
                _foam += isFoam ? 1 : 0;
            }

            public void Merge(Cell other)
            {
                // Merging an empty cell leaves min and max unchanged, because its extremes are
                // still the starting values.
                _min = Math.Min(_min, other._min);
                _max = Math.Max(_max, other._max);
                _sum += other._sum;
                _count += other._count;
                _batch += other._batch;
                _foam += other._foam;
            }

            public BatchResultsItem ToItem(int row, int column) => new BatchResultsItem
            {
                Row = row,
                Column = column,
                Min = _count == 0 ? 0 : _min,
                Max = _count == 0 ? 0 : _max,
                Mean = _count == 0 ? 0 : _sum / _count,
                BatchPx = _batch,
                BatchPc = _count == 0 ? 0 : 100.0 * _batch / _count,
                FoamPx = _foam,
                FoamPc = _count == 0 ? 0 : 100.0 * _foam / _count
            };
        }
    }
}
