/*
 * Reads a recorded image file. ReadHeader must run first, because it picks the header format,
 * sizes the per-frame buffers from the image dimensions and creates the temperature correction
 * that sets the camera range. ReadFrame then seeks by index to a fixed-size record, reads the
 * pixel words followed by that frame's metadata, and reuses the same buffers on every call.
 * ReadMetaData reads the XML settings stored at the header's MetaDataPos. Version 8 and 9 headers
 * go through ImageFileHeader.FromStream, while versions 0 to 7 are parsed field by field in
 * LoadLegacyHeader, which also sets the per-frame metadata size used for seeking.
 */
using System;
using System.IO;
using System.Text;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Licensing;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using System.Xml.Linq;

namespace DalneTec.Common.Recording
{
    public class LandFrameReader
    {
        /// <summary>
        /// Stays at 44 for version 8 and 9 files, because only LoadLegacyHeader overwrites it.
        /// </summary>
        private int _frameMetaSize = 44;
        /// <summary>
        /// Width times height: the number of pixels, and of 16-bit words read per frame.
        /// </summary>
        private int _tempDataSize;
        /// <summary>
        /// These buffers are allocated once per ReadHeader call. The same two ushort arrays are
        /// handed to every frame, and _frameRawData holds two bytes per pixel.
        /// </summary>
        private ushort[] _frameData;
        private ushort[] _tempDKData;
        private byte[] _frameRawData;
        private TemperatureCorrection _correction;

        public ImageFileHeader ReadHeader(BinaryReader reader)
        {
            ImageFileHeader head;

            try
            {
                // When FromStream fails, the legacy parser rewinds again and reads by version. It
                // returns null for versions outside 0 to 7, so the next line throws, and the catch
                // logs and rethrows.
                if (!ImageFileHeader.FromStream(reader.BaseStream, out head))
                    head = LoadLegacyHeader(reader);

                // Example: a 320 x 240 image gives 76,800 pixels, two 76,800-word arrays and a
                // 153,600-byte raw buffer.
                _tempDataSize = head.ImageWidth * head.ImageHeight;
                _frameData = new ushort[_tempDataSize];
                _tempDKData = new ushort[_tempDataSize];
                _frameRawData = new byte[2 * _tempDataSize];

                _correction = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(
                    head.CameraType,
                    head.CalLabel1,
                    head.CalLabel2,
                    head.ImageWidth,
                    head.ImageHeight);

                // Legacy headers carry no on-camera settings, so emissivity 1.0 and background
                // mode Off are filled in for every camera type. ReadFrame later replaces the
                // emissivity for borescope files.
                if (head.FileVersion < 8)
                {
                    if (head.CameraType == Cameras.ARCBorescope)
                    {
                        head.OnCameraEmissivity = 1.0;
                        head.OnCameraBgMode = BackgroundMode.Off;
                    }
                    else
                    {
                        head.OnCameraEmissivity = 1.0;
                        head.OnCameraBgMode = BackgroundMode.Off;
                    }
                }

                // Window transmission is divided by 1000, so a stored 950 is passed as 0.95. The
                // correction's minimum and maximum are then stored on the header and copied into
                // each frame.
                _correction.SetRawInputModifiers(1.0, head.WindowTransmission / 1000.0, false, 0);
                head.CameraMinTempC = (short)_correction.MinTemperatureC;
                head.CameraMaxTempC = (short)_correction.MaxTemperatureC;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Exception reading LandRF file header data", ex, "ReadHeader");
                throw;
            }

            return head;
        }

        /// <summary>
        /// Depends on state left by ReadHeader on this same instance: the buffers, the pixel count
        /// and the metadata size.
        /// </summary>
        public virtual ImageFrame ReadFrame(int frameIndex, BinaryReader reader, ImageFileHeader header)
        {
            ImageFrame frame = null;

            try
            {
                //skip to the position of this frame's data
                long frameBytes = _tempDataSize * 2 + _frameMetaSize;
                // Records have a fixed size of pixel bytes plus metadata. For 320 x 240 with 44
                // metadata bytes, a record is 153,644 bytes and frame 2 starts at HeaderSize +
                // 307,288. frameBytes is long, so the multiplication by the index is done in 64
                // bits.
                reader.BaseStream.Position = header.HeaderSize + frameBytes * frameIndex;
                frame = new ImageFrame {MetaData = {FrameDataType = header.FrameDataType}};

                //read the raw frame and parse it too
                reader.BaseStream.Read(_frameRawData, 0, 2 * _tempDataSize);
                // The BinaryReader continues where BaseStream.Read stopped, so this order matches
                // the file, where each frame's metadata follows its pixel data. Swapping the two
                // reads would misalign both.
                ReadFrameMetadata(frame, reader, header);

                //loop through the received image bytes
                unsafe
                {
                    fixed (byte* p = _frameRawData)
                    {
                        // The bytes are reinterpreted as 16-bit words, so pixel a comes from bytes
                        // 2a and 2a+1 in the machine's native byte order.
                        ushort* ptr = (ushort*)p;

                        fixed (ushort* frameData = _frameData)
                        {
                            fixed (ushort* tempDKData = _tempDKData)
                            {
                                for (int a = 0; a < _tempDataSize; a++)
                                {
                                    ushort rx = ptr[a];
                                    frameData[a] = rx;
                                }
                            }
                        }
                    }
                }

                // set this file in to proper version if this file is e7600 product
                if ((header.FileVersion < 8) && (header.CameraType == Cameras.ARCBorescope))
                {
                    // This runs after ReadFrameMetadata has copied header.OnCameraEmissivity into
                    // this frame, so the updated values are copied into this frame again here.
                    header.OnCameraEmissivity = frame.MetaData.Emissivity;
                    header.OnCameraBgMode = BackgroundMode.Off;
                    frame.MetaData.OnCameraEmissivity = header.OnCameraEmissivity;
                    frame.MetaData.OnCameraBgMode = header.OnCameraBgMode;
                }

                // Every FrameData this reader builds receives these same two array instances.
                frame.FrameData = new FrameData(_frameData, _tempDKData);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Exception reading LandRF file frame data", ex, "ReadFrame");
                throw;
            }

            return frame;
        }

        /// <summary>
        /// Reads the fields in file order: 44 bytes for version 4 and later, and 40 for earlier
        /// versions whose emissivity is a float. Alignment between records comes from ReadFrame's
        /// seek on each call, not from the bytes consumed here.
        /// </summary>
        protected static void ReadFrameMetadata(ImageFrame frame, BinaryReader reader, ImageFileHeader header)
        {
            frame.AmbientC = reader.ReadSingle();

            if (header.FileVersion < 4)
                // early versions stored this as a float
                frame.MetaData.Emissivity = reader.ReadSingle();
            else
                // newer versions use a double
                frame.MetaData.Emissivity = reader.ReadDouble();

            frame.MetaData.FrameWidth = header.ImageWidth;
            frame.MetaData.FrameHeight = header.ImageHeight;
            // These come from the header, which ReadHeader filled from the temperature correction.
            frame.MetaData.CameraMinTempC = header.CameraMinTempC;
            frame.MetaData.CameraMaxTempC = header.CameraMaxTempC;
            frame.MetaData.BgTempC = reader.ReadSingle();
            frame.ThermocoupleTempC = reader.ReadSingle();
            frame.ThermocoupleStatus = reader.ReadInt32();
            frame.MetaData.MaxTempC = reader.ReadSingle();
            frame.MetaData.MeanTempC = reader.ReadSingle();
            frame.MetaData.MinTempC = reader.ReadSingle();
            frame.MetaData.MaxIndex = reader.ReadInt32();
            frame.MetaData.MinIndex = reader.ReadInt32();
            // The on-camera settings come from the header, not from the frame record, so each
            // frame carries the header's values at read time.
            frame.MetaData.OnCameraEmissivity = header.OnCameraEmissivity;
            frame.MetaData.OnCameraBgTemperatureC = header.OnCameraBgTempC;
            frame.MetaData.OnCameraBgMode = header.OnCameraBgMode;
        }

        /// <summary>
        /// Unlike ReadHeader and ReadFrame, failures here are logged and answered with empty
        /// defaults instead of being rethrown.
        /// </summary>
        public ImageFileMetaData ReadMetaData(BinaryReader reader, ImageFileHeader header)
        {
            try
            {
                // no serialized data exists in files prior to version 3
                if (header.FileVersion < 3 || header.MetaDataPos == 0)
                {
                    return new ImageFileMetaData(
                        new DeviceConfiguration(),
                        new PaletteSettings(),
                        new ApplicationMetaData());
                }

                // ReadString expects a length prefix encoded seven bits per byte, followed by the
                // text in the reader's encoding.
                reader.BaseStream.Position = header.MetaDataPos;

                // read the serialized metadata
                return ImageFileMetaData.FromXml(XElement.Parse(reader.ReadString()));
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Exception reading LandRF file metadata", ex, "ReadMetaData");
                // Filefinder requires a MetaData object to be returned, even if it is empty
                return new ImageFileMetaData(
                    new DeviceConfiguration(),
                    new PaletteSettings(),
                    new ApplicationMetaData());
            }
        }

        /// <summary>
        /// Every legacy version starts with the same six 16-bit fields (12 bytes), and the rest
        /// depends on the version. HeaderSize is set to the total bytes of that version's layout,
        /// so frame records start right after it.
        /// </summary>
        private ImageFileHeader LoadLegacyHeader(BinaryReader reader)
        {
            reader.BaseStream.Position = 0;
            // Starts from the default constructor's values. Each version case overwrites only the
            // fields it reads, so unread fields keep those defaults.
            ImageFileHeader head = new ImageFileHeader();
            // read the first 12 bytes
            head.FileVersion = reader.ReadUInt16();
            head.ProductCode = (ProductCode)reader.ReadUInt16();
            head.CameraType = (Cameras)reader.ReadUInt16();
            head.ImageWidth = reader.ReadUInt16();
            head.ImageHeight = reader.ReadUInt16();
            head.WindowTransmission = reader.ReadUInt16();

            switch (head.FileVersion)
            {
                case 0:
                    // read the rest of the header
                    head.FrameRate = Math.Round(reader.ReadUInt16() / 100.0f, 2);
                    // Labels are fixed-width ASCII: 32 bytes in versions 0 and 1, 96 in versions 2
                    // to 4 and 120 from version 5. TrimEnd strips trailing white space. Version 0
                    // totals 12 + 2 + 32 + 32 = 78 bytes.
                    head.CalLabel1 = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(32)).TrimEnd();
                    head.CalLabel2 = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(32)).TrimEnd();
                    head.HeaderSize = 78;
                    // Version 0 has no data-type flag or size field, so its frames are read as
                    // temperature data with 20 metadata bytes.
                    head.FrameDataType = FrameDataType.Temperature;
                    head.FrameMetaDataSize = 20;
                    // Copied into the reader so that ReadFrame seeks with this file's record size.
                    _frameMetaSize = head.FrameMetaDataSize;
                    break;
                case 1:
                    // read the rest of the header
                    head.FrameRate = Math.Round(reader.ReadUInt16() / 100.0f, 2);
                    head.CalLabel1 = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(32)).TrimEnd();
                    head.CalLabel2 = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(32)).TrimEnd();
                    // Version 1 adds a one-byte flag and a 16-bit metadata size: 78 + 1 + 2 = 81.
                    head.HeaderSize = 81;
                    head.FrameDataType = reader.ReadBoolean() ? FrameDataType.Brightness : FrameDataType.Temperature;
                    head.FrameMetaDataSize = reader.ReadUInt16();
                    _frameMetaSize = head.FrameMetaDataSize;
                    break;
                case 2:
                    // read the rest of the header
                    head.FrameRate = Math.Round(reader.ReadUInt16() / 100.0f, 2);
                    head.CalLabel1 = Encoding.ASCII.GetString(reader.ReadBytes(96)).TrimEnd();
                    head.CalLabel2 = Encoding.ASCII.GetString(reader.ReadBytes(96)).TrimEnd();
                    // Version 2 uses 96-byte labels: 12 + 2 + 192 + 1 + 2 = 209.
                    head.HeaderSize = 209;
                    head.FrameDataType = reader.ReadBoolean() ? FrameDataType.Brightness : FrameDataType.Temperature;
                    head.FrameMetaDataSize = reader.ReadUInt16();
                    _frameMetaSize = head.FrameMetaDataSize;
                    break;
                case 3:
                case 4: // Version 4 header content is the same as version 3
                    // read the rest of the header
                    head.FrameRate = Math.Round(reader.ReadUInt16() / 100.0f, 2);
                    head.CalLabel1 = Encoding.ASCII.GetString(reader.ReadBytes(96)).TrimEnd();
                    head.CalLabel2 = Encoding.ASCII.GetString(reader.ReadBytes(96)).TrimEnd();
                    // Versions 3 and 4 add the 8-byte metadata position: 209 + 8 = 217.
                    head.HeaderSize = 217;
                    head.FrameDataType = reader.ReadBoolean() ? FrameDataType.Brightness : FrameDataType.Temperature;
                    head.FrameMetaDataSize = reader.ReadUInt16();
                    _frameMetaSize = head.FrameMetaDataSize;
                    head.MetaDataPos = reader.ReadInt64();
                    break;
                case 5:
                    // read the rest of the header
                    head.FrameRate = Math.Round(reader.ReadUInt16() / 100.0f, 2);
                    head.CalLabel1 = Encoding.ASCII.GetString(reader.ReadBytes(120)).TrimEnd();
                    head.CalLabel2 = Encoding.ASCII.GetString(reader.ReadBytes(120)).TrimEnd();
                    // Version 5 uses 120-byte labels: 12 + 2 + 240 + 1 + 2 + 8 = 265.
                    head.HeaderSize = 265;
                    head.FrameDataType = reader.ReadBoolean() ? FrameDataType.Brightness : FrameDataType.Temperature;
                    head.FrameMetaDataSize = reader.ReadUInt16();
                    _frameMetaSize = head.FrameMetaDataSize;
                    head.MetaDataPos = reader.ReadInt64();
                    break;
                case 6:
                    // read the rest of the header
                    head.FrameRate = Math.Round(reader.ReadUInt16() / 100.0f, 2);
                    head.CalLabel1 = Encoding.ASCII.GetString(reader.ReadBytes(120)).TrimEnd();
                    head.CalLabel2 = Encoding.ASCII.GetString(reader.ReadBytes(120)).TrimEnd();
                    // Version 6 adds an 8-byte tick count and a 12-byte time zone before the
                    // metadata position: 265 + 20 = 285.
                    head.HeaderSize = 285;
                    head.FrameDataType = reader.ReadBoolean() ? FrameDataType.Brightness : FrameDataType.Temperature;
                    head.FrameMetaDataSize = reader.ReadUInt16();
                    _frameMetaSize = head.FrameMetaDataSize;
                    head.DateTimeTicks = reader.ReadInt64();
                    head.TimeZoneOffSet = Encoding.ASCII.GetString(reader.ReadBytes(12)).TrimEnd();
                    head.MetaDataPos = reader.ReadInt64();
                    break;
                case 7:
                    // read the rest of the header
                    head.FrameRate = reader.ReadDouble();
                    head.CalLabel1 = Encoding.ASCII.GetString(reader.ReadBytes(120)).TrimEnd();
                    head.CalLabel2 = Encoding.ASCII.GetString(reader.ReadBytes(120)).TrimEnd();
                    head.HeaderSize = 291;
                    head.FrameDataType = reader.ReadBoolean() ? FrameDataType.Brightness : FrameDataType.Temperature;
                    head.FrameMetaDataSize = reader.ReadUInt16();
                    _frameMetaSize = head.FrameMetaDataSize;
                    head.DateTimeTicks = reader.ReadInt64();
                    head.TimeZoneOffSet = Encoding.ASCII.GetString(reader.ReadBytes(12)).TrimEnd();
                    head.MetaDataPos = reader.ReadInt64();
                    break;
                default:
                    // Versions without a legacy layout, including 8 and 9, yield null, and
                    // ReadHeader then fails when it dereferences the result.
                    return null;
            }

            return head;
        }
    }
}
