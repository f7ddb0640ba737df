/*
 * Decodes one N2 line record: scalar fields and product text, five 14-entry local-zone arrays
 * copied as raw bytes, profile statistics, and then an N1 record parsed by the N1LineData object
 * held in n1Data. The constructor allocates the zone arrays and that N1LineData object.
 * GetDataFromBuffer fills them in place, so they must exist before parsing. The N2 part takes 372
 * bytes from the offset, and the N1 record follows right after it. N3LineData calls this parser
 * after reading its own leading fields.
 */
using System;

namespace DalneTec.Devices.Api.WCA.Line
{
    public class N2LineData
    {
        public N2DataStruct mN2Data;
        /// <summary>
        /// Entry count of every local-zone array. The arrays are sized from it, and the block
        /// copies read 4 or 2 bytes per entry to match.
        /// </summary>
        public const short NUM_LOCAL_ZONES = 14;
        public const short LEN_CHAR = 2;
        public const short LEN_PRODUCT_NAME = 50;

        /// <summary>
        /// Replacing the struct through this setter also replaces the zone arrays and n1Data. If
        /// any of them is null, the next GetDataFromBuffer throws.
        /// </summary>
        public N2DataStruct N2Data { get => mN2Data; set => mN2Data = value; }

        public N2LineData()
        {
            mN2Data.n2DataStruct = 0;
            mN2Data.errorCode = 0;
            mN2Data.dataAvailableBitMap = 0;
            mN2Data.errCodePosBitMap = 0;
            mN2Data.millStationNumber = 0;

            mN2Data.productName = "";

            mN2Data.productNumber = 0;
            mN2Data.productNameSource = 0;
            mN2Data.productStatus = 0;
            mN2Data.corrAdded = 0;
            mN2Data.prodDistance = 0;
            mN2Data.timeSampled = 0;
            mN2Data.isAProduct = 0;
            mN2Data.storageOn = 0;
            mN2Data.lineNumber = 0;
            mN2Data.speedSource = 0;
            mN2Data.speedOfProductInmmPer_ms = 0;
            mN2Data.mmFromStartOfProduct = 0;
            mN2Data.accurateDistance = 0;
            mN2Data.timeFromStartOfProduct = 0;
            mN2Data.actAreaOfProduct = 0;
            mN2Data.widthOfProduct = 0;
            mN2Data.cfgChangeNumber = 0;
            mN2Data.noOfTrigValues = 0;
            mN2Data.prodDistSource = 0;
            mN2Data.localZoneData = new int[NUM_LOCAL_ZONES];
            mN2Data.localZoneStart = new short[NUM_LOCAL_ZONES];
            mN2Data.localZoneEnd = new short[NUM_LOCAL_ZONES];
            mN2Data.localZoneBoardStart = new short[NUM_LOCAL_ZONES];
            mN2Data.localZoneBoardEnd = new short[NUM_LOCAL_ZONES];
            mN2Data.profCt = 0;
            mN2Data.profAvg = 0;
            mN2Data.profStd = 0;
            mN2Data.profMin = 0;
            mN2Data.profMax = 0;

            mN2Data.n1Data = new N1LineData();
        }

        /// <summary>
        /// Fields are read in the host byte order used by BitConverter and Buffer.BlockCopy. The
        /// returned struct refers to the same zone arrays and n1Data object, which a later call
        /// overwrites.
        /// </summary>
        public N2DataStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset)
        {
            var c = offset;

            // As in the header parsers, each c += skips the previous field, so the size in each
            // increment belongs to the field before.
            mN2Data.n2DataStruct = BitConverter.ToInt32(nDataBuffer, c);
            mN2Data.errorCode = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.dataAvailableBitMap = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.errCodePosBitMap = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.millStationNumber = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            // The 100 bytes (50 characters of 2 bytes each) are decoded as UTF-16 text, with
            // trailing null padding removed.
            mN2Data.productName = System.Text.Encoding.Unicode.GetString(nDataBuffer, c += sizeof(Int32), LEN_PRODUCT_NAME*LEN_CHAR).TrimEnd('\0');
            // After the 100-byte name, productNumber is read as unsigned at offset+120.
            mN2Data.productNumber = BitConverter.ToUInt32(nDataBuffer, c += LEN_PRODUCT_NAME*LEN_CHAR);
            mN2Data.productNameSource = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.productStatus = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.corrAdded = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.prodDistance = BitConverter.ToSingle(nDataBuffer, c += sizeof(Int32));
            mN2Data.timeSampled = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.isAProduct = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.storageOn = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.lineNumber = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.speedSource = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.speedOfProductInmmPer_ms = BitConverter.ToSingle(nDataBuffer, c += sizeof(Int32));
            mN2Data.mmFromStartOfProduct = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.accurateDistance = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.timeFromStartOfProduct = BitConverter.ToUInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.actAreaOfProduct = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            mN2Data.widthOfProduct = BitConverter.ToInt32(nDataBuffer, c += sizeof(Int32));
            // Three 2-byte fields sit at offset+184, +186 and +188.
            mN2Data.cfgChangeNumber = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int32));
            mN2Data.noOfTrigValues = BitConverter.ToUInt16(nDataBuffer, c += sizeof(Int16));
            mN2Data.prodDistSource = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            // Steps past prodDistSource and then skips two more bytes, so the zone data starts at
            // offset+192 rather than +190.
            c = c + sizeof(Int16);
            // Copies 14 ints (56 bytes) as raw bytes into localZoneData. Buffer.BlockCopy counts
            // bytes, so it must be given the byte count, not the entry count.
            Buffer.BlockCopy(nDataBuffer, (c += sizeof(Int16)), mN2Data.localZoneData, 0, 4 * NUM_LOCAL_ZONES);
            // Each of the four short arrays takes 28 bytes: zone starts at +248, zone ends at
            // +276, board starts at +304 and board ends at +332.
            Buffer.BlockCopy(nDataBuffer, (c += (4 * NUM_LOCAL_ZONES)), mN2Data.localZoneStart, 0, 2 * NUM_LOCAL_ZONES);
            Buffer.BlockCopy(nDataBuffer, (c += (2 * NUM_LOCAL_ZONES)), mN2Data.localZoneEnd, 0, 2 * NUM_LOCAL_ZONES);
            Buffer.BlockCopy(nDataBuffer, (c += (2 * NUM_LOCAL_ZONES)), mN2Data.localZoneBoardStart, 0, 2 * NUM_LOCAL_ZONES);
            Buffer.BlockCopy(nDataBuffer, (c += (2 * NUM_LOCAL_ZONES)), mN2Data.localZoneBoardEnd, 0, 2 * NUM_LOCAL_ZONES);

            // profCt begins right after the last zone array, at offset+360.
            mN2Data.profCt = BitConverter.ToInt16(nDataBuffer, c += (2 * NUM_LOCAL_ZONES));
            mN2Data.profAvg = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            // profStd is a 4-byte float at +364, so the next step uses sizeof(Int32). profMin and
            // profMax follow at +368 and +370.
            mN2Data.profStd = BitConverter.ToSingle(nDataBuffer, c += sizeof(Int16));
            mN2Data.profMin = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int32));
            mN2Data.profMax = BitConverter.ToInt16(nDataBuffer, c += sizeof(Int16));
            // Moves past profMax to offset+372, where the N1 record starts.
            c += sizeof(Int16);

            mN2Data.n1Data.GetDataFromBuffer(nDataBuffer, len, c);

            return mN2Data;
        }
    }
}
