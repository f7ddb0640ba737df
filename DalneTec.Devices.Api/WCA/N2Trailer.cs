/*
 * Decodes a fixed-layout binary trailer record into mN2Trailer, walking one running offset from
 * the given start. The record holds header integers and the product name, per-local-zone statistic
 * blocks, five per-sample arrays of NUM_SAMPLES entries and hot-spot figures. After those come the
 * slip and axis-move sub-blocks parsed by N2TrailSlip and N2TrailAxMove, then further zone arrays
 * and LenPostProductdata. The constructor must run first, because it allocates every destination
 * array and both sub-parsers. N3Trailer drives this parser through its n2Trailer member after its
 * own 24-byte header.
 */
using System;
using System.Text;

namespace DalneTec.Devices.Api.WCA
{
    public class N2Trailer
    {
        //Subrecord declarations
        public const short NUM_ERROR_CODES          = 6;
        public const short NUM_ERROR_POS            = 6;
        public const short NUM_CONTEXT_CODES        = 6;
        public const short NUM_CNTRL_ZONES          = 14;
        public const short NUM_ALARMS               = 14;
        public const short NUM_ANLG_INPUTS          = 8;
        public const short NUM_DIG_INPUTS           = 8;
        /// <summary>
        /// This is the length of each per-sample array. Together the five LStatsf blocks take 1000
        /// × (4 + 2 + 4 + 2 + 2) = 14000 bytes of the buffer.
        /// </summary>
        public const short NUM_SAMPLES              = 1000;
        public const short NUM_LOCAL_ZONES          = 14;
        public const short LEN_CHAR                 = 2;
        public const short LEN_PRODUCT_NAME         = 50;
        public const short MAX_KILLN_AX_SENSORS     = 2;


        //DataStruct N2Trailer
        public N2TrailerStruct mN2Trailer;

        /// <summary>
        /// Every array is allocated to the exact element count the parser copies into it, and a
        /// shorter array would make Buffer.BlockCopy throw.
        /// </summary>
        public N2Trailer()
        {
            mN2Trailer.n2TrailerStruct = 0;
            mN2Trailer.ErrorCode = 0;
            mN2Trailer.MillStationNumber = 0;
            mN2Trailer.ProductName = "";
            mN2Trailer.ProductNumber = (uint)0;
            mN2Trailer.EmissCorrVal = 0;
            mN2Trailer.ProductStatus = 0;
            mN2Trailer.MinTempInProduct = 0;
            mN2Trailer.MaxTempInProduct = 0;
            mN2Trailer.TimeSampled = (ulong)0;
            mN2Trailer.LinesSent = 0;
            mN2Trailer.StorageOn = 0;
            mN2Trailer.NoOfTrigValues = (UInt32)0;
            mN2Trailer.NoOfNotTriggered = (UInt16)0;
            mN2Trailer.AlarmInData = (UInt32)0;

            mN2Trailer.LocalZoneProfStart = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfEnd = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfRef = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfCt = new UInt32[NUM_LOCAL_ZONES];
            // Sum and Square are doubles of 8 bytes each, so their buffer blocks are 112 bytes,
            // twice the size of the int blocks.
            mN2Trailer.LocalZoneProfSum = new double[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfSquare = new double[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfMin = new short[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfMax = new short[NUM_LOCAL_ZONES];

            mN2Trailer.LocalZoneProfPar = new float[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfVal = new float[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfMode = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfAlarm = new short[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfAlarmMode = new short[NUM_LOCAL_ZONES];

            mN2Trailer.LStatsfCt = new int[NUM_SAMPLES];
            mN2Trailer.LStatsfAvg = new short[NUM_SAMPLES];
            mN2Trailer.LStatsfStd = new float[NUM_SAMPLES];
            mN2Trailer.LStatsfMax = new short[NUM_SAMPLES];
            mN2Trailer.LStatsfMin = new short[NUM_SAMPLES];

            mN2Trailer.m_HSNumTotalSamples = (double)0;
            mN2Trailer.m_HSNumBadSamples = (double)0;
            mN2Trailer.m_HSPrcntBadSamples = (double)0;
            mN2Trailer.m_HSNumTotalSize = (double)0;
            mN2Trailer.m_HSNumBadSize = (double)0;
            mN2Trailer.m_HSPrcntBadSize = (double)0;
            mN2Trailer.m_HSNumHotSpots = (UInt32)0;
            mN2Trailer.AvgTempInProd = (float)0.0;
            mN2Trailer.AvgTempInProdCt = (UInt32)0;
            // The sub-parsers are created once and reused, and each parse writes into them rather
            // than replacing them.
            mN2Trailer.mN2SlipData = new N2TrailSlip();
            mN2Trailer.mN2AxData = new N2TrailAxMove();
            mN2Trailer.ProdOpFlag = (Int16)0;
            mN2Trailer.LocalZoneProfCfgTMax = new short[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfAboveTMaxCt = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfTotalCt = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LenPostProductdata = 0;
        }

        /// <summary>
        /// A start offset O needs at least O + 15588 bytes, because LenPostProductdata is read at O
        /// + 15584. With fewer bytes, BitConverter or Buffer.BlockCopy throws, and the fields
        /// already read keep their new values. len is passed on to the sub-parsers.
        /// </summary>
        public N2TrailerStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset)
        {
            // Each += inside an argument moves baseOffset past the previous field, so the
            // statement order is the wire order.
            var baseOffset = offset;
            //----------------------
            // Get N2 Data Structure
            //----------------------
            mN2Trailer.n2TrailerStruct = BitConverter.ToInt32(nDataBuffer, baseOffset);// n2TrailerStruct;
            mN2Trailer.ErrorCode = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // ErrorCode;                        
            mN2Trailer.MillStationNumber = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // MillStationNumber;
            // ProductName at O + 12 uses the same 100-byte two-byte-character field as the line
            // record, with trailing nulls trimmed, and ProductNumber follows at O + 112.
            mN2Trailer.ProductName = Encoding.Unicode.GetString(nDataBuffer, baseOffset += 4, (LEN_CHAR * LEN_PRODUCT_NAME)).TrimEnd('\0'); // ProductName;
            mN2Trailer.ProductNumber = BitConverter.ToUInt32(nDataBuffer, baseOffset += (LEN_CHAR * LEN_PRODUCT_NAME)); // ProductNumber;
            mN2Trailer.EmissCorrVal = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // EmissCorrVal;
            mN2Trailer.ProductStatus = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // ProductStatus;
            mN2Trailer.MinTempInProduct = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // MinTempInProduct;
            mN2Trailer.MaxTempInProduct = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // MaxTempInProduct;
            // TimeSampled takes 4 bytes in the buffer, and the uint is widened to ulong with no
            // change of value.
            mN2Trailer.TimeSampled = Convert.ToUInt64(BitConverter.ToUInt32(nDataBuffer, baseOffset += 4)); // TimeSampled;
            mN2Trailer.LinesSent = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // LinesSent;
            mN2Trailer.StorageOn = BitConverter.ToInt32(nDataBuffer, baseOffset += 4); // StorageOn;
            // NoOfNotTriggered follows the 4-byte NoOfTrigValues. AlarmInData then starts 4 bytes
            // after NoOfNotTriggered (2 bytes value, 2 bytes spare).
            mN2Trailer.NoOfTrigValues = BitConverter.ToUInt32(nDataBuffer, baseOffset += 4); // NoOfTrigValues;
            mN2Trailer.NoOfNotTriggered = BitConverter.ToUInt16(nDataBuffer, baseOffset += 4); // NoOfNotTriggered;
            mN2Trailer.AlarmInData = BitConverter.ToUInt32(nDataBuffer, baseOffset += (2 + 2)); // AlarmInData;
            // The first zone block starts at O + 156, and four 56-byte int or uint blocks follow,
            // ending at O + 380.
            Buffer.BlockCopy(nDataBuffer, baseOffset += 4, mN2Trailer.LocalZoneProfStart, 0, NUM_LOCAL_ZONES * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 4), mN2Trailer.LocalZoneProfEnd, 0, NUM_LOCAL_ZONES * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 4), mN2Trailer.LocalZoneProfRef, 0, NUM_LOCAL_ZONES * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 4), mN2Trailer.LocalZoneProfCt, 0, NUM_LOCAL_ZONES * 4);

            // The raw bytes are reinterpreted as doubles in host byte order. This pair of blocks
            // runs from O + 380 to O + 604.
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 4), mN2Trailer.LocalZoneProfSum, 0, NUM_LOCAL_ZONES * 8);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 8), mN2Trailer.LocalZoneProfSquare, 0, NUM_LOCAL_ZONES * 8);

            // Each 28-byte short block here is followed by 2 padding bytes, which makes each step
            // 30. LocalZoneProfMax lands at O + 634 and LocalZoneProfPar at O + 664.
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 8), mN2Trailer.LocalZoneProfMin, 0, NUM_LOCAL_ZONES * 2);// 2 bytes spare

            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 2 + 2), mN2Trailer.LocalZoneProfMax, 0, NUM_LOCAL_ZONES * 2);// 2 bytes spare

            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 2 + 2), mN2Trailer.LocalZoneProfPar, 0, NUM_LOCAL_ZONES * 4);

            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 4), mN2Trailer.LocalZoneProfVal, 0, NUM_LOCAL_ZONES * 4);

            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 4), mN2Trailer.LocalZoneProfMode, 0, NUM_LOCAL_ZONES * 4);

            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 4), mN2Trailer.LocalZoneProfAlarm, 0, NUM_LOCAL_ZONES * 2); // 2 bytes spare
           
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 2 + 2), mN2Trailer.LocalZoneProfAlarmMode, 0, NUM_LOCAL_ZONES * 2); // 2 bytes spare

            // The per-sample arrays run from O + 892 to O + 14892, with 4000 bytes for each int or
            // float array and 2000 bytes for each short array.
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 2+2), mN2Trailer.LStatsfCt, 0, NUM_SAMPLES * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_SAMPLES * 4), mN2Trailer.LStatsfAvg, 0, NUM_SAMPLES * 2);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_SAMPLES * 2), mN2Trailer.LStatsfStd, 0, NUM_SAMPLES * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_SAMPLES * 4), mN2Trailer.LStatsfMax, 0, NUM_SAMPLES * 2);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_SAMPLES * 2), mN2Trailer.LStatsfMin, 0, NUM_SAMPLES * 2);
            // The six hot-spot doubles sit at 8-byte steps from O + 14892 to O + 14932, and
            // AvgTempInProd is at O + 14944.
            mN2Trailer.m_HSNumTotalSamples = BitConverter.ToDouble(nDataBuffer, baseOffset += (NUM_SAMPLES * 2)); // m_HSNumTotalSamples;
            mN2Trailer.m_HSNumBadSamples = BitConverter.ToDouble(nDataBuffer, baseOffset += 8); // m_HSNumBadSamples;
            mN2Trailer.m_HSPrcntBadSamples = BitConverter.ToDouble(nDataBuffer, baseOffset += 8); // m_HSPrcntBadSamples;
            mN2Trailer.m_HSNumTotalSize = BitConverter.ToDouble(nDataBuffer, baseOffset += 8); // m_HSNumTotalSize;
            mN2Trailer.m_HSNumBadSize = BitConverter.ToDouble(nDataBuffer, baseOffset += 8); // m_HSNumBadSize;
            mN2Trailer.m_HSPrcntBadSize = BitConverter.ToDouble(nDataBuffer, baseOffset += 8); // m_HSPrcntBadSize;
            // The last hot-spot double is read at a step of 8, and m_HSNumHotSpots sits 8 bytes
            // after it.
            mN2Trailer.m_HSNumHotSpots = BitConverter.ToUInt32(nDataBuffer, baseOffset += 8); // m_HSNumHotSpots;
            mN2Trailer.AvgTempInProd = BitConverter.ToSingle(nDataBuffer, baseOffset += 4); // AvgTempInProd;
            mN2Trailer.AvgTempInProdCt = BitConverter.ToUInt32(nDataBuffer, baseOffset += 4); // AvgTempInProdCt;

            // The slip block starts at O + 14952. Its return value is dropped, so the parsed
            // values are read through mN2SlipData.mN2TrailSlip. GetBufferSize (172) then moves the
            // offset past the block.
            mN2Trailer.mN2SlipData.GetDataFromBuffer(nDataBuffer, len, baseOffset += 4);
            baseOffset += mN2Trailer.mN2SlipData.GetBufferSize();

            // The axis-move block starts at O + 15124 and is 20 bytes long, so ProdOpFlag follows
            // at O + 15144.
            mN2Trailer.mN2AxData.GetDataFromBuffer(nDataBuffer, len, baseOffset);
            baseOffset += mN2Trailer.mN2AxData.GetBufferSize();

            // Here the offset steps are split across statements. LocalZoneProfCfgTMax is copied
            // from O + 15146, and the 2 spare bytes after it are added separately before the next
            // += 28.
            mN2Trailer.ProdOpFlag = BitConverter.ToInt16(nDataBuffer, baseOffset);
            Buffer.BlockCopy(nDataBuffer, baseOffset += 2, mN2Trailer.LocalZoneProfCfgTMax, 0, NUM_LOCAL_ZONES * 2);
            baseOffset += 2;// 2 bytes spare

            // LocalZoneProfAboveTMaxCt starts at O + 15176, which is the 28-byte array from O +
            // 15146 plus the 2 spare bytes added just above.
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 2), mN2Trailer.LocalZoneProfAboveTMaxCt, 0, NUM_LOCAL_ZONES * 4);
            Buffer.BlockCopy(nDataBuffer, baseOffset += (NUM_LOCAL_ZONES * 4), mN2Trailer.LocalZoneProfTotalCt, 0, NUM_LOCAL_ZONES * 4);
            // After LocalZoneProfTotalCt the offset is O + 15288. The next 296 bytes are stepped
            // over without being read, which places LenPostProductdata at O + 15584.
            baseOffset += (NUM_LOCAL_ZONES * 4);
            baseOffset += 296;

            mN2Trailer.LenPostProductdata = BitConverter.ToInt32(nDataBuffer, baseOffset);
            // The arrays and sub-parser objects in the returned record are the ones this instance
            // holds, so a later parse overwrites them for every holder.
            return mN2Trailer;

        }
    }
}
