/*
 * Describes a fixed binary block of slag results and reads one such block out of a byte array. Its
 * size is taken from the packed struct layout once, in the static constructor.
 */
#nullable enable
using System;
using System.Runtime.InteropServices;
using DalneTec.Common;
using System.Runtime.CompilerServices;

namespace DalneTec.Processors.Applications.SlagDetection;

internal static class SlagStreamDataFormat
{
    public static readonly int StreamDataBlockSize;

    /// <summary>
    /// Pack = 1 removes padding, so fields sit back to back and each bool takes one byte. The block
    /// is 16 + 2 + 8 + 1 + 16 + 4 + 8 = 55 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SlagStreamLayout
    {
        public float SteelPercent;
        public float SlagPercent;
        public float TotalSteelPercent;
        public float TotalSlagPercent;
        public bool AlarmStatus;
        public bool WarningStatus;
        public int TapRunTime;
        public int TapTimeRemain;
        public bool TapInProgress;
        public double DetectAreaX;
        public double DetectAreaY;
        public int DetectAreaWidth;
        public long TimeTick;
    };

    static unsafe SlagStreamDataFormat()
    {
        StreamDataBlockSize = sizeof(SlagStreamLayout);
    }
}

public static class SlagStreamReadHelper
{
    public static int StreamDataBlockSize => SlagStreamDataFormat.StreamDataBlockSize;

    public static void Read(
        byte[] sdsInformation,
        int offset,
        SlagResults slagResults,
        out double detectionAreaX,
        out double detectionAreaY,
        out int detectionAreaWidth,
        bool isLoad)
    {
        // The whole block must fit after the offset. For example, offset 110 in a 160-byte array
        // needs bytes up to 165 and throws.
        if (offset + SlagStreamDataFormat.StreamDataBlockSize > sdsInformation.Length)
        {
            throw new Exception("Read past end of data stream");
        }

        var span = sdsInformation.AsSpan();
        // The bytes are reinterpreted in place as the struct by reference, so values are read in
        // the machine's byte order with no intermediate copy of the block.
        ref var streamDataBlock = ref MemoryMarshal.AsRef<SlagStreamDataFormat.SlagStreamLayout>(span.Slice(offset, SlagStreamDataFormat.StreamDataBlockSize));

        // When slagResults is null the status fields are skipped, but the detect area values are
        // still returned through the out parameters.
        if (slagResults != null)
        {
            slagResults.SteelPercentage = streamDataBlock.SteelPercent;
            slagResults.SlagPercentage = streamDataBlock.SlagPercent;
            slagResults.TotalSteelPercentage = streamDataBlock.TotalSteelPercent;
            slagResults.TotalSlagPercentage = streamDataBlock.TotalSlagPercent;
            slagResults.AlarmStatus = streamDataBlock.AlarmStatus;
            slagResults.WarningStatus = streamDataBlock.WarningStatus;
            slagResults.TapRunTime = streamDataBlock.TapRunTime;
            slagResults.TapRemainingTime = streamDataBlock.TapTimeRemain;
            slagResults.IsTapInProgress = streamDataBlock.TapInProgress;
            slagResults.TickTime = streamDataBlock.TimeTick;
        }
        detectionAreaX = streamDataBlock.DetectAreaX;
        detectionAreaY = streamDataBlock.DetectAreaY;
        detectionAreaWidth = streamDataBlock.DetectAreaWidth;
    }
}
