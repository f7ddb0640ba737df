/*
 * Decodes one fixed-layout binary line record from a byte buffer into mN2Data, then hands the
 * bytes that follow to a nested N1LineData parser. The constructor zeroes every scalar and
 * allocates the five local-zone arrays and the nested parser, and GetDataFromBuffer relies on them
 * because it copies into those arrays rather than creating them. Each read moves a running offset
 * past the field just read, so the statement order is the wire layout. N3LineData reaches this
 * parser through its n2Data member.
 */
using System;

namespace DalneTec.Devices.Api.WCA
{
    public class N2LineData
    {
        /// <summary>
        /// This is the element count of every local-zone array, and the buffer layout takes its
        /// block lengths from it, e.g. 14 * 4 = 56 bytes for localZoneData and 14 * 2 = 28 bytes
        /// for each short block.
        /// </summary>
        public const short NUM_LOCAL_ZONES      = 14;
        /// <summary>
        /// Bytes per product-name character. Together with LEN_PRODUCT_NAME it fixes the name field
        /// at 2 * 50 = 100 bytes.
        /// </summary>
        public const short LEN_CHAR             = 2;
        public const short LEN_PRODUCT_NAME     = 50;

        //DataStruct N2Line
        public N2DataStruct mN2Data;

        //////////////////////////////////////////////////////////////
        // attributes
        //////////////////////////////////////////////////////////////
        public N2DataStruct N2Data
        {
            // Exposes the same stored record that GetDataFromBuffer fills. The arrays inside it
            // are the instances the next parse overwrites.
            get { return mN2Data; }
            set { mN2Data = value; }
        }

        public N2LineData()
        {

            mN2Data.n2DataStruct = 0;
            mN2Data.errorCode = 0;
            mN2Data.dataAvailableBitMap = 0;
            mN2Data.errCodePosBitMap = 0;
            mN2Data.millStationNumber = 0;
            mN2Data.productName = "";
            mN2Data.productNumber = (uint)0;
            mN2Data.productNameSource = 0;
            mN2Data.productStatus = 0;
            mN2Data.corrAdded = 0;
            mN2Data.prodDistance = (float)0.0;
            mN2Data.timeSampled = 0;
            mN2Data.isAProduct = 0;
            mN2Data.storageOn = 0;
            mN2Data.lineNumber = 0;
            mN2Data.speedSource = 0;
            mN2Data.speedOfProductInmmPer_ms = (float)0.0;
            mN2Data.mmFromStartOfProduct = 0;
            mN2Data.accurateDistance = 0;
            mN2Data.timeFromStartOfProduct = (uint)0;
            mN2Data.actAreaOfProduct = 0;
            mN2Data.widthOfProduct = 0;
            mN2Data.cfgChangeNumber = (Int16)0;
            mN2Data.noOfTrigValues = (UInt16)0;
            mN2Data.prodDistSource = (Int16)0;

            // Buffer.BlockCopy below copies exactly NUM_LOCAL_ZONES elements into each of these
            // arrays. Each must hold at least that many elements, or the copy throws.
            mN2Data.localZoneData = new int[NUM_LOCAL_ZONES];
            mN2Data.localZoneStart = new short[NUM_LOCAL_ZONES];
            mN2Data.localZoneEnd = new short[NUM_LOCAL_ZONES];
            mN2Data.localZoneBoardStart = new short[NUM_LOCAL_ZONES];
            mN2Data.localZoneBoardEnd = new short[NUM_LOCAL_ZONES];
            mN2Data.profCt = (Int16)0;
            mN2Data.profAvg = (Int16)0;
            mN2Data.profStd = (float)0.0;
            mN2Data.profMin = (Int16)0;
            mN2Data.profMax = (Int16)0;


            // The nested parser is created once here and reused by every parse.
            mN2Data.n1Data = new N1LineData();
        }

        /// <summary>
        /// BitConverter reads each field in the host's byte order, and the method returns the
        /// updated record. The fields before the nested part span 372 bytes, so with offset 0 the
        /// N1 data begins at byte 372. If the buffer is too short for any read, BitConverter or
        /// Buffer.BlockCopy throws, and the fields already read keep their new values. len is
        /// passed on to the nested parser.
        /// </summary>
        public N2DataStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset)
        {

            // baseOffset is advanced with += inside each call's argument, so each read lands just
            // after the previous field. Moving or removing one line shifts every field after it.
            var baseOffset = offset;
            //----------------------
            // Get N2 Data Structure
            //----------------------
            mN2Data.n2DataStruct = BitConverter.ToInt32(nDataBuffer, baseOffset);// n2DataStruct
            mN2Data.errorCode = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // errorCode;

            mN2Data.dataAvailableBitMap = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// dataAvailableBitMap
            mN2Data.errCodePosBitMap = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// errCodePosBitMap;
            mN2Data.millStationNumber = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// millStationNumber;
            // The name field takes LEN_CHAR * LEN_PRODUCT_NAME = 100 bytes of two-byte characters,
            // decoded as UTF-16 text with trailing null padding removed.
            mN2Data.productName = System.Text.Encoding.Unicode.GetString(nDataBuffer, baseOffset += 4, (LEN_CHAR * LEN_PRODUCT_NAME)).TrimEnd('\0');// productName;
            // productNumber starts at offset + 120, which is 20 bytes of header integers plus the
            // 100-byte name.
            mN2Data.productNumber = BitConverter.ToUInt32(nDataBuffer, baseOffset += (LEN_CHAR * LEN_PRODUCT_NAME));// productNumber;
            mN2Data.productNameSource = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// productNameSource;
            mN2Data.productStatus = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// productStatus;
            mN2Data.corrAdded = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// corrAdded;
            mN2Data.prodDistance = BitConverter.ToSingle(nDataBuffer, baseOffset += 4);// prodDistance;
            mN2Data.timeSampled = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// timeSampled;
            mN2Data.isAProduct = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// isAProduct;
            mN2Data.storageOn = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// storageOn;
            mN2Data.lineNumber = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// lineNumber;
            mN2Data.speedSource = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// speedSource;
            mN2Data.speedOfProductInmmPer_ms = BitConverter.ToSingle(nDataBuffer, baseOffset += 4);// speedOfProductInmmPer_ms;
            mN2Data.mmFromStartOfProduct = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// mmFromStartOfProduct;
            mN2Data.accurateDistance = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// accurateDistance;
            mN2Data.timeFromStartOfProduct = BitConverter.ToUInt32(nDataBuffer, baseOffset += 4);// timeFromStartOfProduct;
            mN2Data.actAreaOfProduct = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// actAreaOfProduct;
            mN2Data.widthOfProduct = BitConverter.ToInt32(nDataBuffer, baseOffset += 4);// widthOfProduct;
            // From here the fields are 2 bytes wide: cfgChangeNumber is at offset + 184,
            // noOfTrigValues at + 186 and prodDistSource at + 188.
            mN2Data.cfgChangeNumber = BitConverter.ToInt16(nDataBuffer, baseOffset += 4);// cfgChangeNumber;
            mN2Data.noOfTrigValues = BitConverter.ToUInt16(nDataBuffer, baseOffset += 2);// noOfTrigValues;
            mN2Data.prodDistSource = BitConverter.ToInt16(nDataBuffer, baseOffset += 2);// prodDistSource;

            // The step of 2 + 2 moves past prodDistSource and two more bytes, so localZoneData
            // starts at offset + 192. The bytes at + 190 and + 191 are not read into any field.
            Buffer.BlockCopy(nDataBuffer, baseOffset += (2 + 2), mN2Data.localZoneData, 0, NUM_LOCAL_ZONES * 4);
            // Each 14-element int block is 56 bytes and each short block is 28 bytes. The zone
            // blocks therefore run from offset + 192 to + 360, where profCt is read.
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 4), mN2Data.localZoneStart, 0, NUM_LOCAL_ZONES * 2);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 2), mN2Data.localZoneEnd, 0, NUM_LOCAL_ZONES * 2);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 2), mN2Data.localZoneBoardStart, 0, NUM_LOCAL_ZONES * 2);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 2), mN2Data.localZoneBoardEnd, 0, NUM_LOCAL_ZONES * 2);
            mN2Data.profCt = BitConverter.ToInt16(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 2));// profCt;
            mN2Data.profAvg = BitConverter.ToInt16(nDataBuffer, baseOffset += 2);// profAvg;
            // profStd is a 4-byte float, so the step after it is 4 rather than 2. That puts
            // profMin at offset + 368 and profMax at + 370.
            mN2Data.profStd = BitConverter.ToSingle(nDataBuffer, baseOffset += 2);// profStd;
            mN2Data.profMin = BitConverter.ToInt16(nDataBuffer, baseOffset += 4);// profMin;
            mN2Data.profMax = BitConverter.ToInt16(nDataBuffer, baseOffset += 2);// profMax;

            // The nested parse starts right after profMax, at offset + 372, and its return value
            // is not kept here.
            mN2Data.n1Data.GetDataFromBuffer(nDataBuffer, len, baseOffset += 2);
            // The returned record holds the same array instances as mN2Data, so a later call on
            // this object overwrites the arrays an earlier caller received.
            return mN2Data;
        }
        
    }
}
