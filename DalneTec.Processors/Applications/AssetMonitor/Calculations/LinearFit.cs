/*
 * Fits a straight line, y = Gradient * x + Offset, to a contiguous run of paired samples by
 * ordinary least squares and adds goodness-of-fit figures. The first overload fits the whole
 * arrays. The second validates the region, sums x and y, and takes the slope from deviations about
 * the mean x. It then estimates the noise from neighbouring points and derives R-squared and
 * chi-squared from the residuals. If every x in the region is the same, it returns an infinite
 * gradient and NaN for everything else instead of throwing.
 */
using System;

namespace DalneTec.Processors.Applications.AssetMonitor.Calculations
{
    public static class LinearFit
    {
        public static LinearFitResult Fit(double[] xData, double[] yData)
        {
            return Fit(xData, yData, 0, xData.Length);
        }

        /// <summary>
        /// The region runs from startIndex to startIndex + length - 1 inclusive. The two-point
        /// check applies to the whole array length, not to length.
        /// </summary>
        public static LinearFitResult Fit(double[] xData, double[] yData, int startIndex, int length)
        {
            if (xData.Length != yData.Length)
            {
                throw new ArgumentException("The x and y data arrays must contain the same number of data points.");
            }
            if (xData.Length < 2)
            {
                throw new ArgumentException("The fit region must contain at least two points for a linear fit.");
            }
            if (startIndex < 0 || startIndex >= xData.Length)
            {
                throw new ArgumentException("The start of the fit region lies outside the data arrays.");
            }
            int endIndex = startIndex + length - 1;
            if (endIndex >= xData.Length)
            {
                throw new ArgumentException("The end of the fit region lies outside the data arrays.");
            }

            double xSum = 0;
            double ySum = 0;

            for (int i = startIndex; i <= endIndex; i++)
            {
                xSum += xData[i];
                ySum += yData[i];
            }

            double slope = 0;
            double meanX = xSum / length;
            var sxoss = 0.0;

            // Calculate the slope of the least squares fit
            for (int i = startIndex; i <= endIndex; i++)
            {
                double diff = xData[i] - meanX;
                sxoss += diff * diff;
                // Accumulating diff * y instead of diff * (y - meanY) gives the same slope,
                // because the diffs sum to zero. Example: x = {0,1,2} and y = {1,3,5} give meanX
                // 1, sxoss 2, a slope sum of 4, and so a slope of 2.
                slope += diff * yData[i];
            }
            if (Math.Abs(sxoss) < 1e-12)
            {
                return new LinearFitResult(double.PositiveInfinity, double.NaN,
                                           double.NaN, double.NaN);
            }
            slope /= sxoss;
            // Continuing the example, the intercept is (9 - 3 * 2) / 3 = 1.
            var intercept = (ySum - xSum * slope) / length;

            // Calculate the Chi Squared statistic according to Numerical Recipes, section 14.2
            var dev = 1e-8;
            // dev estimates the noise variance. For each interior point it takes the distance from
            // the midpoint of its two neighbours, averages these over the length - 2 interior
            // points, and squares the result. With only two points it keeps its 1e-8 seed.
            if (length >= 3)
            {
                for (int i = startIndex + 1; i < endIndex; i++)
                {
                    dev += Math.Abs(yData[i] - 0.5 * (yData[i + 1] + yData[i - 1]));
                }
                dev /= (length - 2);
                dev *= dev;
                // An exact line leaves dev near zero. In the example it is (1e-8)^2 = 1e-16, which
                // is reset to 1e-8 so the chi-squared division stays finite.
                if (Math.Abs(dev) < 1e-12)
                {
                    dev = 1e-8;
                }
            }

            // Calculate the R-Squared statistic
            var meanY = ySum / length;
            var ssTot = 0.0;
            var ssReg = 0.0;
            for (int i = startIndex; i <= endIndex; i++)
            {
                var fitY = intercept + xData[i] * slope;
                var diff = yData[i] - fitY;
                ssReg += diff * diff;
                diff = yData[i] - meanY;
                ssTot += diff * diff;
            }
            var rSqr = 0.0;
            // When all y values are equal, ssTot is zero and RSqr stays 0 rather than dividing by
            // zero.
            if (Math.Abs(ssTot) > 1e-12)
            {
                rSqr = 1 - ssReg / ssTot;
            }

            // The residual sum of squares is scaled by (length - 1) and the noise estimate. For
            // the example's exact line ssReg is 0, so ChiSqr is 0.
            var chiSqr = ssReg / ((length - 1) * dev);

            return new LinearFitResult(slope, intercept, chiSqr, rSqr);
        }
    }

    /// <summary>
    /// Immutable fit result. ToString prints the line to five significant digits, e.g. "y = 2x + 1"
    /// for the example above.
    /// </summary>
    public class LinearFitResult
    {
        public LinearFitResult(double gradient, double offset, double chiSqr, double rSqr)
        {
            Gradient = gradient;
            Offset = offset;
            ChiSqr = chiSqr;
            RSqr = rSqr;
        }

        public double Gradient { get; }
        public double Offset { get; }
        public double ChiSqr { get; }
        public double RSqr { get; }

        public override string ToString()
        {
            return $"y = {Gradient:G5}x + {Offset:G5}";
        }
    }
}
