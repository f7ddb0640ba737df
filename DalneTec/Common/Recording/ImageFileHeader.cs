/*
 * Holds a recording's file header fields and converts them to and from two packed binary layouts,
 * V8 and V9, written at the start of the stream. GetBytes picks the layout from FileVersion.
 * FromStream rewinds the stream and tries V8 first, then V9. It succeeds only when the version
 * field matches and, for V9, when the trailing check value agrees with the bytes before it. Both
 * layouts use one-byte packing, so the struct's memory is the on-disk image: V8 is 309 bytes, and
 * V9 adds a 4-byte marker and a 2-byte check value for 315.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Licensing;

namespace DalneTec.Common.Recording
{
    public partial class ImageFileHeader
    {
        /// <summary>
        /// Needs unsafe because sizeof is applied to the struct. HeaderSize becomes the packed V8
        /// size, 309 bytes, so frame records located from HeaderSize start right after a V8 header.
        /// </summary>
        internal unsafe ImageFileHeader()
        {
            FileVersion = 8;
            FrameDataType = FrameDataType.Brightness;

            // Matches the per-frame metadata record that ReadFrameMetadata reads for version 4 and
            // later: 4+8+4+4+4+4+4+4+4+4 = 44 bytes.
            FrameMetaDataSize = 44;

            HeaderSize = sizeof(HeaderStructV8);
        }

        public ImageFileHeader(
            ProductCode productCode,
            Cameras cameraType,
            FrameDataType frameDataType,
            ushort imageWidth,
            ushort imageHeight,
            ushort windowTransmission,
            double frameRate,
            string calLabel1,
            string calLabel2,
            long dateTimeTicks,
            double onCameraEmiss,
            BackgroundMode onCameraBgMode,
            double onCameraBgTempC,
            string timeZoneOffSet) : this()
        {
            // this() has already set HeaderSize to the V8 size, and FileVersion 8 makes GetBytes
            // write the V8 layout unless the caller switches it to 9 first.
            FileVersion = 8;

            ProductCode = productCode;
            CameraType = cameraType;
            ImageWidth = imageWidth;
            ImageHeight = imageHeight;
            WindowTransmission = windowTransmission;
            FrameRate = frameRate;
            CalLabel1 = calLabel1;
            CalLabel2 = calLabel2;
            FrameDataType = frameDataType;
            DateTimeTicks = dateTimeTicks;
            TimeZoneOffSet = timeZoneOffSet;
            OnCameraBgMode = onCameraBgMode;
            OnCameraBgTempC = onCameraBgTempC;
            OnCameraEmissivity = onCameraEmiss;

            FrameMetaDataSize = 44;

        }

        /// <summary>
        /// LandFrameReader seeks to HeaderSize plus the frame index times the record size, so this
        /// must be the exact byte length of the header.
        /// </summary>
        public int HeaderSize { get; set; }

        public ushort FileVersion { get; set; }

        public ProductCode ProductCode { get; set; }

        public Cameras CameraType { get; set; }

        public ushort ImageWidth { get; set; }

        public ushort ImageHeight { get; set; }

        public ushort WindowTransmission { get; set; }

        public double FrameRate { get; set; }

        public string CalLabel1 { get; set; }

        public string CalLabel2 { get; set; }

        public FrameDataType FrameDataType { get; set; }

        public ushort FrameMetaDataSize { get; set; }

        /// <summary>
        /// An absolute stream position; 0 makes ReadMetaData return empty defaults.
        /// </summary>
        public long MetaDataPos { get; set; }

        public long DateTimeTicks { get; set; }

        public string TimeZoneOffSet { get; set; }

        /// <summary>
        /// CameraMinTempC and CameraMaxTempC are set by LandFrameReader.ReadHeader from the
        /// temperature correction. Neither binary layout has a field for them.
        /// </summary>
        public short CameraMinTempC { get; set; }

        public short CameraMaxTempC { get; set; }

        public double OnCameraEmissivity { get; set; }

        public double OnCameraBgTempC { get; set; }

        public BackgroundMode OnCameraBgMode { get; set; }

        /// <summary>
        /// Only versions 8 and 9 have a layout, so a header read from a legacy file, for example
        /// version 7, throws here unless FileVersion is changed first.
        /// </summary>
        public byte[] GetBytes()
        {
            switch (FileVersion)
            {
                case 8:
                    return HeaderStructV8.ToBytes(this);
                case 9:
                    return HeaderStructV9.ToBytes(this);
                default:
                    throw new InvalidOperationException("Incorrect header version");
            }
        }

        public static bool FromStream(Stream stream, out ImageFileHeader header)
        {
            header = new ImageFileHeader();
            stream.Position = 0;

            // Each attempt rewinds to position 0 because the previous read advanced the stream.
            // When both attempts fail, header holds whatever the V9 attempt produced, so only the
            // return value says whether it can be used.
            if (HeaderStructV8.FromStream(stream, out header))
                return true;

            stream.Position = 0;

            if (HeaderStructV9.FromStream(stream, out header))
                return true;

            return false;
        }

        public const int HeaderFileVersion = 8;
        
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe partial struct HeaderStructV8
        {
            /// <summary>
            /// Fields are stored in declaration order with no padding: six ushorts (12), three
            /// doubles (24), a ushort mode (2), two 120-byte labels, a one-byte flag, a ushort
            /// size, an 8-byte tick count, a 12-byte time zone and an 8-byte offset, 309 bytes in
            /// all.
            /// </summary>
            private const int CalLabelDataSize = 120;
            private const int TimeZoneOffsetDataSize = 12;
            
            public ushort FileVersion;
            public ushort ProductCode;
            public ushort CameraType;
            public ushort ImageWidth;
            public ushort ImageHeight;
            public ushort WindowTransmission;
            public double FrameRate;
            public double OnCameraEmissivity;
            public double OnCameraBgTempC;
            public ushort OnCameraBgMode;
            public fixed byte CalLabel1[CalLabelDataSize];
            public fixed byte CalLabel2[CalLabelDataSize];
            /// <summary>
            /// U1 keeps the flag at one byte when Marshal.PtrToStructure converts the bytes.
            /// Without it the marshaller treats bool as a 4-byte value and shifts every later
            /// field.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool FrameDataIsBrightness;
            public ushort FrameMetadataSize;
            public long DateTimeTicks;
            public fixed byte TimeZoneOffset[TimeZoneOffsetDataSize];
            public long MetaDataOffset;

            public static byte[] ToBytes(ImageFileHeader header)
            {
                var size = GetStructSize();
                byte[] buffer = new byte[size];
                    
                // GCHandle.Alloc boxes a copy of the struct and pins it, so its address stays
                // fixed while Marshal.Copy reads all the bytes. The handle is freed straight
                // afterwards.
                GCHandle h = GCHandle.Alloc(CreateFromHeader(header), GCHandleType.Pinned);
                Marshal.Copy(h.AddrOfPinnedObject(), buffer, 0, size);
                h.Free();

                return buffer;
            }

            public static bool FromStream(Stream stream, out ImageFileHeader header)
            {
                header = new ImageFileHeader();

                try
                {
                    // Shorter streams can't hold a full header. Exceptions from reading or
                    // converting are also reported as false rather than thrown.
                    if (stream.Length < GetStructSize())
                        return false;

                    byte[] bytes = new byte[GetStructSize()];
                    stream.Read(bytes, 0, bytes.Length);

                    GCHandle h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    var s = Marshal.PtrToStructure<HeaderStructV8>(h.AddrOfPinnedObject());
                    h.Free();

                    header = s.ToImageFileHeader();

                    // A full-length read counts as V8 only if its first two bytes give version 8;
                    // anything else falls through to the V9 attempt.
                    if (header.FileVersion != ImageFileHeader.HeaderFileVersion)
                        return false;

                    return true;
                }
                catch
                {
                    return false;
                }
            }

            private static unsafe int GetStructSize()
            {
                return sizeof(HeaderStructV8);
            }
 
        }

        /// <summary>
        ///     FileVersion: 9
        ///     FileHeader identifier
        ///     Contains a 16bit value to check integrity of all data in the header file.
        /// </summary>
        /// Note: // if FileHeaderStructV9 is changed, make sure to increment HeaderFileVersion in ImageFileHeader class, and add backward compatibility code in ImageFileHeader.FromStream method
        [StructLayout(LayoutKind.Sequential,Pack = 1)]
        public unsafe partial struct HeaderStructV9
        {
            /// <summary>
            /// Same fields and sizes as V8, with a 4-byte marker in front and a 2-byte check value
            /// at the end. The seed starts the low byte of the check value.
            /// </summary>
            private const int CalLabelDataSize = 120;
            private const int TimeZoneOffsetDataSize = 12;
            private const int MarkerLength = 4;
            private const byte CheckByteSeed = 0xAA;

            public fixed byte Marker [MarkerLength];
            public ushort FileVersion;
            public ushort ProductCode;
            public ushort CameraType;
            public ushort ImageWidth;
            public ushort ImageHeight;
            public ushort WindowTransmission;
            public double FrameRate;
            public double OnCameraEmissivity;
            public double OnCameraBgTempC;
            public ushort OnCameraBgMode;
            public fixed byte CalLabel1[CalLabelDataSize];
            public fixed byte CalLabel2[CalLabelDataSize];
            [MarshalAs(UnmanagedType.U1)]
            public bool FrameDataIsBrightness;
            public ushort FrameMetadataSize;
            public long DateTimeTicks;
            public fixed byte TimeZoneOffset[TimeZoneOffsetDataSize];
            public long MetaDataOffset;
            /// <summary>
            /// Because this is the last field, CreateCheckValue's range of struct size minus 2
            /// covers every field except this one.
            /// </summary>
            public ushort CheckValue;

            public static unsafe int GetStructSize()
            {
                return sizeof(HeaderStructV9);
            }

            public HeaderStructV9()
            {
                FileVersion = 0;
                ProductCode = 0;
                CameraType = 0;
                ImageWidth = 0;
                ImageHeight = 0;
                WindowTransmission = 0;
                FrameRate = 0;
                OnCameraEmissivity = 0;
                OnCameraBgTempC = 0;
                OnCameraBgMode = 0;
                FrameDataIsBrightness = false;
                FrameMetadataSize = 0;
                DateTimeTicks = 0;
                MetaDataOffset = 0;
                CheckValue = 0;
                InitMarker();
            }

            public static byte[] ToBytes(ImageFileHeader header)
            {
                int imageSize = GetStructSize();
                byte[] image = new byte[imageSize];

                HeaderStructV9 structure = CreateFromHeader(header);

                // Copy header structure to byte array without check value (struct -> byte[])
                GCHandle structHandle = GCHandle.Alloc(structure, GCHandleType.Pinned);
                // The first copy gives CreateCheckValue the bytes to sum. The CheckValue slot lies
                // outside the summed range, so whatever it holds now doesn't matter.
                Marshal.Copy(structHandle.AddrOfPinnedObject(), image, 0, imageSize);
                structHandle.Free();

                // Calc and write check value to header structure
                structure.CheckValue = CreateCheckValue(image);

                // Copy header structure with check value to byte array (struct -> byte[])
                structHandle = GCHandle.Alloc(structure, GCHandleType.Pinned);
                // Alloc boxes a fresh copy, so the struct must be pinned again after CheckValue is
                // set; the earlier copy still held the old value. Only the last two bytes of the
                // image change.
                Marshal.Copy(structHandle.AddrOfPinnedObject(), image, 0, imageSize);
                structHandle.Free();

                return image;
            }

            public static bool FromStream(Stream stream, out ImageFileHeader header)
            {
                header = new ImageFileHeader();

                try
                {
                    if (stream.Length < GetStructSize())
                        return false;

                    byte[] image = new byte[GetStructSize()];
                    stream.Read(image, 0, image.Length);

                    GCHandle handle = GCHandle.Alloc(image, GCHandleType.Pinned);
                    var structure = Marshal.PtrToStructure<HeaderStructV9>(handle.AddrOfPinnedObject());
                    handle.Free();

                    header = structure.ToImageFileHeader();

                    // The sum is taken over the raw bytes just read, so any change to the first
                    // 313 bytes or to the stored value fails the comparison. header is already
                    // assigned even when false is returned.
                    ushort calcedHeaderCheckValue = CreateCheckValue(image);

                    if (calcedHeaderCheckValue != structure.CheckValue)
                        return false;

                    if (header.FileVersion != 9)
                        return false;

                    return true;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Both bytes are XORed with every input byte and differ only in their seeds, so the
            /// high byte always equals the low byte XOR 0xFF. Example: if the 313 bytes XOR to
            /// 0x12, low = 0xAA^0x12 = 0xB8, high = 0x55^0x12 = 0x47, and the result is 0x47B8.
            /// </summary>
            public static ushort CreateCheckValue(byte[] data)
            {
                int size = GetStructSize() - 2;

                // Inputs shorter than 313 bytes get the fixed value 0xF0F0 instead of an index
                // error. Both callers here pass full 315-byte arrays.
                if (data.Length < size)
                    return 0xF0F0;

                byte lowByte = CheckByteSeed; // Seed value;
                byte highByte = 0x55; // Seed value;

                for (int index = 0; index < size; index++)
                {
                    lowByte ^= data[index];
                    highByte ^= data[index];
                }

                return (ushort) ((highByte << 0x08) | lowByte);
            }
        }
    }
}
