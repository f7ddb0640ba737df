/*
 * Holds one N2 trailer as public fields: product identity and status, temperature extremes and
 * averages, trigger and alarm counts, parallel per-zone profile arrays, hot-spot figures as
 * doubles, slip and axis-move sub-records, and a trailing post-product array. No code here sizes
 * the arrays or links the count fields to them, so each reader must check lengths itself.
 */
namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    /// Structure for N2Trailer elements.
    /// </summary>
    public struct N2TrailerStruct
    {
        public int n2TrailerStruct;
        public int ErrorCode;
        public int MillStationNumber;
        public string ProductName;
        public uint ProductNumber;
        public int EmissCorrVal;
        public int ProductStatus;
        public int MinTempInProduct;
        public int MaxTempInProduct;
        public ulong TimeSampled;
        public int LinesSent;
        public int StorageOn;
        public uint NoOfTrigValues;
        public ushort NoOfNotTriggered;
        public uint AlarmInData;
        /// <summary>
        /// The LocalZoneProf arrays are independent fields, so an index valid in one is valid in
        /// another only if whoever fills them keeps their lengths equal.
        /// </summary>
        public int[] LocalZoneProfStart;
        public int[] LocalZoneProfEnd;
        public int[] LocalZoneProfRef;
        public uint[] LocalZoneProfCt;
        public double[] LocalZoneProfSum;
        public double[] LocalZoneProfSquare;
        public short[] LocalZoneProfMin;
        public short[] LocalZoneProfMax;
        public float[] LocalZoneProfPar;
        public float[] LocalZoneProfVal;
        public int[] LocalZoneProfMode;
        public short[] LocalZoneProfAlarm;
        public short[] LocalZoneProfAlarmMode;
        public int[] LStatsfCt;
        public short[] LStatsfAvg;
        public float[] LStatsfStd;
        public short[] LStatsfMax;
        public short[] LStatsfMin;
        public double m_HSNumTotalSamples;
        public double m_HSNumBadSamples;
        public double m_HSPrcntBadSamples;
        public double m_HSNumTotalSize;
        public double m_HSNumBadSize;
        public double m_HSPrcntBadSize;
        public uint m_HSNumHotSpots;
        public float AvgTempInProd;
        public uint AvgTempInProdCt;
        public N2TrailSlip mN2SlipData;
        public N2TrailAxMove mN2AxData;
        public short ProdOpFlag;
        public short[] LocalZoneProfCfgTMax;
        public int[] LocalZoneProfAboveTMaxCt;
        public int[] LocalZoneProfTotalCt;
        /// <summary>
        /// LenPostProductdata is stored apart from PostProductData, so the two can disagree.
        /// </summary>
        public int LenPostProductdata;
        public short[] PostProductData;
    }
}
