/*
 * Finds a straight, bright ridge in a two-dimensional frame and samples the frame along it.
 * GetLineFromFrame places evenly spaced detection columns, takes the brightest row in each, and
 * then calls CalculateThresholdValue, which sets the _threshold field that GetGoodPoints reads
 * next, so these two calls must stay in that order. It fits a least-squares line to the peaks
 * above the threshold, rejects the result unless there are at least five such peaks and the fit
 * explains more than 97.5% of their row variance, and returns the interpolated values along the
 * fitted line. A rejected frame gives null.
 */
using DalneTec.Common.Settings.ASPS;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DalneTec.Processors.Applications.ASPS
{
    public class WedgeDetection
    {
        private readonly WedgeDetectionSettings _settings;

        public WedgeDetection(WedgeDetectionSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Frame index 0 is x (column) and index 1 is y (row).
        /// </summary>
        public float[] GetLineFromFrame(float[,] frame)
        {
            //Work out detection lines positions
            double lineSpacing = (frame.GetLength(0) - (_settings.FrameMargin * 2.0)) / (_settings.NumberOfDetectionLines - 1.0);
            Point[] linesDetected = new Point[_settings.NumberOfDetectionLines];
            //Work out x-axis values
            for (int i = 0; i < _settings.NumberOfDetectionLines; i++)
            {
                // For width 640, FrameMargin 20 and 11 lines the spacing is (640 - 40) / 10 = 60,
                // so the columns are at x = 20, 80, …, 620.
                int x = (int)Math.Round(_settings.FrameMargin + (i * lineSpacing));
                int y = GetPeakPosition(GetColumn(frame, x));
                linesDetected[i] = new Point(x, y);
            }
            CalculateThresholdValue(frame, linesDetected);
            var goodPeaks = GetGoodPoints(frame, linesDetected);
            if (goodPeaks.Length < 5) return null;
            LineFit fitParameters = LeastSquaresFit(goodPeaks);
            if (fitParameters == null) return null;
            if (CalculateQuality2(goodPeaks, fitParameters.Gradient, fitParameters.Offset) <= 0.975)
            {
                return null;
            }
            return GetLine(frame, fitParameters.Gradient, fitParameters.Offset);
        }

        /// <summary>
        /// Keeps the peaks whose value is strictly above _threshold, so the threshold must already
        /// be computed for this frame.
        /// </summary>
        private Point[] GetGoodPoints(float[,] frame, Point[] points)
        {
            List<Point> goodPeaks = new List<Point>();
            foreach (Point p in points)
            {
                if (frame[p.X, p.Y] > _threshold)
                {
                    goodPeaks.Add(p);
                }
            }
            return goodPeaks.ToArray();
        }

        /// <summary>
        /// For each column x, reads the frame at row m·x + c by linear interpolation between the
        /// rows just below and just above it. Columns where that row falls outside 0 to height-1
        /// are skipped and stay 0 in the result.
        /// </summary>
        public static float[] GetLine(float[,] image, double m, double c)
        {
            int maxX = image.GetLength(0);
            int maxY = image.GetLength(1);

            float[] linePoints = new float[maxX];

            for (int x = 0; x < maxX; x++)
            {
                double yIdeal = (m * x) + c;
                if (yIdeal < 0.0 || yIdeal > maxY - 1) continue;
                float valFloor = image[x, (int)Math.Floor(yIdeal)];
                float valCeiling = image[x, (int)Math.Ceiling(yIdeal)];
                float gradientV = valCeiling - valFloor;
                double distance = yIdeal - (int)Math.Floor(yIdeal);

                // For y = 10.25 this is v[10] + (v[11] - v[10]) × 0.25; on a whole-number row
                // floor and ceiling match and the value is used as is.
                linePoints[x] = (float)(valFloor + (gradientV * distance));
            }
            return linePoints;
        }

        public static float[] GetColumn(float[,] image, int columnIndex)
        {
            int height = image.GetLength(1);
            float[] column = new float[height];
            for (int y = 0; y < height; y++)
            {
                column[y] = image[columnIndex, y];
            }
            return column;
        }

        /// <summary>
        /// Uses a strict greater-than, so when several entries share the maximum the first index
        /// wins.
        /// </summary>
        public static int GetPeakPosition(float[] line)
        {
            float peakValue = line[0];
            int peakIndex = 0;
            for (int i = 1; i < line.Length; i++)
            {
                if (line[i] > peakValue)
                {
                    peakValue = line[i];
                    peakIndex = i;
                }
            }
            return peakIndex;
        }

        /// <summary>
        /// Ordinary least squares of y on x, giving the gradient m and intercept c of y = m·x + c.
        /// </summary>
        public static LineFit LeastSquaresFit(Point[] points)
        {
            double sumX = 0;
            double sumY = 0;
            double sumXY = 0;
            double sumXsqr = 0;
            int n = points.Length;
            for (int i = 0; i < n; i++)
            {
                sumX += points[i].X;
                sumY += points[i].Y;
                sumXY += points[i].X * points[i].Y;
                sumXsqr += points[i].X * points[i].X;
            }
            double denom = (n * sumXsqr) - (sumX * sumX);
            try
            {
                double m = ((n * sumXY) - (sumX * sumY)) / denom;
                double c = ((sumXsqr * sumY) - (sumX * sumXY)) / denom;
                return new LineFit(m, c);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns 1 - SSres / SStot, the share of the points' row variance that the line explains;
        /// 1 is a perfect fit.
        /// </summary>
        public static double CalculateQuality2(Point[] points, double m, double c)
        {
            double n = points.Length;
            double sumY = 0;
            for (int i = 0; i < n; i++)
            {
                sumY += points[i].Y;
            }
            double meanY = sumY / n;

            double sum1 = 0;
            double sum2 = 0;
            for (int i = 0; i < n; i++)
            {
                sum1 += (points[i].Y - meanY) * (points[i].Y - meanY);
                double y = (m * points[i].X) + c;
                sum2 += (points[i].Y - y) * (points[i].Y - y);
            }

            return (sum1 - sum2) / sum1;
        }

        /// <summary>
        /// Starts at 280 and is overwritten by CalculateThresholdValue on every GetLineFromFrame
        /// call before GetGoodPoints uses it.
        /// </summary>
        private int _threshold = 280;
        private void CalculateThresholdValue(float[,] frame, Point[] peaks)
        {
            float total = 0;
            foreach (Point p in peaks)
            {
                total += frame[p.X, p.Y];
            }
            float mean = total / peaks.Length;
            // For ThresholdOffset 10, ThresholdMultiplier 0.8 and a mean peak of 300 this gives 10
            // + 240 = 250; the product is truncated to int and the result is then raised to
            // ThresholdMin if it is lower.
            _threshold = _settings.ThresholdOffset + (int)(_settings.ThresholdMultiplier * mean);
            if (_threshold < _settings.ThresholdMin) _threshold = _settings.ThresholdMin;
        }
    }
}
