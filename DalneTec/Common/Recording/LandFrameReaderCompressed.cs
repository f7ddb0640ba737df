using DalneTec.Common.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using K4os.Compression.LZ4;

namespace DalneTec.Common.Recording
{
    /// <summary>
    /// A file reader for the LAND30 .L30 file format
    /// </summary>
    internal sealed class LandFrameReaderCompressed : LandFrameReader
    {
        // Constants
        private const int SingleFrameCompressModeFlag = -3;

        // Private fields
        private readonly FrameFileInfo[] _frameTable;
        private ushort[] _keyFrameData = Array.Empty<ushort>();
        private byte[] _readBuffer = Array.Empty<byte>();
        private byte[] _varintBuffer = Array.Empty<byte>();
        private int _loadedKeyFramePosition = -1;

        // Public properties
        public int FrameCount { get; private set; }


        /// <summary>
        /// Initialises for reading a Land30 file
        /// </summary>
        /// <param name="reader">Binary file reader</param>
        public LandFrameReaderCompressed(BinaryReader reader)
        {
            reader.BaseStream.Position = 0;

            var header = ReadHeader(reader);
            if (header == null)
                return;

            var frameTable = BuildFrameTable(reader, header);
            _frameTable = frameTable;
            FrameCount = frameTable.Length;

            InitBuffers(header);
        }


        /// <summary>
        /// Ensures the buffers etc. have been initialised
        /// </summary>
        /// <param name="header"></param>
        private void InitBuffers(ImageFileHeader header)
        {
            _keyFrameData = GC.AllocateArray<ushort>(header.ImageHeight * header.ImageWidth, true);
            _readBuffer = GC.AllocateArray<byte>(header.ImageHeight * header.ImageWidth * 4, true);
            _varintBuffer = GC.AllocateArray<byte>(header.ImageHeight * header.ImageWidth * 3, true);
        }


        /// <summary>
        /// Gets or creates the frame table for this file
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        private static FrameFileInfo[] BuildFrameTable(BinaryReader reader, ImageFileHeader header)
        {
            var stream = reader.BaseStream;
            stream.Position = header.HeaderSize;
            var list = new List<FrameFileInfo>();
            var lastKeyFrameNumber = 0;
            var metaDataPos = header.MetaDataPos == 0 ? stream.Length : header.MetaDataPos;

            while (stream.Position < stream.Length)
            {
                // Check if at meta data. This should always be after the frame data, so if
                // we're there, we've reached the end of frame data.
                if (stream.Position >= metaDataPos)
                    break;

                var info = new FrameFileInfo();
                var numCompressedBytes = reader.ReadInt32();
                var deltaType = reader.ReadInt32();

                info.FrameNumber = list.Count;
                info.FrameFileLocation = stream.Position;

                if (deltaType == 0)
                    lastKeyFrameNumber = list.Count;

                info.FrameDeltaType = deltaType;
                info.KeyFrameLocation = lastKeyFrameNumber;
                info.FrameDataLength = numCompressedBytes;
                list.Add(info);
                // Don't seek past the end of the file
                stream.Position += Math.Min(numCompressedBytes + header.FrameMetaDataSize, stream.Length - stream.Position);
            }

            return list.ToArray();
        }


        /// <summary>
        /// Read the specified frame from the file
        /// </summary>
        /// <param name="frameIndex">Frame to read (0 indexed)</param>
        /// <param name="reader">Binary file reader</param>
        /// <param name="header">File header information</param>
        /// <returns>The frame read, or null if the index is out of range</returns>
        public override ImageFrame ReadFrame(int frameIndex, BinaryReader reader, ImageFileHeader header)
        {
            if (frameIndex < 0)
                return null;

            if (frameIndex >= FrameCount)
                return null;

            var fileInfo = _frameTable[frameIndex]; // Important for col/cal dispatches to use local copy as we're using array as flyweights.

            // Need to load a key frame first
            if (fileInfo.FrameDeltaType != 0 && _loadedKeyFramePosition != fileInfo.KeyFrameLocation)
                ReadFrame(fileInfo.KeyFrameLocation, reader, header);

            reader.BaseStream.Position = fileInfo.FrameFileLocation;
            var frame = new ImageFrame();

            reader.BaseStream.Read(_readBuffer, 0, fileInfo.FrameDataLength);
            ReadFrameMetadata(frame, reader, header);

            frame.FrameData = new FrameData(header.ImageWidth * header.ImageHeight, false);

            switch (fileInfo.FrameDeltaType)
            {
                case SingleFrameCompressModeFlag: // Type 3) Single frame compression
                    var varintDataLength = LZ4Codec.Decode(_readBuffer.AsSpan(0..fileInfo.FrameDataLength), _varintBuffer);
                    SingleFrameDecompress(frame, _varintBuffer.AsSpan(0..varintDataLength));
                    break;
                case 0: // Full frame
                    LZ4Codec.Decode(_readBuffer.AsSpan(0..fileInfo.FrameDataLength), MemoryMarshal.Cast<ushort, byte>(frame.FrameData.RawValues.AsSpan()));

                    if (_keyFrameData.Length != frame.FrameData.Length)
                        _keyFrameData = GC.AllocateUninitializedArray<ushort>(frame.FrameData.Length, true);

                    Buffer.BlockCopy(frame.FrameData.RawValues, 0, _keyFrameData, 0, 2 * frame.FrameData.Length);
                    _loadedKeyFramePosition = frameIndex;
                    break;
                default: // Delta frame
                    var deltaDataLength = LZ4Codec.Decode(_readBuffer.AsSpan(0..fileInfo.FrameDataLength), _varintBuffer);
                    if (deltaDataLength < 0)
                        throw new InvalidDataException("Delta frame data could not be decoded.");
                    var length = frame.FrameData.Length;
                    if (_keyFrameData.Length < length || frame.FrameData.RawValues.Length < length)
                        throw new InvalidDataException("Delta frame size does not match key frame size.");
                    ref var keyFrameRef = ref MemoryMarshal.GetReference(_keyFrameData.AsSpan());
                    ref var deltaFrameRef = ref MemoryMarshal.GetReference(frame.FrameData.RawValues.AsSpan());
                    var varintData = _varintBuffer.AsSpan(0, deltaDataLength);

                    var varintPos = 0;
                    for (var i = 0; i < length; ++i)
                    {
                        byte temp;
                        var difference = 0;
                        var shift = 0;

                        do
                        {
                            if (varintPos >= varintData.Length)
                                throw new InvalidDataException("Delta frame data is truncated.");
                            temp = varintData[varintPos++];
                            difference |= (temp & 0x7f) << shift;
                            shift += 7;
                        } while ((temp & 0x80) != 0);

                        difference = -(difference & 1) ^ (difference >> 1);

                        Unsafe.Add(ref deltaFrameRef, i) = (ushort)(Unsafe.Add(ref keyFrameRef, i) + difference);
                    }

                    break;
            }

            return frame;
        }

        /// <summary>
        /// Decompress a single frame of data
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="compressedData"></param>
        private void SingleFrameDecompress(ImageFrame frame, Span<byte> compressedData)
        {
            using var memStream = new MemoryStream(_varintBuffer, 0, compressedData.Length);
            using var brotliStream = new BrotliStream(memStream, CompressionMode.Decompress);

            var previousValue = 0;

            // Compute deltas and store in target array
            var frameData = frame.FrameData.RawValues.AsSpan();
            for (var i = 0; i < frameData.Length; ++i)
            {
                byte temp;
                var difference = 0;
                var shift = 0;

                do
                {
                    var nextByte = brotliStream.ReadByte();
                    if (nextByte < 0)
                        throw new InvalidDataException("Frame data is truncated.");
                    temp = (byte)nextByte;
                    difference |= (temp & 0x7f) << shift;
                    shift += 7;
                } while ((temp & 0x80) != 0);

                difference = -(difference & 1) ^ (difference >> 1);

                var newVal = previousValue + difference;

                frameData[i] = (ushort)newVal;
                previousValue = newVal;
            }
        }


        /// <summary>
        /// Contains information about a frame's location within a file
        /// </summary>
        private struct FrameFileInfo
        {
            public int FrameNumber { get; set; }
            public int FrameDeltaType { get; set; }
            public int KeyFrameLocation { get; set; }
            public int FrameDataLength { get; set; }
            public long FrameFileLocation { get; set; }
        }
    }
}
