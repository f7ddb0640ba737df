/*
 * Subtracts one deci-K frame from another pixel by pixel and builds a new relative frame from the
 * result. ProcessImageFrames puts the two operands in order. SubtractFrames writes each
 * difference, shifted by 32000 and clamped to 0..65535, into a reused buffer while it gathers the
 * min, max, sum and per-lane extremes. UpdateMetadata turns those figures back into signed values
 * for the temperature and auto-palette metadata. A result pixel of 32000 therefore means no
 * change, and 32050 means the first operand is 50 deci-K higher.
 */
using System;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.TemperatureProcessing;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace DalneTec.Processors.CalculatedImage
{
    public class ImageSubtractOperation : IImageOperation
    {
        /// <summary>
        /// Per-frame figures from SubtractFrames, all in the shifted scale centred on 32000.
        /// MinVectAvg and MaxVectAvg are averages of the per-lane extremes from the vector loop,
        /// not averages over all pixels.
        /// </summary>
        private class SubtractCalculationArtifacts
        {
            public ushort MinValue { get; set; }
            public ushort MaxValue { get; set; }
            public ushort MinVectAvg { get; set; }
            public ushort MaxVectAvg { get; set; }
            public long FrameSum { get; set; }
        }
        const ushort DefaultCalculatedFrameOffset = 32000;
        private const int AutoPaletteRange = 2;
        private int _paletteRange = 20000;
        /// <summary>
        /// Kept between calls: SubtractFrames allocates a new array only when the pixel count
        /// differs from the last call, and the array is then handed to the new FrameData.
        /// </summary>
        private ushort[] _calculationBuffer = [];

        public ImageFrame ProcessImageFrames(ushort[] referenceImageDeciKValues, ImageFrame imageFrame, ImageOperandOrder order)
        {
            ushort[] value1 = imageFrame.FrameData.DeciKValues;
            ushort[] value2 = referenceImageDeciKValues;

            // The default is live minus reference, and only ReferenceFrameMinusLive swaps the
            // operands. Example: live 3000 and reference 2950 give 32050 by default and 31950 when
            // swapped.
            if (order == ImageOperandOrder.ReferenceFrameMinusLive)
            {
                value1 = referenceImageDeciKValues;
                value2 = imageFrame.FrameData.DeciKValues;
            }
            var calcResults = SubtractFrames(value1, value2, ref _calculationBuffer);

            FrameData frameData = new FrameData(imageFrame.FrameData.RawValues, _calculationBuffer);
            // The copy is marked as relative and records the 32000 centre, so readers can remove
            // the shift.
            ImageFrame calculatedFrame = new ImageFrame(imageFrame) { FrameData = frameData, IsRelativeValues=true, Offset = DefaultCalculatedFrameOffset };
            UpdateMetadata(calculatedFrame, calcResults);
            return calculatedFrame;
        }

        private void UpdateMetadata(ImageFrame newImageFrame, SubtractCalculationArtifacts calcResults)
        {
            // Undoes the 32000 shift, so a MaxValue of 32450 becomes 450.
            int maxValue = calcResults.MaxValue - DefaultCalculatedFrameOffset;
            int minValue = calcResults.MinValue - DefaultCalculatedFrameOffset;
            // The mean divides the shifted sum by the frame's BufferSize and then removes the
            // shift.
            int meanValue = (int)Math.Round((calcResults.FrameSum / (double)newImageFrame.BufferSize) - DefaultCalculatedFrameOffset, 0); 
            // The palette is symmetric around zero and wide enough for the larger of the two
            // averaged extremes. Example: MaxVectAvg 32450 and MinVectAvg 31800 give max(450, 200)
            // = 450. Any result under 100 is raised to 100.
            int paletteRange = Math.Max(calcResults.MaxVectAvg - DefaultCalculatedFrameOffset, DefaultCalculatedFrameOffset - calcResults.MinVectAvg);
            paletteRange = Math.Max(paletteRange, 100);
            float paletteMaxMin = GetTemperatureValue(paletteRange, true);
            FrameMetaData metadata = new FrameMetaData(newImageFrame.MetaData)
            {
                MinTempC = GetTemperatureValue(minValue, newImageFrame.IsRelativeValues),
                MaxTempC = GetTemperatureValue(maxValue, newImageFrame.IsRelativeValues),
                MeanTempC = GetTemperatureValue(meanValue, newImageFrame.IsRelativeValues),
                CameraMinTempC = -3000,
                CameraMaxTempC = 3000,
                AutoPaletteMinC = -paletteMaxMin,
                AutoPaletteMaxC = paletteMaxMin
            };
            newImageFrame.MetaData = metadata;
        }

        /// <summary>
        /// Removes the 32000 centre from a stored pixel, so 31950 becomes -50.
        /// </summary>
        public static int GetActualValue(int value)
        {
            return value - DefaultCalculatedFrameOffset;
        }
        private float GetTemperatureValue(int deciKValues, bool isOffSet)
        {
            return TemperatureConverter.ConvertDeciKelvinToCelsius(deciKValues, isOffSet);
        }

        /// <summary>
        /// DECI-K values from Firefly are between 0 (min) and 65.535 (max) to represent -96.4 C (253.15 DECI-K) to +2298.5C (2673.5 DECI-K)
        /// From a calculation standpoint, it should be fine and also easy to map this to a uint16 number. To do this, let our zero start begin
        /// at 32000. Simple math then allows us to make calculations between 0 and 65535.
        ///
        ///   DECIK                SUB FROM 32000         MAX VALUES
        ///   0        32000           32000                 65535
        ///   32000    0               -32000                65535 - (32000 + max A-32000-A) = 33537;
        ///   65535    32000 + A       A                     (32000 + max A) + A = 65535  Use max(max(A) - 32000, 32000 - min(A)) as the range for calculated max/min.
        /// 
        /// Exceeding upper or lower boundaries will be detected from 32000 + A being less then 0 or 32000 + A greater then 65535.
        /// 
        /// By specifying a center, negatives are avoided, and we can then use UINT16 to press the results.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        private unsafe SubtractCalculationArtifacts SubtractFrames(ushort[] deciKValues1, ushort[] deciKValues2, ref ushort[] result)
        {
            // Both arrays must be non-null and of equal length. A result buffer of the wrong size
            // is replaced, not rejected.
            if (deciKValues1 is null || deciKValues2 is null)
            {
                throw new ArgumentException("Parameter is null");
            }
            if (deciKValues1.Length != deciKValues2.Length)
            {
                throw new ArgumentException("Live and reference image pixels are not same");
            }
            int inputLength = deciKValues1.Length;
            if (result.Length != inputLength)
            {
                result = new ushort[inputLength];
            }

            // Eight ushorts fit in 128 bits. Each half of four is widened to int on its own, so
            // the subtraction can go negative before clamping.
            int vectorSize = Vector128<ushort>.Count;
            int vectorSizeBy2 = vectorSize >> 1;
            fixed (ushort* pA = deciKValues1, pB = deciKValues2, pCalc = result)
            {
                ushort* valuesA = pA;
                ushort* valuesB = pB;
                ushort* calculated = pCalc;
                // Pixels past the last full group of eight are left for the scalar loop below.
                int size = inputLength / vectorSize; // Rounds down :-)
                int sizeCounter = size;
                long sum = 0;
                var adjustment = Vector128.Create((int)DefaultCalculatedFrameOffset);
                var minPixels = Vector128.Create(ushort.MaxValue);
                var maxPixels = Vector128.Create(ushort.MinValue);
                var maxCalcrange = Vector128.Create((int)ushort.MaxValue);
                var minCalcRange = Vector128.Create((int)ushort.MinValue);
                while (sizeCounter > 0)
                {
                    // ushort.MaxValue >> 2 is 16383. Each iteration adds two values of at most
                    // 65535 to every int lane, so one batch reaches at most 16383 × 2 × 65535 =
                    // 2,147,287,410, just under int.MaxValue. After each batch the lanes are
                    // folded into the long sum and restarted at zero.
                    var innerSize = Math.Min(sizeCounter, ushort.MaxValue >> 2);
                    Vector128<int> sumVector = Vector128.Create(0);
                    for (int i = 0; i < innerSize; i++)
                    {
                        // Each load reads four ushorts and zero-extends them to int. The second
                        // pair reads the upper four of the same eight.
                        var vA = Sse41.ConvertToVector128Int32(valuesA);
                        var vB = Sse41.ConvertToVector128Int32(valuesB);
                        var v2a = Sse41.ConvertToVector128Int32(valuesA + vectorSizeBy2);
                        var v2b = Sse41.ConvertToVector128Int32(valuesB + vectorSizeBy2);
                        valuesA += vectorSize;
                        valuesB += vectorSize;

                        var v1 = Sse2.Subtract(vA, vB);
                        var v2 = Sse2.Subtract(v2a, v2b);
                        // Shifts the difference by 32000, then clamps it to 0..65535. Live 100
                        // minus reference 40000 gives -7900, which is stored as 0, so saturated
                        // pixels are counted at the limit in the sum, min and max.
                        v1 = Sse2.Add(v1, adjustment);
                        v2 = Sse2.Add(v2, adjustment);

                        v1 = Sse41.Max(Sse41.Min(v1, maxCalcrange), minCalcRange);
                        v2 = Sse41.Max(Sse41.Min(v2, maxCalcrange), minCalcRange);

                        // The values are already clamped, so the saturating pack only narrows them
                        // back to eight ushorts in their original order.
                        var v = Sse41.PackUnsignedSaturate(v1, v2);
                        Sse2.Store(calculated, v);
                        calculated += vectorSize;

                        sumVector = Sse2.Add(sumVector, v1);
                        // Min and max are kept per lane across the whole frame and are reduced
                        // only after the loop.
                        minPixels = Sse41.Min(minPixels, v);
                        sumVector = Sse2.Add(sumVector, v2);
                        maxPixels = Sse41.Max(maxPixels, v);
                    }
                    sizeCounter -= innerSize;
                    for (int i = 0; i < Vector128<int>.Count; i++)
                    {
                        sum += sumVector.GetElement(i);
                    }
                }
                ushort cMin = ushort.MaxValue;
                ushort cMax = ushort.MinValue;
                 
                 int avgValue1 = 0;
                 int avgValue2 = 0;
                // Reduces the lanes. The smallest and largest lane values give the extremes of the
                // vector section, and the lane averages become MinVectAvg and MaxVectAvg. With
                // fewer than eight pixels the lanes keep their starting values, so MinVectAvg is
                // 65535 and MaxVectAvg is 0.
                for (int i = 0; i < vectorSize; i++)
                {
                    var value = minPixels.GetElement(i);
                    avgValue1 += value;
                    if (value < cMin)
                    {
                        cMin = value;
                    }
                    value = maxPixels.GetElement(i);
                    avgValue2 += value;
                    if (value > cMax)
                    {
                        cMax = value;
                    }
                }
                avgValue2 /= vectorSize;
                avgValue1 /= vectorSize;
                // Scalar tail for the last inputLength % 8 pixels, using the same shift, clamp and
                // bookkeeping. For example, 1003 pixels leave three for this loop.
                for (int i = size * vectorSize; i < inputLength; i++)
                {
                    var v1 = pA[i];
                    var v2 = pB[i];

                    var calc = v1 - v2 + DefaultCalculatedFrameOffset;
                    calc = calc < 0 ? 0 : calc;
                    calc = calc > ushort.MaxValue ? ushort.MaxValue : calc;
                    sum += calc;
                    var value = (ushort)calc;
                    pCalc[i] = value;
                    if (value > cMax)
                    {
                        cMax = value;
                    }
                    if (value < cMin)
                    {
                        cMin = value;
                    }
                }
                // FrameSum covers every pixel in the shifted scale, from both the vector part and
                // the tail.
                return new SubtractCalculationArtifacts()
                {
                    MinValue = cMin, MaxValue = cMax, MinVectAvg = (ushort)avgValue1, MaxVectAvg = (ushort)avgValue2, FrameSum = sum
                };
            }
        }
    }
}
