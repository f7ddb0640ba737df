/*
 * Decodes one fixed-layout N2 header record from a byte buffer into the public N2HeaderStruct
 * field, and provides a constructor that sets every field to zero or an empty string.
 * GetDataFromBuffer moves a single cursor forward from the given offset. It reads each field with
 * BitConverter or UTF-16 decoding in the host's byte order and steps by the width of the field
 * just read, so the order and widths of the reads must match the record exactly. The record spans
 * 1168 bytes from the offset. N3Header reuses this parser for the N2 header nested inside its own
 * record.
 */
using System;
using System.Text;

namespace DalneTec.Devices.Api.WCA.Header
{
    public class N2Header
    {
        /// <summary>
        /// Holds the decoded values. GetDataFromBuffer overwrites it field by field, so if a read
        /// throws partway, the earlier fields already hold new data while the later ones keep their
        /// old values.
        /// </summary>
        public N2HeaderStruct mN2Header;
        /// <summary>
        /// Bytes per character in the text fields. Each LEN_ constant below is a character count,
        /// multiplied by this to get the byte width; for example, 50 characters take 100 bytes.
        /// </summary>
        public const short LEN_CHAR = 2;
        public const short LEN_PRODUCT_NAME = 50;
        public const short LEN_PROCESS_NAME = 50;
        public const short LEN_NAME_MILL = 50;
        public const short LEN_PROCESS_NOTES = 100;
        public const short LEN_ST_USER_NOTES = 100;

        /// <summary>
        /// Gives each string an empty value rather than null, so callers of a header that was never
        /// parsed see empty text.
        /// </summary>
        public N2Header()
        {
            mN2Header.n2HeaderStruct = 0;
            mN2Header.ErrorCode = 0;
            mN2Header.MillStationNumber = 0;
            mN2Header.ProductType = 0;
            mN2Header.PassNumber = 0;
            mN2Header.ProcessName = "";
            mN2Header.Emissivity = 0;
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
            mN2Header.SpeedOfProductInmmPer_ms = 0;
            mN2Header.ActualScannerFrequency = 0;
            mN2Header.ScannerId = 0;
            mN2Header.IsSpecialScanner = 0;
            mN2Header.ScannerTiltAngle = 0;
            mN2Header.ProdDistance = 0;
            mN2Header.TempUnits = 0;
            mN2Header.DistUnits = 0;
            mN2Header.LateralUnits = 0;
            mN2Header.LateralResolution = 0;
            mN2Header.LongitudinalUnits = 0;
            mN2Header.LongitudinalResolution = 0;
            mN2Header.ProductCropping = 0;
            mN2Header.CROP_Nmm_OFF_FRONT_OF_PRODUCT = 0;
            mN2Header.CROP_Nmm_OFF_END_OF_PRODUCT = 0;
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
        /// The buffer must hold at least offset + 1168 bytes. Otherwise BitConverter or Encoding
        /// throws an argument exception once the cursor passes the end, and a null buffer throws
        /// ArgumentNullException.
        /// </summary>
        public void GetDataFromBuffer(byte[] nDataBuffer, int len ,int offset = 0)
        {
            var c = offset;

            // Each c += before a read first steps past the previous field, so the size in each
            // increment belongs to the field before, not to the one being read. For example,
            // ErrorCode is read at offset+4, after the 4-byte n2HeaderStruct.
            mN2Header.n2HeaderStruct = BitConverter.ToInt32(nDataBuffer, c);
            mN2Header.ErrorCode = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.MillStationNumber = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.ProductType = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.PassNumber = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            // Each text field is decoded from 2-byte characters, with trailing null padding removed.
            // For example, the 100-byte process name holds up to 50 characters.
            mN2Header.ProcessName = Encoding.Unicode.GetString(nDataBuffer, (c += sizeof(Int32)), LEN_PROCESS_NAME*LEN_CHAR).TrimEnd('\0');
            // The cursor skips the 100-byte process name to offset+120. Emissivity is a 4-byte
            // float, so the next step uses sizeof(Int32) as its width.
            mN2Header.Emissivity = BitConverter.ToSingle(nDataBuffer, c += LEN_PROCESS_NAME*LEN_CHAR);
            mN2Header.NameMill = Encoding.Unicode.GetString(nDataBuffer, (c += sizeof(Int32)), LEN_NAME_MILL*LEN_CHAR).TrimEnd('\0');
            mN2Header.ProcessNotes = Encoding.Unicode.GetString(nDataBuffer, c += LEN_NAME_MILL*LEN_CHAR, LEN_PROCESS_NOTES*LEN_CHAR).TrimEnd('\0');
            mN2Header.StationUserNotes = Encoding.Unicode.GetString(nDataBuffer, c += LEN_PROCESS_NOTES*LEN_CHAR, LEN_ST_USER_NOTES*LEN_CHAR).TrimEnd('\0');
            mN2Header.ProductName = Encoding.Unicode.GetString(nDataBuffer, c += LEN_ST_USER_NOTES*LEN_CHAR, LEN_PRODUCT_NAME*LEN_CHAR).TrimEnd('\0');
            // The five text fields end at offset+724, where ProductNumber is read as an unsigned
            // 32-bit value.
            mN2Header.ProductNumber = BitConverter.ToUInt32(nDataBuffer, c += LEN_PRODUCT_NAME*LEN_CHAR);
            mN2Header.ProductNameSource = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.ProductStatus = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            // Four 2-byte fields sit at offset+736, +738, +740 and +742, so the steps stay at
            // sizeof(Int16) until TimeSampled at +744.
            mN2Header.ProdDistSource = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int32));
            mN2Header.ScanAngle = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            mN2Header.EmissCorrMode = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            mN2Header.Spare3 = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            // TimeSampled is stored as 4 unsigned bytes on the wire.
            mN2Header.TimeSampled = BitConverter.ToUInt32(nDataBuffer, c += sizeof(Int16));
            mN2Header.StorageOn = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.SpeedOfProductInmmPer_ms = BitConverter.ToSingle(nDataBuffer, c += sizeof(Int32));
            mN2Header.ActualScannerFrequency = BitConverter.ToSingle(nDataBuffer, c += sizeof(Int32));
            // ScannerId and IsSpecialScanner are 2-byte fields at offset+760 and +762, so
            // ScannerTiltAngle lands at +764.
            mN2Header.ScannerId = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int32));
            mN2Header.IsSpecialScanner = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            mN2Header.ScannerTiltAngle = BitConverter.ToSingle(nDataBuffer, c += sizeof(Int16));
            mN2Header.ProdDistance = BitConverter.ToSingle(nDataBuffer, c += sizeof(Int32));
            mN2Header.TempUnits = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.DistUnits = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.LateralUnits = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.LateralResolution = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.LongitudinalUnits = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.LongitudinalResolution = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.ProductCropping = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.CROP_Nmm_OFF_FRONT_OF_PRODUCT = BitConverter.ToSingle(nDataBuffer, c += sizeof(Int32));
            mN2Header.CROP_Nmm_OFF_END_OF_PRODUCT = BitConverter.ToSingle(nDataBuffer, c += sizeof(Int32));
            mN2Header.PdiMessageId = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            // DinFlag (+812) and Spare5 (+814) are 2 bytes each, and LPU3Processor is then read as
            // a 4-byte value at +816.
            mN2Header.DinFlag = BitConverter.ToUInt16(nDataBuffer, c += sizeof(Int32));
            mN2Header.Spare5 = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            mN2Header.LPU3Processor = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int16));
            mN2Header.Boards = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            // Three 2-byte fields sit at +824, +826 and +828, so NumberOfSamples ends at +830.
            mN2Header.CfgChangeNumber = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int32));
            mN2Header.FirstSamplePosition = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            mN2Header.NumberOfSamples = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));

            // Steps past NumberOfSamples here and then skips two more bytes in the next read, so
            // PdiAvailableBitMap is read at offset+832 rather than +830.
            c = c + sizeof(Int16);
            mN2Header.PdiAvailableBitMap = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int16));
            mN2Header.PdiProductWidth = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Header.PdiProductLength = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            // Five 2-byte temperature fields follow, at +844 through +852.
            mN2Header.PdiProductTargetTemp = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int32));
            mN2Header.PdiProductTargetTempMin = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            mN2Header.PdiProductTargetTempMax = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            mN2Header.PdiProductMaxDisplayTemp = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            mN2Header.PdiProductMinDisplayTemp = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));

            // As above, steps past PdiProductMinDisplayTemp and skips two more bytes, which puts
            // PdiProductThickness at offset+856.
            c = c + sizeof(Int16);
            mN2Header.PdiProductThickness = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int16));
            // PdiProductDirection is 2 bytes at +860, so the PDI text starts at +862.
            mN2Header.PdiProductDirection = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int32));
            // PdiProductType and the two PDI strings each use the product-name length: 100 bytes,
            // read as 2-byte characters.
            mN2Header.PdiProductType = Encoding.Unicode.GetString(nDataBuffer, c += sizeof(Int16), LEN_PRODUCT_NAME*LEN_CHAR).TrimEnd('\0');
            mN2Header.PdiProductString1 = Encoding.Unicode.GetString(nDataBuffer, c += LEN_PRODUCT_NAME*LEN_CHAR, LEN_PRODUCT_NAME*LEN_CHAR).TrimEnd('\0');
            mN2Header.PdiProductString2 = Encoding.Unicode.GetString(nDataBuffer, c += LEN_PRODUCT_NAME*LEN_CHAR, LEN_PRODUCT_NAME*LEN_CHAR).TrimEnd('\0');
            // After the three 100-byte strings, the last three 2-byte fields sit at +1162, +1164
            // and +1166, which ends the record at offset+1168.
            mN2Header.PdiDataStruct = BitConverter.ToInt16(nDataBuffer, c += LEN_PRODUCT_NAME*LEN_CHAR);
            mN2Header.PdiDataFormat = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            mN2Header.LenPDI = BitConverter.ToUInt16(nDataBuffer, c += sizeof(Int16));
        }
    }
}
