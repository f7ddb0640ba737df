/*
 * Fits a straight line y = gradient·x + offset to hot points, weighting each point by its
 * temperature, and clips the line to the ROI rectangle. TryGetLineFromROI runs the weighted fit
 * and collects the places where the line crosses the rectangle's edges. It passes them to
 * TryFindFarthestPair, and the two points farthest apart become the segment's ends. GetLineFromROI
 * wraps that result as a nullable tuple. Points lined up almost vertically produce no line,
 * because the fit fails when the weighted spread of x is too small.
 */
using System;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Linq;
using System.Numerics;

namespace DalneTec.Processors.Applications.WedgeProcessor
{
    /// <summary>
    /// Computes the longest temperature-weighted line through an ROI using a single-pass WLS fit.
    /// Writes two Vector2 endpoints (inside ROI) corresponding to the longest segment of the fitted line that lies within the ROI.
    /// </summary>
    internal static class WedgeDetection
    {
        /// <summary>
        /// Below this gradient magnitude the line counts as horizontal and is not intersected with
        /// top and bottom.
        /// </summary>
        private const double SlopeTolerance = 1e-12;
        /// <summary>
        /// Widens every edge slightly, so crossings that land exactly on a border survive float
        /// rounding.
        /// </summary>
        private const double BoundsEps = 1e-9;
        /// <summary>
        /// Minimum weighted spread of x. A smaller spread, as with a vertical cluster of points,
        /// makes the slope unstable.
        /// </summary>
        private const double VarianceTolerance = 1e-6;
        private const int MaxCandidates = 4; // Maximum intersections with rectangle
        /// <summary>
        /// Counted over all points passed in, including those later skipped for non-positive
        /// temperature.
        /// </summary>
        private const int MinimumPoints = 5;

        /// <summary>
        /// Computes the longest temperature-weighted line within the ROI (zero-alloc).
        /// </summary>
        public static bool TryGetLineFromROI(MyPointTemperatureStruct[] hotPointsWithTemp, int hotPointsCount,
            int xPosition, int yPosition, int roiHeight, int roiWidth,
            out Vector2 startPoint, out Vector2 endPoint)
        {
            startPoint = default!;
            endPoint = default!;

            // Only the first hotPointsCount entries are used; a count larger than the array length
            // makes the fit loop throw.
            if (hotPointsWithTemp == null || hotPointsCount < MinimumPoints)
                return false;

            // Compute weighted slope and intercept with per-point temperature weighting.
            if (!TryWeightedLeastSquaresFit(hotPointsWithTemp, hotPointsCount, out var fit))
                return false;

            double gradient = fit.Gradient, offset = fit.Offset;

            // ROI bounds (double)
            double left = xPosition, right = xPosition + roiWidth;
            // top is the smaller y when roiHeight is positive.
            double top = yPosition, bottom = yPosition + roiHeight;

            // Collect up to MaxCandidates valid rectangle intersections (stack-only)
            Span<Vector2> candidates = stackalloc Vector2[MaxCandidates];
            int candidateOffset = 0;

            // Evaluate at x = left and x = right
            double yAtLeft = gradient * left + offset;
            double yAtRight = gradient * right + offset;
            // Example: gradient 0.5, offset 0 and an ROI spanning 0..100 in x and y give yAtLeft 0
            // and yAtRight 50. Both are inside, so (0,0) and (100,50) become candidates.
            if (IsWithin(yAtLeft, top, bottom))
                candidates[candidateOffset++] = new Vector2((float)left, (float)yAtLeft);
            if (IsWithin(yAtRight, top, bottom))
                candidates[candidateOffset++] = new Vector2((float)right, (float)yAtRight);

            // Non-horizontal line: evaluate at y = top and y = bottom
            if (Math.Abs(gradient) > SlopeTolerance)
            {
                // Continuing the example: xAtTop is 0, which repeats (0,0), and xAtBottom is 200,
                // which falls outside.
                double xAtTop = (top - offset) / gradient;
                double xAtBottom = (bottom - offset) / gradient;

                // Each add is guarded so the four-slot stack buffer cannot overflow.
                if (candidateOffset < MaxCandidates && IsWithin(xAtTop, left, right))
                    candidates[candidateOffset++] = new Vector2((float)xAtTop, (float)top);
                if (candidateOffset < MaxCandidates && IsWithin(xAtBottom, left, right))
                    candidates[candidateOffset++] = new Vector2((float)xAtBottom, (float)bottom);
            }
            else
            {
                // Horizontal line: only consider y = offset, adding left/right border points.
                double horizontalY = offset;
                // The left and right points added here were already added above, because the
                // gradient is almost zero. Duplicates do not change the farthest pair.
                if (IsWithin(horizontalY, top, bottom))
                {
                    if (candidateOffset < MaxCandidates)
                        candidates[candidateOffset++] = new Vector2((float)left, (float)horizontalY);
                    if (candidateOffset < MaxCandidates)
                        candidates[candidateOffset++] = new Vector2((float)right, (float)horizontalY);
                }
            }

            // A line that misses the rectangle, or touches it at only one point, leaves fewer than
            // two candidates.
            if (candidateOffset < 2)
                return false;

            // Select farthest pair from candidates in one pass (no sqrt until needed).
            if (!TryFindFarthestPair(candidates[..candidateOffset], out startPoint, out endPoint))
                return false;
            return true;
        }

        /// <summary>
        /// Nullable tuple wrapper.
        /// </summary>
        public static (Vector2 a, Vector2 b)? GetLineFromROI(MyPointTemperatureStruct[] hotPointsWithTemp, int hotPointsCount,
    int xPosition, int yPosition, int roiHeight, int roiWidth)
        {
            if (TryGetLineFromROI(hotPointsWithTemp, hotPointsCount, xPosition, yPosition, roiHeight, roiWidth, out var start, out var end))
            {
                return (start, end);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsWithin(double v, double min, double max)
            => v >= min - BoundsEps && v <= max + BoundsEps;

        /// <summary>Finds the candidate pair with maximum squared distance.</summary>
        private static bool TryFindFarthestPair(ReadOnlySpan<Vector2> candidates, out Vector2 pointA, out Vector2 pointB)
        {
            pointA = default!;
            pointB = default!;

            if (candidates.Length < 2)
                return false;

            double maxDistanceSquared = double.NegativeInfinity;

            for (int i = 0; i < candidates.Length; i++)
            {
                for (int j = i + 1; j < candidates.Length; j++)
                {
                    var a = candidates[i];
                    var b = candidates[j];
                    double dx = a.X - b.X;
                    double dy = a.Y - b.Y;
                    double distanceSquared = dx * dx + dy * dy;

                    if (distanceSquared > maxDistanceSquared)
                    {
                        maxDistanceSquared = distanceSquared;
                        pointA = a;
                        pointB = b;
                    }
                }
            }

            // Zero means all candidates coincide, for example a line touching only one corner, so
            // there is no usable segment.
            return maxDistanceSquared > 0;
        }

        /// <summary>
        /// Temperature-weighted least-squares straight-line fit (zero allocation, single pass).
        /// </summary>
        private static bool TryWeightedLeastSquaresFit(
            MyPointTemperatureStruct[] samples,
            int count,
            out LineFit fit)
        {
            fit = default;

            if (samples == null || count < 2)
                return false;

            // The weighted means and sums about the mean are updated point by point in one pass,
            // without summing raw squares.
            double totalWeight = 0;
            double meanX = 0, meanY = 0;
            double sumWeightedXSquared = 0, sumWeightedCrossProduct = 0;

            for (int i = 0; i < count; i++)
            {
                ref var sample = ref samples[i];
                var p = sample.Point;
                double temperature = sample.Temp;
                // Points with zero or negative temperature get no weight.
                if (temperature <= 0) continue;

                double x = p.X, y = p.Y;

                double newWeight = totalWeight + temperature;
                double centeredX = x - meanX;
                double centeredY = y - meanY;

                // ratio is this point's share of the total weight, and the mean moves that
                // fraction of the way toward the point. The first point gets ratio 1, so the mean
                // becomes that point. A second point of equal weight gets ratio 0.5 and moves the
                // mean halfway.
                double ratio = temperature / newWeight;
                meanX += ratio * centeredX;
                meanY += ratio * centeredY;

                double residualX = x - meanX;
                double residualY = y - meanY;
                // The deviation from the old mean times the deviation from the new mean adds
                // exactly this point's share to the weighted sums of squares and cross products
                // about the mean.
                sumWeightedXSquared += temperature * centeredX * residualX;
                sumWeightedCrossProduct += temperature * centeredX * residualY;

                totalWeight = newWeight;
            }

            // Reached when every temperature was zero or negative.
            if (totalWeight <= 0)
                return false;

            // Also rejects vertical point sets, which have no finite slope in this form.
            if (Math.Abs(sumWeightedXSquared) < VarianceTolerance)
            {
                return false;
            }

            // Weighted covariance divided by weighted x variance gives the least-squares slope,
            // and the intercept makes the line pass through the weighted mean.
            double slope = sumWeightedCrossProduct / sumWeightedXSquared;
            double intercept = meanY - slope * meanX;

            fit = new LineFit(slope, intercept);
            return true;
        }
    }
}
