using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DalneTec.Common.Imaging;
using K4os.Compression.LZ4;

namespace DalneTec.Common.Recording
{
    /// <summary>
    /// A file writer for the L30 file format
    /// </summary>
    internal class LandFrameWriterCompressed
    {
        // Required constants
        private const int MinKeyFrameInterval = 8;
        private const int MaxKeyFrameInterval = 120;
        /// <summary>
        /// This flag sits outside the 0 to 119 range of counter values, so a frame compressed on
        /// its own can be told apart.
        /// </summary>
        private const int SingleFrameCompressModeFlag = -3;

        // Have we initialised?
        private bool _initialised;

        // Buffers
        private byte[] _deltaTempStore = Array.Empty<byte>();
        private byte[] _compressedDeltaTempStore = Array.Empty<byte>();
        private ushort[] _lastKeyFrameValues = Array.Empty<ushort>();

        // Counters
        private int _frameDataLength;
        private int _deltaCount;
        private float _crTarget = 0.65f;
        private float _crLimit = 0.9f;

        /// <summary>
        /// Writes a frame to file
        /// </summary>
        /// <param name="writer">BinaryWriter for output stream</param>
        /// <param name="frame">Frame to write</param>
        /// <param name="singleFrameCompress"></param>
        public void WriteFrame(BinaryWriter writer, ImageFrame frame, bool singleFrameCompress = false)
        {
            // Initialise if first frame written.
            if (!_initialised)
            {
                // All buffers are sized from the first frame, so every later frame must have the
                // same width and height.
                Initialise(frame);
                _initialised = true;
            }

            Span<byte> dataToWrite = null!;
            var frameData = frame.FrameData.IntegratedRawValues.AsSpan();
            var rawFrameDataLength = (_frameDataLength * 2); // Used for calculating compression ratio
            // The frame type is the count before it advances: 0 for a key frame, 1 to 119 for the
            // delta's position after it, or the single-frame flag.
            var frameType = _deltaCount;

            // Force single frame compress
            if (singleFrameCompress)
            {
                dataToWrite = SingleFrameCompress(frameData);
                frameType = SingleFrameCompressModeFlag;
                // Forces the counter to wrap to 0, so the next frame is a key frame. This frame
                // does not update the stored key frame, so any later deltas would otherwise be
                // taken against stale values.
                _deltaCount = MaxKeyFrameInterval - 1;
            }
            // Write (what should be) a key frame
            else if (_deltaCount == 0)
            {
                // The key frame is written as raw bytes and kept so that later delta frames can be
                // taken against it.
                dataToWrite = MemoryMarshal.Cast<ushort, byte>(frameData);
                frameData.CopyTo(_lastKeyFrameValues.AsSpan()); // keeps track of key-frame for delta generation
            }
            // Else it's a delta frame
            else
                dataToWrite = GetDeltaFrame(frameData);

            // No need to use stream version here since we have all data in memory
            var encodedLength = LZ4Codec.Encode(dataToWrite, _compressedDeltaTempStore, LZ4Level.L00_FAST);
            // The ratio is measured against the raw 16-bit size. For example, 640x480 gives 614400
            // bytes, so an encoded length of 300000 is a ratio of about 0.49.
            var compressionRatio = (float)encodedLength / rawFrameDataLength;

            // Update target based on actual data on first delta frame after key frame
            // (key frames are a lot easier to compress than deltas the first time round)
            if (_deltaCount == 1)
            {
                // The first delta after a key frame resets both thresholds, capped at 0.9. For
                // example, a ratio of 0.40 gives a target of 0.46 and a limit of 0.48.
                _crTarget = MathF.Min(0.9f, compressionRatio + 0.06f);
                _crLimit = MathF.Min(0.9f, compressionRatio + 0.08f);
            }
            else
            {
                // This is a moving average that closes 9% of the gap towards ratio + 0.01. It also
                // runs on key and single-compressed frames. For example, with target 0.46 and
                // ratio 0.50 the new target is 0.46 + 0.05 * 0.09 = 0.4645.
                _crTarget = _crTarget + ((compressionRatio + 0.01f - _crTarget) * 0.09f);
            }

            // Each record is an int32 LZ4 length, an int32 frame type, the LZ4 payload, then the
            // metadata, and a reader depends on this order.
            writer.Write(encodedLength);
            writer.Write(frameType);
            writer.BaseStream.Write(_compressedDeltaTempStore.AsSpan(0..encodedLength));

            // Write the frame's meta data
            LandFrameWriter.WriteFrameMetaData(frame, writer);

            // A ratio above the running target or the hard limit only ends the delta run after at
            // least nine deltas. Setting the count to 119 makes the modulo below yield 0, so the
            // next frame becomes a key frame.
            if (_deltaCount > 8)
            {
                if (compressionRatio > _crTarget || compressionRatio > _crLimit)
                    _deltaCount = MaxKeyFrameInterval - 1;
            }

            // Iterate deltaCount until it hits the keyframe interval
            _deltaCount = (_deltaCount + 1) % MaxKeyFrameInterval;
        }

        /// <summary>
        /// Performs a compression of a full frame
        /// </summary>
        /// <param name="frameData"></param>
        /// <returns></returns>
        private Span<byte> SingleFrameCompress(Span<ushort> frameData)
        {
            // Compute deltas and store in target array
            ref var bufferRef = ref MemoryMarshal.GetReference(_deltaTempStore.AsSpan());
#pragma warning disable CS8500 // Take address of managed type
            unsafe
            {
                fixed (void* pDest = _deltaTempStore)
                fixed (ushort* pFrame = &frameData.GetPinnableReference())
                {
                    var pBuffer = (byte*)pDest;
                    var pFrameData = pFrame;
                    // Starting from 0 stores the first pixel as its absolute value.
                    var previousValue = 0;
                    var bufferPos = 0;

                    // Loop and compute the deltas between this and the previous value
                    // This could be SIMD optimised too, but it's actually quite a lot trickier than expected
                    // since we need to take into account the sign bit of the previous value - Also, improvement in
                    // overall performance is negligible.
                    for (var i = 0; i < frameData.Length; ++i)
                    {
                        var currentVal = pFrameData[i];
                        // A difference of two 16-bit values spans -65535 to 65535. After zig-zag
                        // encoding this needs at most 17 bits, which is three varint bytes.
                        var difference = (currentVal - previousValue);
                        previousValue = currentVal;

                        // zig-zag encode the deltas
                        var value = ZigZagEncode(difference);

                        // Encode using a varint - max 3 bytes per value (we only need enough bits to store 0-65532 -
                        // plus should never overflow since we always have worse case we can store a full 4 bytes.
                        bufferPos += VarintEncode(value, ref bufferRef, bufferPos);
                    }

                    var varintSubSpan = _deltaTempStore.AsSpan(0..bufferPos);

                    using var memStream = new MemoryStream(_deltaTempStore.Length);

                    // Finally we run the result through a brotlic compressor
                    using (var brotliStream = new BrotliStream(memStream, CompressionLevel.Fastest, true))
                    {
                        brotliStream.Write(varintSubSpan);
                        brotliStream.Flush();
                    }

                    // ToArray runs after the Brotli stream is disposed, which writes its final
                    // block, and leaveOpen keeps the memory stream usable here.
                    return memStream.ToArray();
                }
            }
#pragma warning restore CS8500 // Take address of managed type
        }

        /// <summary>
        /// Computes deltas between frame data and last key frame, then zig-zag and varint encodes them.
        /// The encoded data is stored in the delta buffer, and the used part of it is returned.
        /// </summary>
        /// <param name="newframeData">Data to delta encode - must match keyframe data length</param>
        /// <returns>The used part of the delta buffer</returns>
        private Span<byte> GetDeltaFrame(Span<ushort> newframeData)
        {
            var keyFrameSpan = _lastKeyFrameValues.AsSpan();
            ref var keyFrameRef = ref MemoryMarshal.GetReference(keyFrameSpan);
            ref var frameRef = ref MemoryMarshal.GetReference(newframeData);
            var bufferSpan = _deltaTempStore.AsSpan();
            ref var bufferRef = ref MemoryMarshal.GetReference(bufferSpan);
            // The key frame sets the loop length, and Unsafe.Add does no bounds checks, so the new
            // frame must hold at least this many values.
            var length = keyFrameSpan.Length;
            var bufferPos = 0;

            for (var i = 0; i < length; ++i)
            {
                var current = Unsafe.Add(ref frameRef, i);
                var keyframe = Unsafe.Add(ref keyFrameRef, i);
                var difference = (current - keyframe);

                // zig-zag encode the deltas
                var value = ZigZagEncode(difference);

                // Encode using a varint - max 3 bytes per value (we only need enough bits to store 0-65532 -
                // plus should never overflow since we always have worse case we can store a full 4 bytes.
                bufferPos += VarintEncode(value, ref bufferRef, bufferPos);
            }

            return bufferSpan.Slice(0, bufferPos);
        }

        /// <summary>
        /// Zigzag encodes an integer value to a uint.
        /// Zigzag makes sure close values to zero have a low value when positive or negative.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static uint ZigZagEncode(int value)
        {
            // Convert the input value to unsigned and apply bit manipulation
            return (uint)((value << 1) ^ (value >> 31));
        }

        /// <summary>
        /// Varint encodes a 32-bit value
        /// </summary>
        /// <param name="value">Value to encode</param>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Buffer offset</param>
        /// <returns>How many bytes were written</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int VarintEncode(uint value, Span<byte> buffer, int offset)
        {
            var start = offset;

            // Seven bits go into each byte, low group first, with the high bit marking that more
            // bytes follow. For example, 300 becomes 0xAC 0x02.
            while (value > 0x7F)
            {
                buffer[offset++] = (byte)((value & 0x7F) | 0x80);
                value >>= 7;
            }

            buffer[offset++] = (byte)value;

            return offset - start;
        }

        /// <summary>
        /// Varint encodes a 32-bit value
        /// </summary>
        /// <param name="value">Value to encode</param>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Buffer offset</param>
        /// <returns>How many bytes were written</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int VarintEncode(uint value, ref byte buffer, int offset)
        {
            var start = offset;

            while (value > 0x7F)
            {
                Unsafe.Add(ref buffer, offset++) = (byte)((value & 0x7F) | 0x80);
                value >>= 7;
            }

            Unsafe.Add(ref buffer, offset++) = (byte)value;

            return offset - start;
        }


        /// <summary>
        /// Allocates the various buffers used for this session
        /// </summary>
        /// <param name="frame">The first frame of this session</param>
        private void Initialise(ImageFrame frame)
        {
            // width * height
            _frameDataLength = frame.MetaData.FrameWidth * frame.MetaData.FrameHeight;
            // frame data * 16 bit * Worst case 2x compression ratio
            var deltaSize = 4 * _frameDataLength;

            // Uninitialised memory is acceptable because only the written prefixes are read, and
            // the key frame store is filled before any delta uses it. Four bytes per value covers
            // the worst three-byte varint plus LZ4 overhead.
            _deltaTempStore = GC.AllocateUninitializedArray<byte>(deltaSize);
            _compressedDeltaTempStore = GC.AllocateUninitializedArray<byte>(deltaSize);
            _lastKeyFrameValues = GC.AllocateUninitializedArray<ushort>(_frameDataLength);
        }
    }
}
