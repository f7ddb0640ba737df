using System;

namespace DalneTec.Common.Imaging
{
    /// <summary>
    /// The pixel buffers of one frame: raw values (brightness or instrument units), the integrated
    /// raw values when frame integration is on, and the temperatures in deci-Kelvin.
    /// </summary>
    public class FrameData
    {
        /// <summary>
        /// Times in milliseconds spent on each step of receiving and processing a frame.
        /// </summary>
        public struct FrameStatisticsStruct
        {
            public float RXWaitTime;
            public float ReadFrameTime;
            public float InterframeDelayTime;
            public float LensCorrectTime;
            public float FrameIntegrateTime;
            public float FrameCalculateTime;
            public float RoiCalculateTime;
            public float RocTime;

            public float TotalProcessTime =>
                LensCorrectTime + FrameIntegrateTime + FrameCalculateTime + RoiCalculateTime + RocTime;
        }

        public FrameStatisticsStruct ProcessingStats;

        private ushort[] _integratedRawValues;

        public FrameData(ushort[] rawValues, ushort[] deciKValues)
        {
            RawValues = rawValues;
            DeciKValues = deciKValues;
        }

        public FrameData(int length, bool usesIntegratedBuffer) : this(new ushort[length], new ushort[length])
        {
            UsesIntegratedBuffer = usesIntegratedBuffer;
        }

        /// <summary>
        /// A copy with its own buffers.
        /// </summary>
        public FrameData(FrameData other) : this((ushort[])other.RawValues.Clone(), (ushort[])other.DeciKValues.Clone())
        {
            _integratedRawValues = (ushort[])other._integratedRawValues?.Clone();
            UsesIntegratedBuffer = other.UsesIntegratedBuffer;
            ProcessingStats = other.ProcessingStats;
        }

        public ushort[] RawValues { get; private set; }

        public ushort[] DeciKValues { get; }

        /// <summary>
        /// The temperature of the pixel at index in the given unit.
        /// </summary>
        public float this[int index, DALTATO.Common.TemperatureUnits units] =>
            (float)TemperatureProcessing.TemperatureConverter.ConvertValue(DeciKValues[index] / 10.0, Enumerations.TemperatureUnits.K,
                (Enumerations.TemperatureUnits)units);

        /// <summary>
        /// When false, IntegratedRawValues is the raw buffer itself.
        /// </summary>
        public bool UsesIntegratedBuffer { get; set; }

        public ushort[] IntegratedRawValues =>
            UsesIntegratedBuffer ? _integratedRawValues ??= new ushort[RawValues.Length] : RawValues;

        public ushort[] BrightnessValues => IntegratedRawValues;

        public int Length => RawValues.Length;

        /// <summary>
        /// Exchanges the raw buffer with the given one, which then holds the previous raw values.
        /// </summary>
        public void SwapRawBuffer(ref ushort[] buffer)
        {
            (RawValues, buffer) = (buffer, RawValues);
        }
    }
}
