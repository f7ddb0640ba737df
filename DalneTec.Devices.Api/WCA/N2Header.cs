/*
 * Decodes a fixed-layout N2 header, and an N3 header that wraps it, from raw byte buffers.
 * N2Header.GetDataFromBuffer walks a byte cursor through 1168 bytes. It reads integers and floats
 * with BitConverter, and reads fixed-width UTF-16 text fields with Encoding.Unicode, trimming
 * trailing NUL characters. N3Header reads its own three 4-byte integers and then hands the same
 * buffer to the N2Header it creates in its constructor, starting 12 bytes further on. Each call
 * overwrites the header struct held by the instance, so one instance holds only the most recent
 * parse.
 */
using System;
using System.Text;

namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    /// Class N2Header.
    /// </summary>
    public class N2Header
    {
        /// <summary>
        /// The m n2 header
        /// </summary>
        public N2HeaderStruct mN2Header;

        /// <summary>
        /// The length of the character
        /// </summary>
        public const Int16 LEN_CHAR = 2;
        /// <summary>
        /// The length of the product name
        /// </summary>
        public const Int16 LEN_PRODUCT_NAME = 50;
        /// <summary>
        /// The length of the process name
        /// </summary>
        public const Int16 LEN_PROCESS_NAME = 50;
        /// <summary>
        /// The length of the name of the mill
        /// </summary>
        public const Int16 LEN_NAME_MILL = 50;
        /// <summary>
        /// The length of the process notes
        /// </summary>
        public const Int16 LEN_PROCESS_NOTES = 100;
        /// <summary>
        /// The length of the st user notes
        /// </summary>
        public const Int16 LEN_ST_USER_NOTES = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="N2Header"/> class.
        /// </summary>
        public N2Header()
        {
            mN2Header.n2HeaderStruct = 0;
            mN2Header.ErrorCode = 0;
            mN2Header.MillStationNumber = 0;
            mN2Header.ProductType = 0;
            mN2Header.PassNumber = 0;
            // String fields start as empty strings, not null, so string members can be called on
            // them before any buffer has been parsed.
            mN2Header.ProcessName = "";
            mN2Header.Emissivity = 0.0f;
            mN2Header.NameMill = "";
            mN2Header.ProcessNotes = "";
            mN2Header.StationUserNotes = "";
            mN2Header.ProductName = "";
            mN2Header.ProductNumber = 0;
            mN2Header.ProductNameSource = 0;
            mN2Header.ProductStatus = 0;
            mN2Header.ProdDistSource = 0;
            mN2Header.ScanAngle = 0;
            mN2Header.EmissCorrMode = 0;
            mN2Header.Spare3 = 0;
            mN2Header.TimeSampled = 0;
            mN2Header.StorageOn = 0;
            mN2Header.SpeedOfProductInmmPer_ms = 0.0f;
            mN2Header.ActualScannerFrequency = 0.0f;
            mN2Header.ScannerId = 0;
            mN2Header.IsSpecialScanner = 0;
            mN2Header.ScannerTiltAngle = 0.0f;
            mN2Header.ProdDistance = 0.0f;
            mN2Header.TempUnits = 0;
            mN2Header.DistUnits = 0;
            mN2Header.LateralUnits = 0;
            mN2Header.LateralResolution = 0;
            mN2Header.LongitudinalUnits = 0;
            mN2Header.LongitudinalResolution = 0;
            mN2Header.ProductCropping = 0;
            mN2Header.CROP_Nmm_OFF_FRONT_OF_PRODUCT = 0.0f;
            mN2Header.CROP_Nmm_OFF_END_OF_PRODUCT = 0.0f;
            mN2Header.PdiMessageId = 0;
            mN2Header.DinFlag = 0;
            mN2Header.Spare5 = 0;
            mN2Header.LPU3Processor = 0;
            mN2Header.Boards = 0;
            mN2Header.CfgChangeNumber = 0;
            mN2Header.FirstSamplePosition = 0;
            mN2Header.NumberOfSamples = 0;

            mN2Header.PdiAvailableBitMap = 0;
            mN2Header.PdiProductWidth = 0;
            mN2Header.PdiProductLength = 0;
            mN2Header.PdiProductTargetTemp = 0;
            mN2Header.PdiProductTargetTempMin = 0;
            mN2Header.PdiProductTargetTempMax = 0;
            mN2Header.PdiProductMaxDisplayTemp = 0;
            mN2Header.PdiProductMinDisplayTemp = 0;
            mN2Header.PdiProductThickness = 0;
            mN2Header.PdiProductDirection = 0;

            mN2Header.PdiProductType = "";
            mN2Header.PdiProductString1 = "";
            mN2Header.PdiProductString2 = "";

            mN2Header.PdiDataStruct = 0;
            mN2Header.PdiDataFormat = 0;
            mN2Header.LenPDI = 0;
        }

        /// <summary>
        /// Gets the data from buffer.
        /// </summary>
        /// <param name="nDataBuffer">The n data buffer.</param>
        /// <param name="len">The length.</param>
        /// <param name="offset">The offset.</param>
        public void GetDataFromBuffer(byte[] nDataBuffer, Int32 len, Int32 offset = 0)
        {
            // c is the running byte cursor. Each "c += n" skips the previous field's width and
            // then reads at the new position. LEN_CHAR (2) is also used as the step over 2-byte
            // Int16 fields.
            Int32 c = offset;

            mN2Header.n2HeaderStruct = BitConverter.ToInt32(nDataBuffer, c);
            mN2Header.ErrorCode = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.MillStationNumber = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.ProductType = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.PassNumber = BitConverter.ToInt32(nDataBuffer, c += 4);
            // Text fields are fixed-width UTF-16 little-endian (Encoding.Unicode): 50 characters
            // take 50 * 2 = 100 bytes, and TrimEnd drops the NUL padding after shorter text. With
            // offset 0, ProcessName spans 20..119 and Emissivity follows at 120.
            mN2Header.ProcessName = Encoding.Unicode.GetString(nDataBuffer, c += 4, 50 * LEN_CHAR).TrimEnd('\0'); // 50 Widechar
            mN2Header.Emissivity = BitConverter.ToSingle(nDataBuffer, c += 50 * LEN_CHAR);;
            // NameMill is at +124, ProcessNotes at +224 and StationUserNotes at +424, each of the
            // two notes fields taking 200 bytes for 100 characters. ProductName starts at +624.
            mN2Header.NameMill = Encoding.Unicode.GetString(nDataBuffer, c += 4, 50 * LEN_CHAR).TrimEnd('\0');// 50 Widechar
            mN2Header.ProcessNotes = Encoding.Unicode.GetString(nDataBuffer, c += 50 * LEN_CHAR, 100 * LEN_CHAR).TrimEnd('\0');// 100 Widechar
            mN2Header.StationUserNotes = Encoding.Unicode.GetString(nDataBuffer, c += 100 * LEN_CHAR, 100 * LEN_CHAR).TrimEnd('\0');// 100 Widechar
            mN2Header.ProductName = Encoding.Unicode.GetString(nDataBuffer, c += 100 * LEN_CHAR, 50 * LEN_CHAR).TrimEnd('\0'); // 50 WideChar
            // ProductNumber at +724 follows the 100-byte ProductName, and is read unsigned while
            // its neighbours are signed.
            mN2Header.ProductNumber = BitConverter.ToUInt32(nDataBuffer, c += 50 * LEN_CHAR);
            mN2Header.ProductNameSource = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.ProductStatus = BitConverter.ToInt32(nDataBuffer, c += 4);
            // Four 2-byte fields fill +736 to +743, so the cursor steps by LEN_CHAR rather than 4
            // between them.
            mN2Header.ProdDistSource = BitConverter.ToInt16(nDataBuffer, c += 4);
            mN2Header.ScanAngle = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            mN2Header.EmissCorrMode = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            mN2Header.Spare3 = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            // TimeSampled comes from four bytes at +744 read as UInt32 and widened to UInt64, so
            // its value never exceeds UInt32.MaxValue. The next step is therefore 4 bytes, not 8.
            mN2Header.TimeSampled = Convert.ToUInt64(BitConverter.ToUInt32(nDataBuffer, c += LEN_CHAR));
            mN2Header.StorageOn = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.SpeedOfProductInmmPer_ms = BitConverter.ToSingle(nDataBuffer, c += 4);
            mN2Header.ActualScannerFrequency = BitConverter.ToSingle(nDataBuffer, c += 4);
            // ScannerId and IsSpecialScanner take 2 bytes each at +760 and +762, which puts
            // ScannerTiltAngle at +764.
            mN2Header.ScannerId = BitConverter.ToInt16(nDataBuffer, c += 4);
            mN2Header.IsSpecialScanner = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            mN2Header.ScannerTiltAngle = BitConverter.ToSingle(nDataBuffer, c += LEN_CHAR);
            mN2Header.ProdDistance = BitConverter.ToSingle(nDataBuffer, c += 4) ;
            // Seven 4-byte integers run from +772 to +799, followed by the two crop floats at +800
            // and +804.
            mN2Header.TempUnits = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.DistUnits = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.LateralUnits = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.LateralResolution = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.LongitudinalUnits = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.LongitudinalResolution = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.ProductCropping = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.CROP_Nmm_OFF_FRONT_OF_PRODUCT = BitConverter.ToSingle(nDataBuffer, c += 4);
            mN2Header.CROP_Nmm_OFF_END_OF_PRODUCT = BitConverter.ToSingle(nDataBuffer, c += 4);
            mN2Header.PdiMessageId = BitConverter.ToInt32(nDataBuffer, c += 4);
            // DinFlag is read unsigned and Spare5 signed, 2 bytes each at +812 and +814, so
            // LPU3Processor starts at +816.
            mN2Header.DinFlag = BitConverter.ToUInt16(nDataBuffer, c += 4);
            mN2Header.Spare5 = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            mN2Header.LPU3Processor = BitConverter.ToInt32(nDataBuffer, c += LEN_CHAR);
            mN2Header.Boards = BitConverter.ToInt32(nDataBuffer, c += 4);
            // CfgChangeNumber, FirstSamplePosition and NumberOfSamples sit at +824, +826 and +828.
            mN2Header.CfgChangeNumber = BitConverter.ToInt16(nDataBuffer, c += 4);
            mN2Header.FirstSamplePosition = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            mN2Header.NumberOfSamples = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            // Skipping the 2 bytes at +830 moves the cursor to +832, a multiple of four, where
            // PdiAvailableBitMap starts. Dropping this step would shift every later field by two
            // bytes.
            c += LEN_CHAR; // 2 bytes for padding
            mN2Header.PdiAvailableBitMap = BitConverter.ToInt32(nDataBuffer, c += LEN_CHAR);
            mN2Header.PdiProductWidth = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN2Header.PdiProductLength = BitConverter.ToInt32(nDataBuffer, c += 4);
            // Five 2-byte temperature fields follow, at +844 through +852.
            mN2Header.PdiProductTargetTemp = BitConverter.ToInt16(nDataBuffer, c += 4);
            mN2Header.PdiProductTargetTempMin = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            mN2Header.PdiProductTargetTempMax = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            mN2Header.PdiProductMaxDisplayTemp = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            mN2Header.PdiProductMinDisplayTemp = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);
            // The same skip passes the 2 bytes at +854, so PdiProductThickness reads at +856.
            c += LEN_CHAR; // 2 bytes for padding
            mN2Header.PdiProductThickness = BitConverter.ToInt32(nDataBuffer, c += LEN_CHAR);
            mN2Header.PdiProductDirection = BitConverter.ToInt16(nDataBuffer, c += 4);
            // These PDI strings take a byte count of 100, which is 50 UTF-16 characters, whereas
            // the text fields above write the count as characters times LEN_CHAR. They start at
            // +862, +962 and +1062.
            mN2Header.PdiProductType = Encoding.Unicode.GetString(nDataBuffer, c += LEN_CHAR, 100).TrimEnd('\0');
            mN2Header.PdiProductString1 = Encoding.Unicode.GetString(nDataBuffer, c += 100, 100).TrimEnd('\0');
            mN2Header.PdiProductString2 = Encoding.Unicode.GetString(nDataBuffer, c += 100, 100).TrimEnd('\0');
            // PdiDataStruct, PdiDataFormat and LenPDI take the 2-byte slots at +1162, +1164 and
            // +1166.
            mN2Header.PdiDataStruct = BitConverter.ToInt16(nDataBuffer, c += 100);
            mN2Header.PdiDataFormat = BitConverter.ToInt16(nDataBuffer, c += LEN_CHAR);;
            // The layout ends at +1167, so the buffer must hold offset + 1168 bytes. A shorter
            // buffer throws from BitConverter or Encoding partway through, leaving the fields
            // before that point already updated.
            mN2Header.LenPDI = BitConverter.ToUInt16(nDataBuffer, c += LEN_CHAR);
        }
    }
    /// <summary>
    /// Class N3Header.
    /// </summary>
    public class N3Header
    {
        /// <summary>
        /// The m n3 header
        /// </summary>
        public N3HeaderStruct mN3Header;

        /// <summary>
        /// Initializes a new instance of the <see cref="N3Header"/> class.
        /// </summary>
        public N3Header()
        {
            mN3Header.n3HeaderStruct = 0;
            mN3Header.ErrorCode = 0;
            mN3Header.MaxSamples = 0;
            // GetDataFromBuffer parses into this instance instead of allocating one, so it must
            // exist before the first parse.
            mN3Header.n2Header = new N2Header();
        }
        /// <summary>
        /// Gets the data from buffer.
        /// </summary>
        /// <param name="nDataBuffer">The n data buffer.</param>
        /// <param name="len">The length.</param>
        /// <param name="offset">The offset.</param>
        public void GetDataFromBuffer(byte[] nDataBuffer, Int32 len, Int32 offset = 0)
        {
            Int32 c = offset;

            // Three 4-byte integers at +0, +4 and +8 come before the N2 header.
            mN3Header.n3HeaderStruct = BitConverter.ToInt32(nDataBuffer, c);
            mN3Header.ErrorCode = BitConverter.ToInt32(nDataBuffer, c += 4);
            mN3Header.MaxSamples = BitConverter.ToInt32(nDataBuffer, c += 4);
            // The N2 block starts at offset + 12, so the whole N3 record needs offset + 12 + 1168
            // = offset + 1180 bytes. len is passed on unchanged.
            mN3Header.n2Header.GetDataFromBuffer(nDataBuffer, len, c += 4);
        }
    }
}
