/*
 * Finds where a product spans a region of interest in a thermal frame and samples its temperature
 * at a leading, a trailing and a center point. ComputeWedgeProfile scans roiPixels, an ordered
 * list of frame pixel indices, for the first and last entries whose deciKelvin value reaches a
 * threshold. It then places the three sample points inside that span using percent offsets and the
 * midpoint. Each sample's raw value is converted to Celsius through the lookup table, and an alarm
 * is raised when the center differs from either edge by at least the delta threshold.
 */
using System.Runtime.CompilerServices;

using DalneTec.Common.Imaging;
using DalneTec.Common.TemperatureProcessing;

namespace DalneTec.Processors.Applications.WedgeProcessor;

public sealed record WedgeProfileResult(
    int StartIndex,
    int FinishIndex,
    int ProductWidth,
    int LeadingIndex,
    int TrailingIndex,
    int CenterIndex,
    float LeadingTempC,
    float TrailingTempC,
    float CenterTempC,
    int LeadingFramePixel,
    int TrailingFramePixel,
    int CenterFramePixel,
    bool EdgeDeltaAlarm)
{
    /// <summary>
    /// True only when a crossing span was found; EmptyResult fails this check because its indices
    /// are -1 and its width is 0.
    /// </summary>
    public bool HasValidEdges => StartIndex >= 0 && FinishIndex >= 0 && ProductWidth > 0;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static WedgeProfileResult ComputeWedgeProfile(
        ushort[] frameDeciK,
        int[] roiPixels,
        double minDetectionTempC,
        double leadingEdgePercent,
        double trailingEdgePercent,
        int deltaThreshold,
        TemperatureLUT roiLut,
        ushort[] frameRawValues)
    {
        ArgumentNullException.ThrowIfNull(frameDeciK);
        ArgumentNullException.ThrowIfNull(roiPixels);

        if (frameDeciK.Length == 0 || roiPixels.Length == 0)
            return EmptyResult();

        leadingEdgePercent = Math.Clamp(leadingEdgePercent, 0.0, 100.0);
        trailingEdgePercent = Math.Clamp(trailingEdgePercent, 0.0, 100.0);

        (int firstIdx, int lastIdx) = FindFirstAndLastCrossingRoiIndices(frameDeciK, roiPixels, minDetectionTempC);
        // Both indices stay -1 when no ROI pixel reaches the threshold, giving the -1/NaN result.
        if (firstIdx < 0 || lastIdx < 0 || lastIdx < firstIdx)
            return EmptyResult();

        int productWidth;
        try
        {
            // These are positions in roiPixels, not frame pixels, and the width counts both ends;
            // for example, first 10 and last 29 give a width of 20.
            productWidth = checked(lastIdx - firstIdx + 1);
        }
        catch (OverflowException)
        {
            throw new ArgumentOutOfRangeException(nameof(lastIdx), lastIdx,
                $"Computed inclusive width overflow: firstIdx={firstIdx}, lastIdx={lastIdx}.");
        }

        // Offsets are counted inward from each end. With width 20 and 10% leading,
        // round(19*0.1=1.9) gives 2, so leadingIdx is 12. With 25% trailing, round(4.75) gives 5,
        // so trailingIdx is 24. The center is (10+29)/2 = 19 by integer division.
        int leadingIdx = firstIdx + PercentToOffset(productWidth, leadingEdgePercent);
        int trailingIdx = lastIdx - PercentToOffset(productWidth, trailingEdgePercent);
        int centerIdx = (firstIdx + lastIdx) / 2;

        // Keeps every sample inside [firstIdx, lastIdx], so the roiPixels lookups below stay
        // within the detected span.
        leadingIdx = Math.Clamp(leadingIdx, firstIdx, lastIdx);
        trailingIdx = Math.Clamp(trailingIdx, firstIdx, lastIdx);
        centerIdx = Math.Clamp(centerIdx, firstIdx, lastIdx);

        int leadingFramePixel = roiPixels[leadingIdx];
        int trailingFramePixel = roiPixels[trailingIdx];
        int centerFramePixel = roiPixels[centerIdx];

        // A frame pixel outside frameRawValues yields NaN rather than an exception.
        float leadingTempC = SafePixelTempC(frameRawValues, leadingFramePixel, roiLut);
        float trailingTempC = SafePixelTempC(frameRawValues, trailingFramePixel, roiLut);
        float centerTempC = SafePixelTempC(frameRawValues, centerFramePixel, roiLut);

        // NaN temperatures fail IsFinite, so an alarm needs a finite center and at least one
        // finite edge. The comparison is inclusive; for example, center 80, leading 74 and
        // threshold 6 raise the alarm.
        bool edgeDeltaAlarm =
            (IsFinite(centerTempC) && IsFinite(leadingTempC) && Math.Abs(centerTempC - leadingTempC) >= deltaThreshold)
            ||
            (IsFinite(centerTempC) && IsFinite(trailingTempC) && Math.Abs(centerTempC - trailingTempC) >= deltaThreshold);

        return new WedgeProfileResult(
            StartIndex: firstIdx,
            FinishIndex: lastIdx,
            ProductWidth: productWidth,
            LeadingIndex: leadingIdx,
            TrailingIndex: trailingIdx,
            CenterIndex: centerIdx,
            LeadingTempC: leadingTempC,
            TrailingTempC: trailingTempC,
            CenterTempC: centerTempC,
            LeadingFramePixel: leadingFramePixel,
            TrailingFramePixel: trailingFramePixel,
            CenterFramePixel: centerFramePixel,
            EdgeDeltaAlarm: edgeDeltaAlarm);
    }

    public static (int FirstIndex, int LastIndex) FindFirstAndLastCrossingRoiIndices(
        ushort[] frameDeciK,
        int[] roiPixels,
        double thresholdCelsius)
    {
        int firstIndex = -1;
        int lastIndex = -1;

        // The threshold is converted once, so the loop compares raw frame deciKelvin values
        // directly. A pixel exactly at the threshold counts as crossing, and cooler gaps between
        // the first and last hits are ignored.
        var thresholdDeciK = TemperatureConverter.ConvertCelsiusToDeciKelvin(thresholdCelsius);

        for (int i = 0; i < roiPixels.Length; i++)
        {
            int pixelIndex = roiPixels[i];
            if (frameDeciK[pixelIndex] < thresholdDeciK)
                continue;

            if (firstIndex == -1)
                firstIndex = i;

            lastIndex = i;
        }

        return (firstIndex, lastIndex);
    }

    /// <summary>
    /// Using width-1 lets 100% move a point from one end of the span to the other, and AwayFromZero
    /// rounds 2.5 up to 3.
    /// </summary>
    private static int PercentToOffset(int inclusiveWidth, double percent)
    {
        // (inclusiveWidth - 1) * percent / 100, rounded away from zero.
        return (int)Math.Round((inclusiveWidth - 1) * (percent / 100.0), MidpointRounding.AwayFromZero);
    }

    private static float SafePixelTempC(ushort[]? frameRawValues, int framePixelIndex, TemperatureLUT roiLut)
    {
        if (framePixelIndex < 0 || framePixelIndex >= frameRawValues!.Length)
            return float.NaN;

        return roiLut.GetTemperatureC(frameRawValues[framePixelIndex]);
    }

    private static bool IsFinite(float value) => float.IsFinite(value);

    /// <summary>
    /// Sentinel result: -1 indices and pixels, zero width, NaN temperatures and no alarm.
    /// </summary>
    private static WedgeProfileResult EmptyResult() => new(
        StartIndex: -1,
        FinishIndex: -1,
        ProductWidth: 0,
        LeadingIndex: -1,
        TrailingIndex: -1,
        CenterIndex: -1,
        LeadingTempC: float.NaN,
        TrailingTempC: float.NaN,
        CenterTempC: float.NaN,
        LeadingFramePixel: -1,
        TrailingFramePixel: -1,
        CenterFramePixel: -1,
        EdgeDeltaAlarm: false);
}
