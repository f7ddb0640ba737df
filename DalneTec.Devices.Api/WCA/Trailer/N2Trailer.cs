using System;
using System.Text;

namespace DalneTec.Devices.Api.WCA.Trailer
{
    /// <summary>
    /// Decoder for the product summary record; fields are read in fixed order with an offset that
    /// grows by each field's size.
    /// </summary>
    public class N2Trailer
    {
        public N2TrailerStruct mN2Trailer;
        public const short NUM_ERROR_CODES = 6;
        public const short NUM_ERROR_POS = 6;
        public const short NUM_CONTEXT_CODES = 6;
        public const short NUM_CNTRL_ZONES = 14;
        public const short NUM_ALARMS = 14;
        public const short NUM_ANLG_INPUTS = 8;
        public const short NUM_DIG_INPUTS = 8;
        public const short NUM_SAMPLES = 1000;
        public const short NUM_LOCAL_ZONES = 14;
        public const short LEN_CHAR = 2;

        public const short LEN_PRODUCT_NAME = 50;
        public const short MAX_KILLN_AX_SENSORS = 2;

        public N2Trailer()
        {
            mN2Trailer.n2TrailerStruct = 0;
            mN2Trailer.ErrorCode = 0;
            mN2Trailer.MillStationNumber = 0;
            mN2Trailer.ProductName = "";
            mN2Trailer.ProductNumber = 0;
            mN2Trailer.EmissCorrVal = 0;
            mN2Trailer.ProductStatus = 0;
            mN2Trailer.MinTempInProduct = 0;
            mN2Trailer.MaxTempInProduct = 0;
            mN2Trailer.TimeSampled = 0;
            mN2Trailer.LinesSent = 0;
            mN2Trailer.StorageOn = 0;
            mN2Trailer.NoOfTrigValues = 0;
            mN2Trailer.NoOfNotTriggered = 0;
            mN2Trailer.AlarmInData = 0;
            mN2Trailer.LocalZoneProfStart = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfEnd = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfRef = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfCt = new UInt32[NUM_LOCAL_ZONES];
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
            mN2Trailer.m_HSNumTotalSamples = 0;
            mN2Trailer.m_HSNumBadSamples = 0;
            mN2Trailer.m_HSPrcntBadSamples = 0;
            mN2Trailer.m_HSNumTotalSize = 0;
            mN2Trailer.m_HSNumBadSize = 0;
            mN2Trailer.m_HSPrcntBadSize = 0;
            mN2Trailer.m_HSNumHotSpots = 0;
            mN2Trailer.AvgTempInProd = 0;
            mN2Trailer.AvgTempInProdCt = 0;
            mN2Trailer.mN2SlipData = new N2TrailSlip();
            mN2Trailer.mN2AxData = new N2TrailAxMove();
            mN2Trailer.ProdOpFlag = 0;
            mN2Trailer.LocalZoneProfCfgTMax = new short[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfAboveTMaxCt = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LocalZoneProfTotalCt = new int[NUM_LOCAL_ZONES];
            mN2Trailer.LenPostProductdata = 0;
        }

        public N2TrailerStruct GetDataFromBuffer(byte[] nDataBuffer, int len, int offset)
        {
            // Temp Index
            int i = offset;

            mN2Trailer.n2TrailerStruct = BitConverter.ToInt32(nDataBuffer, i);
            mN2Trailer.ErrorCode = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN2Trailer.MillStationNumber = BitConverter.ToInt32(nDataBuffer, i += 4);
            // The 100 name bytes are decoded as UTF-16 text, with trailing null padding removed.
            mN2Trailer.ProductName = Encoding.Unicode.GetString(nDataBuffer, i += 4, LEN_PRODUCT_NAME * LEN_CHAR).TrimEnd('\0');
            mN2Trailer.ProductNumber = BitConverter.ToUInt32(nDataBuffer, i += ((LEN_PRODUCT_NAME * LEN_CHAR)));
            mN2Trailer.EmissCorrVal = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN2Trailer.ProductStatus = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN2Trailer.MinTempInProduct = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN2Trailer.MaxTempInProduct = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN2Trailer.TimeSampled = BitConverter.ToUInt32(nDataBuffer, i += 4);
            mN2Trailer.LinesSent = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN2Trailer.StorageOn = BitConverter.ToInt32(nDataBuffer, i += 4);
            mN2Trailer.NoOfTrigValues = BitConverter.ToUInt32(nDataBuffer, i += 4);
            // NoOfNotTriggered follows the 4-byte NoOfTrigValues.
            mN2Trailer.NoOfNotTriggered = BitConverter.ToUInt16(nDataBuffer, i += 4);
            // Skips the 2-byte NoOfNotTriggered plus 2 padding bytes before AlarmInData.
            mN2Trailer.AlarmInData = BitConverter.ToUInt32(nDataBuffer, i += 2 + 2);
            Buffer.BlockCopy(nDataBuffer, i += 4, mN2Trailer.LocalZoneProfStart, 0, (NUM_LOCAL_ZONES * sizeof(Int32)));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(Int32)), mN2Trailer.LocalZoneProfEnd, 0, NUM_LOCAL_ZONES * sizeof(Int32));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(Int32)), mN2Trailer.LocalZoneProfRef, 0, NUM_LOCAL_ZONES * sizeof(Int32));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(Int32)), mN2Trailer.LocalZoneProfCt, 0, NUM_LOCAL_ZONES * sizeof(UInt32));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(UInt32)), mN2Trailer.LocalZoneProfSum, 0, NUM_LOCAL_ZONES * sizeof(double));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(double)), mN2Trailer.LocalZoneProfSquare, 0, NUM_LOCAL_ZONES * sizeof(double));
            // The extra 2 bytes after each 14-short array (28 bytes) keep the next field 4-byte
            // aligned: 28 + 2 = 30.
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(double)), mN2Trailer.LocalZoneProfMin, 0, NUM_LOCAL_ZONES * sizeof(Int16)); i += 2;
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(Int16)), mN2Trailer.LocalZoneProfMax, 0, NUM_LOCAL_ZONES * sizeof(Int16)); i += 2;
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(Int16)), mN2Trailer.LocalZoneProfPar, 0, NUM_LOCAL_ZONES * sizeof(float));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(float)), mN2Trailer.LocalZoneProfVal, 0, NUM_LOCAL_ZONES * sizeof(float));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(float)), mN2Trailer.LocalZoneProfMode, 0, NUM_LOCAL_ZONES * sizeof(Int32));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(Int32)), mN2Trailer.LocalZoneProfAlarm, 0, NUM_LOCAL_ZONES * sizeof(Int16)); i += 2;
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(Int16)), mN2Trailer.LocalZoneProfAlarmMode, 0, NUM_LOCAL_ZONES * sizeof(Int16)); i += 2;
            // The statistics arrays hold 1000 entries each: 4000 bytes for int and float, 2000 for
            // short.
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(Int16)), mN2Trailer.LStatsfCt, 0, NUM_SAMPLES * sizeof(Int32));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_SAMPLES * sizeof(Int32)), mN2Trailer.LStatsfAvg, 0, NUM_SAMPLES * sizeof(Int16));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_SAMPLES * sizeof(Int16)), mN2Trailer.LStatsfStd, 0, NUM_SAMPLES * sizeof(float));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_SAMPLES * sizeof(float)), mN2Trailer.LStatsfMax, 0, NUM_SAMPLES * sizeof(Int16));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_SAMPLES * sizeof(Int16)), mN2Trailer.LStatsfMin, 0, NUM_SAMPLES * sizeof(Int16));
            mN2Trailer.m_HSNumTotalSamples = BitConverter.ToDouble(nDataBuffer, i += (NUM_SAMPLES * sizeof(Int16)));
            mN2Trailer.m_HSNumBadSamples = BitConverter.ToDouble(nDataBuffer, i += 8);
            mN2Trailer.m_HSPrcntBadSamples = BitConverter.ToDouble(nDataBuffer, i += 8);
            mN2Trailer.m_HSNumTotalSize = BitConverter.ToDouble(nDataBuffer, i += 8);
            mN2Trailer.m_HSNumBadSize = BitConverter.ToDouble(nDataBuffer, i += 8);
            mN2Trailer.m_HSPrcntBadSize = BitConverter.ToDouble(nDataBuffer, i += 8);
            // Advances 8 past the last 8-byte double.
            mN2Trailer.m_HSNumHotSpots = BitConverter.ToUInt32(nDataBuffer, i += 8);
            mN2Trailer.AvgTempInProd = BitConverter.ToSingle(nDataBuffer, i += 4);
            mN2Trailer.AvgTempInProdCt = BitConverter.ToUInt32(nDataBuffer, i += 4);

            // Slip data starts here and takes its own GetBufferSize bytes (172); axis data follows
            // with 20.
            mN2Trailer.mN2SlipData.GetDataFromBuffer(nDataBuffer, len, i += 4);
            i += mN2Trailer.mN2SlipData.GetBufferSize();

            mN2Trailer.mN2AxData.GetDataFromBuffer(nDataBuffer, len, i);
            i += mN2Trailer.mN2AxData.GetBufferSize();

            mN2Trailer.ProdOpFlag = BitConverter.ToInt16(nDataBuffer, i);
            // As above, 2 padding bytes follow the 14-short array.
            Buffer.BlockCopy(nDataBuffer, i += 2, mN2Trailer.LocalZoneProfCfgTMax, 0, (NUM_LOCAL_ZONES * sizeof(short))); i += 2;
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(short)), mN2Trailer.LocalZoneProfAboveTMaxCt, 0, NUM_LOCAL_ZONES * sizeof(Int32));
            Buffer.BlockCopy(nDataBuffer, i += (NUM_LOCAL_ZONES * sizeof(Int32)), mN2Trailer.LocalZoneProfTotalCt, 0, NUM_LOCAL_ZONES * sizeof(Int32));

            i += (NUM_LOCAL_ZONES * sizeof(Int32));

            // Skips 296 bytes between the zone counts and LenPostProductdata without reading them.
            i += 296;
            mN2Trailer.LenPostProductdata = BitConverter.ToInt32(nDataBuffer, i);

            return mN2Trailer;

        }
    }
}
