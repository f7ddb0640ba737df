/*
 * Holds one N2 data record as public fields: status and bitmap values, product identity and motion
 * values, per-zone arrays, profile statistics and a field of type N1LineData. Assigning it copies
 * the scalar fields, but the arrays themselves are not duplicated and stay shared between copies.
 */
namespace DalneTec.Devices.Api.WCA
{
    /// <summary>
    ///  struct for N2Data elements.
    /// </summary>
    public struct N2DataStruct
    {
        public int n2DataStruct;
        public int errorCode;
        public int dataAvailableBitMap;
        public int errCodePosBitMap;
        public int millStationNumber;
        /// <summary>
        /// Null in a default instance, like every array field below.
        /// </summary>
        public string productName;
        public uint productNumber;
        public int productNameSource;
        public int productStatus;
        public int corrAdded;
        public float prodDistance;
        public int timeSampled;
        public int isAProduct;
        public int storageOn;
        public int lineNumber;
        public int speedSource;
        public float speedOfProductInmmPer_ms;
        public int mmFromStartOfProduct;
        public int accurateDistance;
        public uint timeFromStartOfProduct;
        public int actAreaOfProduct;
        public int widthOfProduct;
        public short cfgChangeNumber;
        public ushort noOfTrigValues;
        public short prodDistSource;
        /// <summary>
        /// The five localZone arrays are separate fields, and nothing here ties their lengths
        /// together.
        /// </summary>
        public int[] localZoneData;	
        public short[] localZoneStart;
        public short[] localZoneEnd;
        public short[] localZoneBoardStart;
        public short[] localZoneBoardEnd;
        public short profCt;
        public short profAvg;
        public float profStd;
        public short profMin;
        public short profMax;
        public N1LineData n1Data;
    }
}
