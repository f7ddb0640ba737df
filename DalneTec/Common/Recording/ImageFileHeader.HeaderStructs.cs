/*
 * Converts an ImageFileHeader to and from fixed-layout, unsafe header structs for the file.
 * HeaderStructV8 copies field by field, narrows enums to ushort and stores the frame data type as
 * a flag. Its text fields are fixed ASCII buffers filled by WriteText and read by ReadText.
 * HeaderStructV9 puts a marker before the V8 layout and copies that whole block in and out as raw
 * bytes.
 */
using System;
using System.Text;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Licensing;

namespace DalneTec.Common.Recording
{
    public partial class ImageFileHeader
    {
        /// <summary>
        /// ASCII text, cut to the field's size and padded with zero bytes.
        /// </summary>
        private static unsafe void WriteText(string text, byte* field, int size)
        {
            // Null counts as empty text, and characters outside ASCII are encoded as '?'.
            var bytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
            // Every byte of the field is written, so leftover content is cleared. Text as long as
            // the field or longer is cut, and then has no terminating zero.
            for (var i = 0; i < size; i++)
                field[i] = i < bytes.Length ? bytes[i] : (byte)0;
        }

        /// <summary>
        /// Trailing zero bytes are removed, then trailing white space, so "ABC" padded with zeros
        /// reads back as "ABC".
        /// </summary>
        private static unsafe string ReadText(byte* field, int size) =>
            Encoding.ASCII.GetString(field, size).TrimEnd('\0').TrimEnd();

        public unsafe partial struct HeaderStructV8
        {
            /// <summary>
            /// Only FrameDataType.Brightness sets the flag; any other type reads back as
            /// Temperature.
            /// </summary>
            internal static HeaderStructV8 CreateFromHeader(ImageFileHeader header)
            {
                var s = new HeaderStructV8
                {
                    FileVersion = header.FileVersion,
                    ProductCode = (ushort)header.ProductCode,
                    CameraType = (ushort)header.CameraType,
                    ImageWidth = header.ImageWidth,
                    ImageHeight = header.ImageHeight,
                    WindowTransmission = header.WindowTransmission,
                    FrameRate = header.FrameRate,
                    OnCameraEmissivity = header.OnCameraEmissivity,
                    OnCameraBgTempC = header.OnCameraBgTempC,
                    OnCameraBgMode = (ushort)header.OnCameraBgMode,
                    FrameDataIsBrightness = header.FrameDataType == FrameDataType.Brightness,
                    FrameMetadataSize = header.FrameMetaDataSize,
                    DateTimeTicks = header.DateTimeTicks,
                    MetaDataOffset = header.MetaDataPos
                };
                // The fixed buffers are filled byte by byte after the initialiser.
                WriteText(header.CalLabel1, s.CalLabel1, CalLabelDataSize);
                WriteText(header.CalLabel2, s.CalLabel2, CalLabelDataSize);
                WriteText(header.TimeZoneOffSet, s.TimeZoneOffset, TimeZoneOffsetDataSize);
                return s;
            }

            internal ImageFileHeader ToImageFileHeader()
            {
                // Pins this struct's buffers so the pointers stay valid while the text is read.
                fixed (byte* calLabel1 = CalLabel1, calLabel2 = CalLabel2, timeZoneOffset = TimeZoneOffset)
                {
                    // HeaderSize is not set here; the V9 conversion adds it.
                    return new ImageFileHeader
                    {
                        FileVersion = FileVersion,
                        ProductCode = (ProductCode)ProductCode,
                        CameraType = (Cameras)CameraType,
                        ImageWidth = ImageWidth,
                        ImageHeight = ImageHeight,
                        WindowTransmission = WindowTransmission,
                        FrameRate = FrameRate,
                        OnCameraEmissivity = OnCameraEmissivity,
                        OnCameraBgTempC = OnCameraBgTempC,
                        OnCameraBgMode = (BackgroundMode)OnCameraBgMode,
                        CalLabel1 = ReadText(calLabel1, CalLabelDataSize),
                        CalLabel2 = ReadText(calLabel2, CalLabelDataSize),
                        FrameDataType = FrameDataIsBrightness ? FrameDataType.Brightness : FrameDataType.Temperature,
                        FrameMetaDataSize = FrameMetadataSize,
                        DateTimeTicks = DateTimeTicks,
                        TimeZoneOffSet = ReadText(timeZoneOffset, TimeZoneOffsetDataSize),
                        MetaDataPos = MetaDataOffset
                    };
                }
            }
        }

        /// <summary>
        /// The fields between Marker and CheckValue are a V8 header byte for byte, so they are
        /// converted through it.
        /// </summary>
        public unsafe partial struct HeaderStructV9
        {
            /// <summary>
            /// InitMarker copies MarkerLength of these bytes, so MarkerLength must not exceed their
            /// count.
            /// </summary>
            private static readonly byte[] MarkerBytes = Encoding.ASCII.GetBytes("ERFX");

            private void InitMarker()
            {
                for (var i = 0; i < MarkerLength; i++)
                    Marker[i] = MarkerBytes[i];
            }

            private static HeaderStructV9 CreateFromHeader(ImageFileHeader header)
            {
                var s = new HeaderStructV9();
                var v8 = HeaderStructV8.CreateFromHeader(header);
                // The V8 bytes are placed at offset MarkerLength, the same offset the reverse copy
                // below reads from.
                Buffer.MemoryCopy(&v8, (byte*)&s + MarkerLength, sizeof(HeaderStructV8), sizeof(HeaderStructV8));
                return s;
            }

            private ImageFileHeader ToImageFileHeader()
            {
                HeaderStructV8 v8;
                // this is a reference that may point into movable memory, so it is pinned before
                // its address is taken.
                fixed (HeaderStructV9* s = &this)
                    Buffer.MemoryCopy((byte*)s + MarkerLength, &v8, sizeof(HeaderStructV8), sizeof(HeaderStructV8));
                var header = v8.ToImageFileHeader();
                // Set from the V9 struct's size, since the V8 conversion knows nothing of it.
                header.HeaderSize = GetStructSize();
                return header;
            }
        }
    }
}
